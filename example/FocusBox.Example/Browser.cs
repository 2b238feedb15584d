// The device's browser, which Xamarin.Essentials' Launcher opens: it shows the page until the user signs in there
// (`accept`: it loads the page, follows the backend stand-in's plain sign-in and its redirects, and hands a URI of
// another scheme to the device as a VIEW intent, as a phone's browser does) or closes it (`back`: the sign-in is
// cancelled, as Xamarin.Auth's own browser does on back). The user also puts tasks on the todo providers' own sites here.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using FocusBox.Data.Todo;

namespace FocusBox.Example
{
    public static class Browser
    {
        static readonly HttpClient http = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false });

        // The page shown; null: the browser is closed.
        public static Uri Page { get; private set; }

        public static Task Open(Uri uri, TextWriter screen)
        {
            Page = uri;
            screen.WriteLine("BROWSER " + uri.OriginalString);
            return Task.CompletedTask;
        }

        public static string SignIn()
        {
            var uri = Page;
            while (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps)
            {
                using var response = http.GetAsync(uri).GetAwaiter().GetResult();
                if (response.Headers.Location == null)
                {
                    Page = uri;
                    return $"BROWSER {(int)response.StatusCode} {uri}";
                }
                uri = new Uri(uri, response.Headers.Location);
            }
            Page = null;
            AndroidDevice.StartActivity(new Intent(Intent.ActionView, Android.Net.Uri.Parse(uri.OriginalString)));
            return "BROWSER opens " + uri.OriginalString;
        }

        public static void Close()
        {
            Page = null;
            TodoProvider.Authenticator?.OnCancelled();
        }

        // task <google|microsoft|todoist> <list> <title> [due yyyy-mm-dd]: the task (and its list) for the user the plain
        // sign-in signs in, on the provider's site (at the host of its API).
        public static string PutTask(string provider, string listTitleDue)
        {
            var api = provider switch { "google" => "GoogleTasksApiUrl", "microsoft" => "MicrosoftGraphUrl", "todoist" => "TodoistApiUrl", _ => null };
            var task = Regex.Match(listTitleDue ?? "", @"^(\S+)\s+(.+?)(?:\s+due\s+(\d{4}-\d{2}-\d{2}))?$");
            if (api == null || !task.Success)
                return "usage: task <google|microsoft|todoist> <list> <title> [due yyyy-mm-dd]";
            var form = new Dictionary<string, string> { { "list", task.Groups[1].Value }, { "title", task.Groups[2].Value }, { "due", task.Groups[3].Value } };
            using var response = http.PostAsync(Environment.GetEnvironmentVariable("FOCUSBOX_" + api) + "/site/" + provider + "/tasks",
                new FormUrlEncodedContent(form)).GetAwaiter().GetResult();
            return response.IsSuccessStatusCode ? $"task put into {provider} list {task.Groups[1].Value}" : $"the site answered {(int)response.StatusCode}";
        }
    }
}

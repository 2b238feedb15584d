/*
 * Base class for to-do services reached over OAuth2, with one shared instance per service held in
 * the static registry All. The public entry points (GetLists, GetTasks, SendCompleted) first pass
 * through InvokeAuthentication, which uses the stored account while it is unexpired, otherwise
 * tries a refresh-token grant, otherwise opens a browser sign-in whose Completed event stores the
 * new account and runs the pending work later. The work itself runs inside ExecuteWithTimeout,
 * which cancels after 15 seconds and turns any exception into an alert plus a default result.
 * Subclasses supply the endpoints and build the list, task, complete and reopen requests. Failed
 * responses show an alert, and a 401 or 403 deletes the stored account so the next call signs in
 * again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using FocusBox.Dependencies;
using FocusBox.Extensions;
using FocusBox.Helpers;
using FocusBox.Resx;
using FocusBox.ViewModel;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xamarin.Auth;
using Xamarin.Essentials;
using Xamarin.Forms;
using FocusBox.Controls.Tooltips;
using FocusBox.Utils;
using FocusBox.Data.Todo.Providers;
using System.Net.Http;

namespace FocusBox.Data.Todo
{
    /// <summary>
    /// Holds OAuth2 state in the OAuth2Account field, which requests bind to when they are created;
    /// the IsAuthenticated getter and a completed sign-in both replace it.
    /// </summary>
    public abstract class TodoProvider
    {
        #region Properties
        public abstract string Name { get; }
        public abstract string ImageFileName { get; }
        public abstract int ImageHeight { get; }
        public abstract int ImageWidth { get; }

        /// <summary>
        /// OAuth2 client settings, read by CreateAuthenticator for browser sign-in and by
        /// TryRefreshAuthToken for the refresh grant.
        /// </summary>
        protected abstract string ClientId { get; }
        protected abstract string ClientSecret { get; }
        protected abstract string CallbackUri { get; }
        protected abstract string AuthorizeUri { get; }
        protected abstract string AccessTokenUri { get; }
        protected abstract string Scope { get; }
        /// <summary>
        /// Default HTTP verbs, which subclasses may override.
        /// </summary>
        protected virtual string ListsUriRequestType { get; } = "GET";
        protected abstract string ListsUri { get; }
        protected virtual string TasksUriRequestType { get; } = "GET";
        protected abstract string TasksUriScheme { get; }
        protected virtual string TaskUpdateRequestType { get; } = "PATCH";
        protected abstract string TaskUpdateUriScheme { get; }
        /// <summary>
        /// When false, ReopenTask refuses recurring items without sending any request.
        /// </summary>
        protected abstract bool IsReopenRecurringTaskEnabled { get; }

        /// <summary>
        /// 15000 ms, so each guarded call is cancelled after 15 seconds.
        /// </summary>
        private int requestTimeoutMilliseconds = 15000;

        /// <summary>
        /// Replaced at the start of every ExecuteWithTimeout call and disposed when that call ends.
        /// </summary>
        protected CancellationTokenSource cancellationTokenSource;

        /// <summary>
        /// Copied into every request built here; when true, OAuth2RequestAdvanced sends the token
        /// in an Authorization header.
        /// </summary>
        public virtual bool UseAuthorizationHeader => false;

        protected readonly IStorage storage = Startup.ServiceProvider.GetService<IStorage>();

        /// <summary>
        /// Substrings looked for in error messages; any match makes AuthenticatorOnError show the
        /// access-denied text instead of the raw message.
        /// </summary>
        private List<string> accessDeniedIssues = new List<string>() 
        { 
            "OAuth Error = The user has denied access to the scope requested by the client application.", 
            "OAuth Error = AADSTS90135:+Token+issuance+cannot+proceed+because+user+declined+CMSI.", 
            "OAuth Error = access_denied" 
        };

        /// <summary>
        /// Set by OpenAuthUrl to the authenticator whose sign-in was most recently started; being
        /// static, it is shared by all providers, and a later sign-in replaces it.
        /// </summary>
        public static OAuth2Authenticator Authenticator { get; set; }
        public AppData AppData => (Application.Current as App)?.AppData;

        private ILogTracer LogTracer => AppData.LogTracer;

        /// <summary>
        /// Keyed by display name; SendCompleted looks up a task's provider by its ProviderKeyName.
        /// </summary>
        public static Dictionary<string, TodoProvider> All { get; }

        /// <summary>
        /// Key of the access token inside the account Properties, also passed to each request.
        /// </summary>
        protected virtual string AccessTokenParameterName => "access_token";

        /// <summary>
        /// The getter reloads OAuth2Account from storage, and InvokeAuthentication relies on that
        /// reload to have an account to refresh. It returns false when no account is stored or it
        /// lacks expire_time; for example, an expire_time of 10:00 with AppData.Now at 09:59 gives
        /// true, and at 10:00 gives false.
        /// </summary>
        public virtual bool IsAuthenticated
        {
            get
            {
                OAuth2Account = storage.RetrieveOAuth2Account(Name);

                if (OAuth2Account != null && OAuth2Account.Properties.ContainsKey("expire_time"))
                {
                    // expire_time is written by StoreOAuth2Account in round-trip "O" format.
                    var expireTime = DateTimeExtensions.ParseISODate(OAuth2Account.Properties["expire_time"]);
                    var now = AppData.Now;
                    return expireTime > now;
                }

                return false;
            }
        }

        protected Account OAuth2Account;

        #endregion

        #region Public Methods
        /// <summary>
        /// Throws if the key is missing from All. The result is true only when the update got a 2xx
        /// response. If a browser sign-in is needed, the method returns false at once, and the
        /// callback (with action) runs later, after sign-in completes.
        /// </summary>
        public static async Task<bool> SendCompleted(TodoItem todoItem, bool isCompleted, Action<bool> action)
        {
            var provider = TodoProvider.All[todoItem.ProviderKeyName];
            return await provider.InvokeAuthentication<bool>(async () =>
            {
                var result = await provider.ToggleTaskSafe(todoItem, isCompleted);
                action(result);
                return result;
            });
        }

        /// <summary>
        /// Returns null when offline, on error, or while a browser sign-in is pending. In that last
        /// case action receives the lists later, after the account is stored.
        /// </summary>
        public async Task<IEnumerable<TodoList>> GetLists(Action<IEnumerable<TodoList>> action)
        {
            return await InvokeAuthentication<IEnumerable<TodoList>>(async () =>
            {
                var result = await ExecuteWithTimeout(GetLists);
                action?.Invoke(result);
                return result;
            });
        }

        /// <summary>
        /// Cancellation by the timeout surfaces as an exception and is handled like any other
        /// failure: an alert, a log entry and a default result (null, or false for bool).
        /// </summary>
        private async Task<T> ExecuteWithTimeout<T>(Func<CancellationToken, Task<T>> actionToExecute)
        {
            try
            {
                this.cancellationTokenSource = new CancellationTokenSource(this.requestTimeoutMilliseconds);
                return await actionToExecute(cancellationTokenSource.Token);
            }
            catch (Exception ex)
            {
                App.DisplayAppInfoAlert(IssuesTextResources.Warning, IssuesTextResources.UnexpectedError + IssuesTextResources.IfYouSeeThat + TooltipControl.Support_Contacts.ToLowerInvariant(), AppResources.Close, "ExecuteWithTimeout");
                this.CurrentApp.LogError(ex: ex);
            }
            finally
            {
                cancellationTokenSource?.Dispose();
            }
            return default;
        }

        protected abstract Task<IEnumerable<TodoList>> GetLists(CancellationToken cancellationToken);

        protected abstract Task<IEnumerable<TodoItem>> GetTasks(string listId, CancellationToken cancellationToken, DateTime? maxDueDate = null);

        /// <summary>
        /// The returned request is sent by UpdateTask, and only a 2xx response counts as success.
        /// </summary>
        protected abstract OAuth2RequestAdvanced GetCompleteTaskRequest(TodoItem todoItem);

        protected abstract OAuth2RequestAdvanced GetReopenTaskRequest(TodoItem todoItem);

        protected App CurrentApp => Application.Current as App;

        /// <summary>
        /// Records a session event before the request; the completion flag selects CompleteTask or
        /// ReopenTask inside the timeout guard.
        /// </summary>
        private async Task<bool> ToggleTaskSafe(TodoItem todoItem, bool isCompleted)
        {
            AppData.RegisterSessionEvent();
            return await ExecuteWithTimeout(async (cancellationToken) =>
             {
                 if (isCompleted)
                 {
                     return await CompleteTask(todoItem, cancellationToken);
                 }
                 else
                 {
                     return await ReopenTask(todoItem, cancellationToken);
                 }
             });
        }
        #endregion

        #region Authorization and API

        static TodoProvider()
        {
            All = new Dictionary<string, TodoProvider>()
            {
                {"Google Tasks",new GoogleTasksProvider()},
                {"Microsoft Todo",new MicrosoftTodoProvider()},
                {"Todoist",new TodoistTasksProvider()}
            };

            if (DeviceParameters.IsDebugMode)
            {
                All.Add("TestTodoProvider", new TestTodoProvider());
            }
        }

        /// <summary>
        /// The order matters. The connectivity check comes first, then IsAuthenticated, which
        /// reloads OAuth2Account. Next comes the refresh if an expired account exists, and last the
        /// browser sign-in. The sign-in path returns default right away; onAuthComplete then runs
        /// from OnAuthorizationCompleted.
        /// </summary>
        public virtual async Task<T> InvokeAuthentication<T>(Func<Task<T>> onAuthComplete)
        {
            if (!InternetChecker.IsInternetConnected(IssuesTextResources.Warning, IssuesTextResources.NoInetConnection, "InvokeAuthentication"))
            {
                return default;
            }

            try
            {
                if (IsAuthenticated)
                    return await onAuthComplete();

                // Reaching this point with an account means it is stored but expired or has no
                // expire_time.
                if (OAuth2Account != null)
                {
                    LogTraceOAuth2Account();

                    if (await TryRefreshAuthToken())
                        return await onAuthComplete();
                }

                // The returned value is discarded; the method falls through to return default.
                await TryAuthorizeApplication(onAuthComplete);
            }
            catch (Exception e)
            {
                CurrentApp.LogError(e);
                LogTracer.CollectLog("AUTHENTICATION: " + JsonConvert.SerializeObject(e));
                App.DisplayAppInfoAlert(IssuesTextResources.Warning, string.Format(IssuesTextResources.Todo_CantAuthFormat + TooltipControl.Support_Contacts, Name), AppResources.Close, "InvokeAuthentication");
            }

            return default;
        }

        /// <summary>
        /// Logs the account as JSON, with its access and refresh token values replaced by their
        /// HalfString form. A missing refresh_token entry makes the indexer throw, which the catch
        /// logs.
        /// </summary>
        private void LogTraceOAuth2Account()
        {
            try
            {
                const string RefreshToken = "refresh_token";
                var oldOAuth2Account = JObject.FromObject(OAuth2Account);
                var token = OAuth2Account.Properties[AccessTokenParameterName]?.HalfString();
                var refreshToken = OAuth2Account.Properties[RefreshToken]?.HalfString();
                oldOAuth2Account.SelectToken("Properties." + AccessTokenParameterName)?.Replace(token);
                oldOAuth2Account.SelectToken("Properties.refresh_token")?.Replace(refreshToken);

                LogTracer.CollectLog("LOG_TOKEN_PROPERTY: oldOAuth2Account " + oldOAuth2Account);
            }
            catch (Exception e)
            {
                CurrentApp.LogError(e);
                LogTracer.CollectLog("LOG_TOKEN_PROPERTY: " + JsonConvert.SerializeObject(e));
            }
        }

        /// <summary>
        /// Subscribes to Completed before the browser opens, so the result is not missed. It always
        /// returns default, and the real result arrives through the event.
        /// </summary>
        internal virtual async Task<T> TryAuthorizeApplication<T>(Func<Task<T>> onAuthComplete)
        {
            var authenticator = CreateAuthenticator();
            authenticator.Completed += (o, e) => OnAuthorizationCompleted(o, e, onAuthComplete);
            await Task.Delay(1000);
            await OpenAuthUrl(authenticator);
            return default;
        }

        /// <param name="onAuthComplete">RUN after savings account</param>
        protected async void OnAuthorizationCompleted<T>(object sender, AuthenticatorCompletedEventArgs args, Func<Task<T>> onAuthComplete)
        {
            // Because this method is async void, any exception is caught inside it.
            // Unauthenticated results are ignored here, since failures reach AuthenticatorOnError
            // instead.
            if (args.IsAuthenticated)
            {
                try
                {
                    OAuth2Account = args.Account;
                    // Storing first makes the next IsAuthenticated call true. StoreOAuth2Account
                    // throws if expires_in is missing or not an integer, which the catch turns
                    // into an alert.
                    StoreOAuth2Account();
                    await onAuthComplete();
                }
                catch (Exception e)
                {
                    CurrentApp.LogError(e);
                    App.DisplayAppInfoAlert(IssuesTextResources.Warning, string.Format(IssuesTextResources.Todo_CantAuthFormat + TooltipControl.Support_Contacts, Name), AppResources.Close, "OnAuthorizationCompleted");
                }
            }
        }

        /// <summary>
        /// Field names match the JSON keys of the token endpoint reply. An absent expires_in
        /// deserializes to 0.
        /// </summary>
        public class RefreshTokenResponse
        {
            // ReSharper disable NotAccessedField.Local
            public string access_token;
            public int expires_in;
            public string scope;
            public string token_type;
            public string refresh_token;
            // ReSharper restore NotAccessedField.Local
        }

        /// <summary>
        /// Runs only when a refresh token is stored and the device is online. It posts a
        /// refresh_token grant to AccessTokenUri and, on a 200 reply, writes the new access token
        /// and expiry into the account and stores it. Any other status gives an alert, a log entry
        /// and false.
        /// </summary>
        private async Task<bool> TryRefreshAuthToken()
        {
            if (this.OAuth2Account.Properties.ContainsKey(OAuth2Constants.KeyRefreshToken) && this.AppData.IsInternetConnected)
            {
                OAuth2Request request = CreateRequest(OAuth2Constants.RequestMethodPost, new Uri(AccessTokenUri), new Dictionary<string, string>()
                {
                    { "client_id", ClientId },
                    { "client_secret", ClientSecret },
                    { "grant_type", "refresh_token" },
                    { "refresh_token", this.OAuth2Account.Properties[OAuth2Constants.KeyRefreshToken] }
                });
                if (request == null)
                    return false;

                Response response = await request.GetResponseAsync();
                // OAuth2RequestAdvanced returns a null response when building the request throws
                // InvalidOperationException.
                if (response == null)
                    return false;

                var responseText = response.GetResponseText();

                if (response.StatusCode != HttpStatusCode.OK)
                {
                    App.DisplayAppInfoAlert(IssuesTextResources.Warning, string.Format(IssuesTextResources.Task_CantRefreshTokenCodeFormat + TooltipControl.Support_Contacts, response.StatusCode, Name, responseText), AppResources.Close, OAuth2Constants.MethodTryRefreshAuthToken);
                    this.CurrentApp.LogError(text: $"ResponseText: {responseText ?? OAuth2Constants.Null} \n {Name} \t response.StatusCode: {response.StatusCode}");
                    this.LogTracer.CollectLog($"TryRefreshAuthToken: ResponseText: {responseText ?? OAuth2Constants.Null} \t response.StatusCode: {response.StatusCode}");
                    return false;
                }
                if (responseText == null)
                    return false;

                var result = JsonConvert.DeserializeObject<RefreshTokenResponse>(responseText);

                OAuth2Account.Properties[OAuth2Constants.KeyToken] = result.access_token;
                OAuth2Account.Properties[OAuth2Constants.KeyExpiresIn] = result.expires_in.ToString();

                StoreOAuth2Account();
                return true;
            }
            return false;
        }

        /// <summary>
        /// After deletion, IsAuthenticated reads null into OAuth2Account. InvokeAuthentication then
        /// skips the refresh and goes straight to browser sign-in.
        /// </summary>
        public void ClearAuthorization()
        {
            storage.DeleteOAuth2Account(Name);
        }

        /// <summary>
        /// The request takes the OAuth2Account current at creation time, so build requests only
        /// after authentication has run.
        /// </summary>
        protected OAuth2RequestAdvanced CreateRequest(string method, Uri uri, Dictionary<string, string> parameters = null)
        {
            return new OAuth2RequestAdvanced(method, uri, parameters, OAuth2Account)
            {
                UseAuthorizationHeader = this.UseAuthorizationHeader,
                AccessTokenParameterName = this.AccessTokenParameterName
            };
        }

        /// <summary>
        /// Sends the dictionary as a UTF-8 JSON body with content type application/json, instead of
        /// as parameters.
        /// </summary>
        protected OAuth2RequestAdvanced CreateRequestWithContent(string method, Uri uri, Dictionary<string, string> content = null)
        {
            var requestContent = new StringContent(JsonConvert.SerializeObject(content), System.Text.Encoding.UTF8, "application/json");
            return new OAuth2RequestAdvanced(method, uri, requestContent, OAuth2Account)
            {
                UseAuthorizationHeader = this.UseAuthorizationHeader,
                AccessTokenParameterName = this.AccessTokenParameterName
            };
        }

        /// <summary>
        /// Uses the browser-based (non-native) sign-in UI and wires the error handler, which logs
        /// the failure and clears stored authorization.
        /// </summary>
        protected virtual OAuth2Authenticator CreateAuthenticator()
        {
            var authenticator = new OAuth2Authenticator(
                clientId: this.ClientId,
                clientSecret: this.ClientSecret,
                scope: this.Scope,
                authorizeUrl: new Uri(AuthorizeUri),
                redirectUrl: new Uri(this.CallbackUri),
                accessTokenUrl: new Uri(this.AccessTokenUri),
                getUsernameAsync: null,
                isUsingNativeUI: false);
            authenticator.BrowsingCompleted += AuthenticatorOnBrowsingCompleted;
            authenticator.Error += AuthenticatorOnError;
            return authenticator;
        }

        protected virtual Dictionary<string, string> AdditionalAuthenticatorParams => null;

        protected void AuthenticatorOnError(object sender, AuthenticatorErrorEventArgs e)
        {
            CurrentApp.LogError(new TodoAuthException(e?.Message, e?.Exception));
            LogTracer.CollectLog("TODOAUTH: " + e?.Message + JsonConvert.SerializeObject(e?.Exception));
            App.DisplayAppInfoAlert(IssuesTextResources.Warning, (e?.Message != null && accessDeniedIssues.Where(x => e.Message.Contains(x)).Any()) ? IssuesTextResources.Todo_AccessDenied : e?.Message + "\n" + TooltipControl.Support_Contacts, AppResources.Close, "AuthenticatorOnError");
            // Removing the stored account makes the next attempt begin with a fresh sign-in.
            ClearAuthorization();
        }

        protected void AuthenticatorOnBrowsingCompleted(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Subtracts a 60-second margin so the token counts as expired before the server rejects
        /// it. For example, expires_in "3600" is rewritten as "3540", and expire_time becomes
        /// AppData.Now plus 3540 seconds. The account is then saved under Name.
        /// </summary>
        protected virtual void StoreOAuth2Account()
        {
            const int ExpireCorrectionSpanInSeconds = 60;

            var correctedExpireTimeInSeconds = int.Parse(OAuth2Account.Properties["expires_in"]) - ExpireCorrectionSpanInSeconds;
            OAuth2Account.Properties["expires_in"] = correctedExpireTimeInSeconds.ToString();

            var correctExpireDateString = AppData.Now.AddSeconds(correctedExpireTimeInSeconds).ToString("O");

            if (OAuth2Account.Properties.ContainsKey("expire_time"))
            {
                OAuth2Account.Properties["expire_time"] = correctExpireDateString;
            }
            else
            {
                OAuth2Account.Properties.Add("expire_time", correctExpireDateString);
            }
            storage.StoreOAuth2Account(OAuth2Account, this.Name);
        }
        /// <summary>
        /// Any status other than 200, or a null response, gives an alert and an empty array.
        /// Otherwise it parses the body as a top-level array, or, when jItemsKey is given, takes
        /// the array under that property, so a body like {"items":[…]} with key "items" yields its
        /// elements. A missing key also yields an empty array.
        /// </summary>
        protected async Task<T[]> ExecuteRequestAsArray<T>(OAuth2RequestAdvanced request, CancellationToken cancellationToken, string jItemsKey = null)
        {
            var response = await request.GetResponseAsync(cancellationToken);
            if (response == null || response.StatusCode != HttpStatusCode.OK)
            {
                HandleFailedRequest(response, request.Url);
                return Array.Empty<T>();
            }
            var text = response.GetResponseText();
            var items = string.IsNullOrEmpty(jItemsKey)
                ? JsonConvert.DeserializeObject<T[]>(text)
                : JObject.Parse(text)[jItemsKey]?.ToObject<T[]>();
            return items ?? Array.Empty<T>();
        }

        /// <summary>
        /// Keeps the input order and drops any item the converter maps to null. Each item is given
        /// the same listId.
        /// </summary>
        protected IEnumerable<TodoItem> ConvertTodoItems<T>(IEnumerable<T> todoItems, Func<T, string, TodoItem> todoConverter, string listId)
        {
            var result = new List<TodoItem>();
            foreach (var changingTask in todoItems)
            {
                var todoItem = todoConverter(changingTask, listId);
                if (todoItem != null)
                {
                    result.Add(todoItem);
                }
            }
            return result;
        }

        #endregion
        /// <summary>
        /// InvokeAuthentication wraps ExecuteWithTimeout here, so a timeout or an error yields
        /// null. maxDueDate is passed through unchanged to the subclass query.
        /// </summary>
        public async Task<IEnumerable<TodoItem>> GetTasks(string listId, Action<IEnumerable<TodoItem>> action, DateTime? maxDueDate = null)
        {
            return await InvokeAuthentication<IEnumerable<TodoItem>>(() =>
            {
                return ExecuteWithTimeout(async cancellationToken =>
                {
                    var result = await GetTasks(listId, cancellationToken, maxDueDate);
                    action?.Invoke(result);
                    return result;
                });
            });
        }




        /// <summary>
        /// The local item is changed only after the server accepted the update. CompleteDate uses
        /// DateTime.Now, the device's local clock.
        /// </summary>
        protected virtual async Task<bool> CompleteTask(TodoItem todoItem, CancellationToken cancellationToken)
        {
            var request = GetCompleteTaskRequest(todoItem);
            var result = await UpdateTask(request, cancellationToken);

            if (result)
            {
                todoItem.CompleteDate = DateTime.Now;
                todoItem.TaskStatus = TodoTaskStatus.Completed;
            }

            return result;
        }

        /// <summary>
        /// For recurring items this returns false without sending a request unless the subclass
        /// enables reopening. On success it clears CompleteDate and resets the status to
        /// NotStarted.
        /// </summary>
        protected virtual async Task<bool> ReopenTask(TodoItem todoItem, CancellationToken cancellationToken)
        {
            if (todoItem.IsRecurring && !IsReopenRecurringTaskEnabled)
                return false;

            var request = GetReopenTaskRequest(todoItem);
            var result = await UpdateTask(request, cancellationToken);

            if (result)
            {
                todoItem.CompleteDate = null;
                todoItem.TaskStatus = TodoTaskStatus.NotStarted;
            }
            return result;
        }

        /// <summary>
        /// Fills the scheme's positional placeholders in order; for example,
        /// "…/lists/{0}/tasks/{1}" with "L1" and "T7" becomes "…/lists/L1/tasks/T7". string.Format
        /// throws if fewer values than placeholders are given, and Uri throws if the result is not
        /// an absolute URI.
        /// </summary>
        protected OAuth2RequestAdvanced PrepareRequest(string uriScheme, string httpMethod, Dictionary<string, string> bodyParams = null, params string[] uriParams)
        {
            var uri = new Uri(string.Format(uriScheme, uriParams));
            return CreateRequest(httpMethod, uri, bodyParams);
        }

        protected OAuth2RequestAdvanced PrepareRequestWithContent(string uriScheme, string httpMethod, Dictionary<string, string> content = null, params string[] uriParams)
        {
            var uri = new Uri(string.Format(uriScheme, uriParams));
            return CreateRequestWithContent(httpMethod, uri, content);
        }

        /// <summary>
        /// Accepts any status from 200 to 299, so a 204 reply to an update counts as success. A
        /// null response counts as failure.
        /// </summary>
        private async Task<bool> UpdateTask(OAuth2RequestAdvanced request, CancellationToken cancellationToken)
        {
            var response = await request.GetResponseAsync(cancellationToken);

            if (response == null || (int)response.StatusCode < 200 || (int)response.StatusCode > 299)
            {
                HandleFailedRequest(response, request.Url);
                return false;
            }
            return true;
        }

        /// <summary>
        /// The static Authenticator is set before the browser opens; the initial authorize URL is
        /// then opened through Xamarin.Essentials Launcher.
        /// </summary>
        public async System.Threading.Tasks.Task OpenAuthUrl(OAuth2Authenticator auth)
        {
            Authenticator = auth;

            var initialUrl = await auth.GetInitialUrlAsync();
            await Launcher.OpenAsync(initialUrl);
        }

        /// <summary>
        /// Always alerts and logs. A 401 or 403 also deletes the stored account, so the next call
        /// re-authenticates instead of retrying with the same token.
        /// </summary>
        protected void HandleFailedRequest(Response response, Uri requestUri)
        {
            App.DisplayAppInfoAlert(IssuesTextResources.Warning, string.Format(IssuesTextResources.Todo_CantCompleteOperation + TooltipControl.Support_Contacts, Name), AppResources.Close, "HandleFailedRequest");
            var ex = (response == null)
                    ? new CompleteTaskException($"Response is null. Request: {requestUri}")
                    : new CompleteTaskException($"Inconsistent status: {response.StatusCode}\n{response.GetResponseText()}\n{requestUri?.ToString()}");
            CurrentApp.LogError(ex);
            if (response != null && (response.StatusCode == HttpStatusCode.Unauthorized || response.StatusCode == HttpStatusCode.Forbidden))
            {
                ClearAuthorization();
            }
        }

        /// <summary>
        /// Extends the Xamarin.Auth request with a JSON-body constructor and an option to send the
        /// token in an Authorization header.
        /// </summary>
        public class OAuth2RequestAdvanced : OAuth2Request
        {
            private App CurrentApp => Application.Current as App;
            public AppData AppData => (Application.Current as App)?.AppData;

            public bool UseAuthorizationHeader { get; set; }

            public OAuth2RequestAdvanced(string method, Uri url, IDictionary<string, string> parameters, Account account) : base(method, url, parameters, account)
            {
            }

            public OAuth2RequestAdvanced(string method, Uri url, StringContent contentString, Account account)
                : base(method, url, null, account)
            {
                // Parameters are null here, so the body comes only from this content.
                this.GetPreparedWebRequest().Content = contentString;
            }
            /// <summary>
            /// Adds the header to the prepared message before sending when the header option is on.
            /// The catch covers only exceptions thrown while setting up the request; failures
            /// inside the returned task reach the caller. On a caught error it alerts, logs and
            /// returns null, which callers treat as failure.
            /// </summary>
            public override Task<Response> GetResponseAsync(CancellationToken cancellationToken)
            {
                try
                {
                    if (UseAuthorizationHeader)
                    {
                        if (this.Account == null)
                        {
                            throw new InvalidOperationException("You must specify an Account for this request to proceed");
                        }

                        var req = this.GetPreparedWebRequest();

                        var authHeader = GetAuthorizationHeader(this.Account);

                        req.Headers.Add("Authorization", authHeader);
                    }

                    return base.GetResponseAsync(cancellationToken);
                }
                catch (InvalidOperationException ioex)
                {
                    App.DisplayAppInfoAlert(IssuesTextResources.Issue_Title, IssuesTextResources.Auth_Issue_Message, FocusBox.Resx.AppResources.Close, "GetResponseAsync");
                    this.CurrentApp.LogError(ioex);
                }

                return null;
            }
        }


        /// <summary>
        /// OAuth2 authenticator that appends extra query parameters to the authorize URL and reads
        /// a JSON token from the redirect fragment. It reports results through its own
        /// AuthCompleted and AuthError events.
        /// </summary>
        public class AzureAuthenticatorWithParams : OAuth2Authenticator
        {
            /// <summary>
            /// Raised both when the base Completed event fires (wired in each constructor) and
            /// directly from OnPageEncountered.
            /// </summary>
            public new event EventHandler<AuthenticatorCompletedEventArgs> AuthCompleted;
            public new event EventHandler<AuthenticatorErrorEventArgs> AuthError;

            private readonly Dictionary<string, string> _additionalParams;

            public AzureAuthenticatorWithParams(string clientId, string scope, Uri authorizeUrl, Uri redirectUrl, GetUsernameAsyncFunc getUsernameAsync = null, bool isUsingNativeUI = false, Dictionary<string, string> additionalParams = null) : base(clientId, scope, authorizeUrl, redirectUrl, getUsernameAsync, isUsingNativeUI)
            {
                _additionalParams = additionalParams;
                Completed += (sender, args) => AuthCompleted?.Invoke(sender, args);
            }
            public AzureAuthenticatorWithParams(string clientId, string clientSecret, string scope, Uri authorizeUrl, Uri redirectUrl, Uri accessTokenUrl, GetUsernameAsyncFunc getUsernameAsync = null, bool isUsingNativeUI = false, Dictionary<string, string> additionalParams = null) : base(clientId, clientSecret, scope, authorizeUrl, redirectUrl, accessTokenUrl, getUsernameAsync, isUsingNativeUI)
            {
                _additionalParams = additionalParams;
                Completed += (sender, args) => AuthCompleted?.Invoke(sender, args);
            }

            /// <summary>
            /// Does nothing when no extra parameters were given; otherwise each pair is added to
            /// the authorize query.
            /// </summary>
            protected override void OnCreatingInitialUrl(IDictionary<string, string> query)
            {
                if (_additionalParams != null)
                {
                    foreach (var item in _additionalParams)
                    {
                        query.Add(item.Key, item.Value);
                    }
                }
            }

            /// <summary>
            /// Does not call the base method. It expects a "token" fragment holding JSON with
            /// user.userId and authenticationToken and builds an Account from them, with the raw
            /// token under "token". A parse or member-access failure raises AuthError with the
            /// exception message and logs it; a missing fragment raises AuthError with "Can't find
            /// token".
            /// </summary>
            protected override void OnPageEncountered(
                Uri url,
                IDictionary<string, string> query,
                IDictionary<string, string> fragment)
            {
                var token = string.Empty;

                if (fragment.TryGetValue("token", out token))
                {
                    try
                    {
                        dynamic x = JObject.Parse(token);
                        string userId = x.user.userId;
                        string rawToken = x.authenticationToken;

                        var authAccount = new Account(userId, new Dictionary<string, string>() { { "token", rawToken } });
                        var authCompletedInfo = new AuthenticatorCompletedEventArgs(authAccount);
                        AuthCompleted?.Invoke(this, authCompletedInfo);
                    }
                    catch (Exception exc)
                    {
                        AuthError?.Invoke(this, new AuthenticatorErrorEventArgs(exc.Message));
                        (Application.Current as App).LogError(exc);
                    }
                }
                else
                {
                    AuthError?.Invoke(this, new AuthenticatorErrorEventArgs("Can't find token"));
                }
            }
        }


    }
}

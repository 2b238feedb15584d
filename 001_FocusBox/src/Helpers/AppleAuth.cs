using System;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using FocusBox.Data;
using FocusBox.Data.Todo;
using Newtonsoft.Json;
using Xamarin.Auth;
using Xamarin.Forms;

namespace FocusBox.Helpers
{
    /// <summary>
    /// Sign in with Apple authorization provider.
    /// </summary>
    /// <seealso cref="FocusBox.Data.Todo.TodoProvider" />
    public class AppleAuth : TodoProvider
    {
        /// <summary>
        /// The key name
        /// </summary>
        public const string KeyName = "Apple";

        /// <summary>
        /// Gets the name of the List.
        /// </summary>
        /// <value>The name of the List.</value>
        public override string Name => KeyName;

        /// <summary>
        /// Gets the name of the image file.
        /// </summary>
        /// <value>The name of the image file.</value>
        public override string ImageFileName => "ic_apple_44.png";

        /// <summary>
        /// Gets the height of the icon for this todo provider.
        /// </summary>
        /// <value>The height of the image.</value>
        public override int ImageHeight => 44;

        /// <summary>
        /// Gets the width of the icon for this todo provider.
        /// </summary>
        /// <value>The width of the image.</value>
        public override int ImageWidth => 44;

        protected override string ClientId => "YOUR_APPLE_SERVICE_ID";

        protected override string ClientSecret => "stub";

        protected override string CallbackUri => "com.quavanex.dordalia:/oauth2redirect";

        /// <summary>
        /// Read from configuration on every access: the AppleAuthUrl value with the login path
        /// appended, so a missing key gives a bare path and new Uri fails in
        /// CreateAzureAuthenticator.
        /// </summary>
        protected override string AuthorizeUri => Startup.ServiceProvider.GetService<Microsoft.Extensions.Configuration.IConfiguration>()["AppleAuthUrl"] + "/.auth/login/apple";

        protected override string AccessTokenUri => "https://appleid.apple.com/auth/token";

        protected override string Scope => string.Empty;

        /// <summary>
        /// Holds the last error reported by the authenticator; only the AuthError handler assigns
        /// it.
        /// </summary>
        public AppleAuthorizationException AuthorizationException { get; private set; }

        protected override string AccessTokenParameterName => "token";

        protected override string ListsUri => string.Empty;

        protected override string TasksUriScheme => string.Empty;

        protected override Task<System.Collections.Generic.IEnumerable<TodoList>> GetLists(CancellationToken cancellationToken)
            => null;

        protected override Task<System.Collections.Generic.IEnumerable<TodoItem>> GetTasks(string listId, CancellationToken cancellationToken, DateTime? maxDueDate = null)
            => null;

        protected override string TaskUpdateUriScheme => string.Empty;

        protected override bool IsReopenRecurringTaskEnabled => false;

        private bool CanSaveCredentials => true;

        private bool EnabledForUser { get; set; }

        /// <summary>
        /// Always completes with true, so the failure branch in TryAuthorizeApplication is not
        /// taken with this body; the account is persisted under Name, which is "Apple".
        /// </summary>
        private Task<bool> TrySaveAccountAsync(Account account)
        {
            OAuth2Account = account;
            storage.StoreOAuth2Account(account, Name);
            return Task.FromResult(true);
        }

        /// <summary>
        /// Creates the azure authenticator.
        /// </summary>
        /// <returns>AzureAuthenticatorWithParams.</returns>
        protected AzureAuthenticatorWithParams CreateAzureAuthenticator()
        {
            // Each endpoint comes from the overridden properties, so bad URI strings throw here,
            // before any event handler is attached; the extra parameter is sent along with the
            // authorize request.
            return new AzureAuthenticatorWithParams(
                clientId: ClientId,
                clientSecret: ClientSecret,
                scope: Scope,
                authorizeUrl: new Uri(AuthorizeUri),
                redirectUrl: new Uri(CallbackUri),
                accessTokenUrl: new Uri(AccessTokenUri),
                getUsernameAsync: null,
                isUsingNativeUI: false,
                additionalParams: new System.Collections.Generic.Dictionary<string, string>()
                {
                    {"post_login_redirect_url", "com.quavanex.dordalia%3A%2Foauth2redirect"},
                }
                );
        }

        /// <summary>
        /// Returns default(T) when sign-in fails or is cancelled, the callback's value when it
        /// succeeds, and rethrows the callback's exception through the awaited task.
        /// </summary>
        internal override async Task<T> TryAuthorizeApplication<T>(Func<Task<T>> onAuthComplete)
        {
            // Turns the authenticator's events into one awaitable result; whichever handler
            // settles it first decides what the method returns.
            var tcs = new TaskCompletionSource<T>();
            var authenticator = CreateAzureAuthenticator();
            authenticator.AuthError += (sender, args) =>
            {
                // If an error occurs, the user is not signed in.
                AuthorizationException = new AppleAuthorizationException(args.Message, args.Exception);
                Debug.WriteLine("AzureAD Auth Error: " + AuthorizationException);
                // An error completes with default rather than an exception, so callers must treat
                // default as "not signed in" and read AuthorizationException for details.
                tcs.TrySetResult(default);
            };
            authenticator.AuthCompleted += async (sender, args) =>
            {
                if (args.IsAuthenticated)
                {
                    if (CanSaveCredentials)
                    {
                        if (!await TrySaveAccountAsync(args.Account))
                        {
                            EnabledForUser = false;
                            tcs.TrySetException(new Exception("Failed to save account"));
                            return;
                        }
                    }
                    else
                    {
                        storage.StoreOAuth2Account(args.Account, Name);
                    }

                    // If onAuthComplete throws, the catch sets the exception first, so the
                    // TrySetResult below has no effect and the caller sees the exception rather
                    // than default.
                    T result = default;
                    try
                    {
                        EnabledForUser = true;
                        result = await onAuthComplete();
                    }
                    catch (Exception ex)
                    {
                        EnabledForUser = false;
                        // Removes the account stored just above, so a failed callback leaves no
                        // saved sign-in for this provider.
                        if (args.Account != null)
                            storage.DeleteOAuth2Account(Name);
                        FileLogger.Instance.LogError(ex);
                        tcs.TrySetException(ex);
                    }

                    tcs.TrySetResult(result);
                }
                else
                {
                    // The user cancelled
                    tcs.SetResult(default);
                }
            };
            // Waits one second before the login page is opened.
            await Task.Delay(1000);
            await OpenAuthUrl(authenticator);
            // Completes only when one of the two handlers settles the source; if neither event
            // fires, this await does not finish.
            return await tcs.Task;
        }

        /// <summary>
        /// Reports success without sending any request, as does ReopenTask below.
        /// </summary>
        protected override Task<bool> CompleteTask(TodoItem todoItem, CancellationToken cancellationToken)
            => Task.FromResult(true);

        protected override Task<bool> ReopenTask(TodoItem todoItem, CancellationToken cancellationToken)
            => Task.FromResult(true);

        /// <summary>
        /// Gets the complete task request.
        /// </summary>
        /// <param name="todoItem">The todo item.</param>
        /// <returns>OAuth2RequestAdvanced.</returns>
        protected override OAuth2RequestAdvanced GetCompleteTaskRequest(TodoItem todoItem) => null;

        /// <summary>
        /// Gets the reopen task request.
        /// </summary>
        /// <param name="todoItem">The todo item.</param>
        /// <returns>OAuth2RequestAdvanced.</returns>
        protected override OAuth2RequestAdvanced GetReopenTaskRequest(TodoItem todoItem) => null;
    }
}

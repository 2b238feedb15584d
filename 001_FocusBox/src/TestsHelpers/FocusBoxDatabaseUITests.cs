/*
 * A database subclass for UI tests that can take over another instance's state. For the debug
 * user, it replaces remote calls with a two-second delay. MapProtectedProperties copies the listed
 * storage, client, auth and table members from an existing PKCEAuthFlow database. Remote requests
 * and the user-name refresh compare DeviceParameters.UserId with DebugUser, ignoring case, and
 * call the base implementation only for other users. Authentication always waits two seconds and
 * wraps the client's current user.
 */
using System;
using System.Collections.Generic;
using FocusBox.Data;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Threading;

namespace FocusBox.TestsHelpers
{
    public class FocusBoxDatabaseUITests : FocusBoxDatabasePKCEAuthFlow
    {
        /// <summary>
        /// Only the listed members are taken from sourceDatabase; any other state keeps this
        /// instance's own values.
        /// </summary>
        public void MapProtectedProperties(FocusBoxDatabasePKCEAuthFlow sourceDatabase)
        {
            LocalStore = sourceDatabase.LocalStore;
            MobileServiceClient = sourceDatabase.MobileServiceClient;
            MobileServiceAuthenticationProvider = sourceDatabase.MobileServiceAuthenticationProvider;
            Initialized = sourceDatabase.Initialized;
            AuthRunning = sourceDatabase.AuthRunning;
            Settings = sourceDatabase.Settings;
            Chunks = sourceDatabase.Chunks;
            Contexts = sourceDatabase.Contexts;
            DeviceStates = sourceDatabase.DeviceStates;
            TodoItems = sourceDatabase.TodoItems;
            Steps = sourceDatabase.Steps;
            ErrorLogs = sourceDatabase.ErrorLogs;
        }

        protected override async Task ExecuteRequestAgainstRemoteDatabase(Func<CancellationToken, Task> remoteDbAction, 
            [CallerMemberName]string callerMemberName = null, bool repeatedAfterRefresh = false)
        {
            FocusBox.ViewModel.AppData.RegisterSessionEvent("User Id is " + DeviceParameters.UserId);
            // For the debug user, remoteDbAction is never invoked, so callers see a two-second
            // wait and no remote effect.
            if (DeviceParameters.UserId.Equals(DeviceParameters.DebugUser, StringComparison.CurrentCultureIgnoreCase))
            {
                FocusBox.ViewModel.AppData.RegisterSessionEvent("ExecuteRequestAgainstRemoteDatabase emulation runs");
                await Task.Delay(2000);
            }
            else
            {
                FocusBox.ViewModel.AppData.RegisterSessionEvent("ExecuteRequestAgainstRemoteDatabase real runs for the UITest db");
                await base.ExecuteRequestAgainstRemoteDatabase(remoteDbAction, callerMemberName, repeatedAfterRefresh);
            }
        }

        protected override async Task UpdateUserNameDeviceParametersFromAzureService()
        {
            FocusBox.ViewModel.AppData.RegisterSessionEvent("User Id is " + DeviceParameters.UserId);
            // Same debug-user switch as the request method: the base refresh runs only for other
            // users.
            if (DeviceParameters.UserId.Equals(DeviceParameters.DebugUser, StringComparison.CurrentCultureIgnoreCase))
            {
                FocusBox.ViewModel.AppData.RegisterSessionEvent("UpdateUserNameDeviceParametersFromAzureService emulation runs");
                await Task.Delay(2000);
            }
            else
            {
                FocusBox.ViewModel.AppData.RegisterSessionEvent("ExecuteRequestAgainstRemoteDatabase real runs for the UITest db");
                await base.UpdateUserNameDeviceParametersFromAzureService();
            }
        }

        protected override async Task<AzureMobileServiceAuthResult> TryAuthenticate(IDictionary<string, string> parameters)
        {
            // The parameters are ignored; the result wraps whatever user the mobile client already
            // holds.
            await Task.Delay(2000);
            return new AzureMobileServiceAuthResult(MobileServiceClient.CurrentUser);
        }
    }
}

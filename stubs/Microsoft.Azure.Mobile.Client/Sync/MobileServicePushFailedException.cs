// Stand-in for the Azure Mobile Apps client (Microsoft.Azure.Mobile.Client, not served here): the result of a push
// that failed for some operations, and the per-operation errors with the ways to resolve them.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Net;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

namespace Microsoft.WindowsAzure.MobileServices.Sync
{
    public enum MobileServiceTableOperationKind
    {
        Insert,
        Update,
        Delete,
    }

    public class MobileServicePushFailedException : Exception
    {
        public MobileServicePushFailedException(MobileServicePushCompletionResult pushResult, Exception innerException)
            : base($"Push operation has failed: {pushResult.Errors.Count} operation(s) failed. See the PushResult for details.", innerException)
        {
            PushResult = pushResult;
        }

        public MobileServicePushCompletionResult PushResult { get; }
    }

    /// <summary>
    /// Unlike the client library, whose push result also reports a Status saying why the push
    /// ended, this result carries only the errors.
    /// </summary>
    public class MobileServicePushCompletionResult
    {
        internal MobileServicePushCompletionResult(IList<MobileServiceTableOperationError> errors)
        {
            Errors = new ReadOnlyCollection<MobileServiceTableOperationError>(errors);
        }

        public ReadOnlyCollection<MobileServiceTableOperationError> Errors { get; }
    }

    public class MobileServiceTableOperationError
    {
        private readonly MobileServiceSyncContext context;
        private readonly string operationId;

        internal MobileServiceTableOperationError(MobileServiceSyncContext context, string operationId, MobileServiceTableOperationKind operationKind,
            HttpStatusCode? status, string tableName, JObject item, JObject result)
        {
            this.context = context;
            this.operationId = operationId;
            OperationKind = operationKind;
            Status = status;
            TableName = tableName;
            Item = item;
            Result = result;
        }

        public MobileServiceTableOperationKind OperationKind { get; }

        public HttpStatusCode? Status { get; }

        public string TableName { get; }

        public JObject Item { get; }

        public JObject Result { get; }

        public Task CancelAndDiscardItemAsync()
        {
            return context.CancelOperationAsync(operationId, TableName, null);
        }

        public Task CancelAndUpdateItemAsync(JObject item)
        {
            return context.CancelOperationAsync(operationId, TableName, item ?? throw new ArgumentNullException(nameof(item)));
        }

        public Task UpdateOperationAsync(JObject item)
        {
            return context.UpdateOperationAsync(operationId, TableName, item ?? throw new ArgumentNullException(nameof(item)));
        }
    }
}

/*
 * Wraps the backend's store HTTP API. GET endpoints go through the shared GetAsync helper, and the
 * token and receipt endpoints POST a JSON body, all through one HttpClient built from the
 * "DordaliaUrl" factory entry. Before each request, GetHttpClient compares the X-ZUMO-AUTH header
 * with the current DeviceParameters.AuthToken and replaces it if they differ, so a token refreshed
 * after construction is still sent. GET failures other than 404 throw PurchaseException, while
 * near-empty bodies yield the type's default. Receipt verification also requires the server's
 * result token to match one built locally.
 */
using FocusBox.Data;
using FocusBox.Helpers;
using FocusBox.Store.Dto;
using FocusBox.ViewModel;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace FocusBox.Store.DordaliaClient
{
    public class DordaliaStoreClient
    {
        readonly HttpClient httpClient;

        readonly string purchaseListUri = "/api/store/purchaseList";
        readonly string activePurchaseUri = "/api/store/activePurchased?productKey={0}";
        readonly string dordaliaStoreVersionUri = "/api/store/dordaliaStoreVersion";
        readonly string azureTokenUri = "/api/store/azureToken";
        /// <summary>
        /// In GetTokenStatus, {0} receives the StoreType enum name and {1} the device id.
        /// </summary>
        readonly string storeTokenStatusUri = "/api/store/platformTokenStatus?storeType={0}&deviceUid={1}";
        readonly string verifyPurchase = "/api/store/verifypurchase";
        readonly string updateStoreTokenUri = "/api/store/platformStoreToken";

        private DordaliaStoreClient() { }
        public DordaliaStoreClient(IHttpClientFactory httpClientFactory)
        {
            // The URIs above are relative, so requests resolve against the base address configured
            // for this named client.
            httpClient = httpClientFactory.CreateClient("DordaliaUrl");
            // GetHttpClient calls First() on this header, so it must exist from construction
            // onwards.
            httpClient.DefaultRequestHeaders.Add("X-ZUMO-AUTH", DeviceParameters.AuthToken);
        }

        public async Task<List<PurchaseDto>> GetAllUserPurchases() 
            => await GetAsync<List<PurchaseDto>>(purchaseListUri);

        public async Task<PurchaseDto> CheckPurchase(string productKey) 
            => await GetAsync<PurchaseDto>(string.Format(activePurchaseUri, productKey));

        public async Task<bool> VerifyReceipt(VerifyReceipt verifyReceipt)
        {
            // The receipt is logged before sending, so it is recorded even when verification
            // fails.
            FileLogger.Instance.WriteToLogFile(JsonConvert.SerializeObject(verifyReceipt) ?? string.Empty, "Receipt", "Receipt");

            var client = GetHttpClient();
            var response = await client.PostAsync(verifyPurchase,
                new StringContent(JsonConvert.SerializeObject(verifyReceipt), Encoding.UTF8, "application/json"));
            // Unlike GetAsync, a failed status here is logged and reported as false instead of
            // thrown.
            if (!response.IsSuccessStatusCode)
            {
                (Application.Current as App)?.LogError(new PurchaseException("VerifyReceipt failed: " + response), string.Empty, true);
                return false;
            }

            var verifyReceiptResponseDto = JsonConvert.DeserializeObject<VerifyReceiptResponseDto>(await response.Content.ReadAsStringAsync());
            var purchaseResultGenerator  = new PurchaseResultGenerator(verifyReceipt.ProductKey, true);
            // Verification succeeds only when the server's ResultToken equals the token
            // PurchaseResultGenerator produces for the same product key.
            return verifyReceiptResponseDto?.ResultToken == purchaseResultGenerator.GetResultToken();
        }

        public async Task <StoreStatusDto> GetDordaliaStoreStatus()
        {
            var latestVersion =
                await GetAsync<StoreStatusDto>(dordaliaStoreVersionUri);
            // A 404 with an empty body makes GetAsync return null, which also reaches this check
            // and throws.
            if (string.IsNullOrEmpty(latestVersion?.DordaliaStoreVersion))
            {
                throw new PurchaseException("DordaliaStoreVersion is empty");
            }

            return latestVersion;
        }

        public async Task<StoreTokenAzureDto> GetAzureToken()
            => await GetAsync<StoreTokenAzureDto>(azureTokenUri);

        public async Task<bool> UpdateStoreToken(string token, StoreType storeType)
        {
            var request = new StoreTokenDto
            {
                Token = token,
                StoreType = storeType
            };

            var client = GetHttpClient();
            var response = await client.PostAsync(updateStoreTokenUri,
                new StringContent(JsonConvert.SerializeObject(request), Encoding.UTF8, "application/json"));
            // Only the HTTP status is reported; the response body is ignored.
            return response.IsSuccessStatusCode;
        }
        public async Task<StoreTokenStatusDto> GetTokenStatus(StoreType storeType)
            => await GetAsync<StoreTokenStatusDto>(string.Format(storeTokenStatusUri, storeType, DeviceParameters.DeviceId));

        HttpClient GetHttpClient()
        {
            var authToken = httpClient.DefaultRequestHeaders.GetValues("X-ZUMO-AUTH").First();
            // Re-reading DeviceParameters on each call lets a changed auth token replace the one
            // captured by the constructor.
            if (authToken != DeviceParameters.AuthToken)
            {
                httpClient.DefaultRequestHeaders.Remove("X-ZUMO-AUTH");
                httpClient.DefaultRequestHeaders.Add("X-ZUMO-AUTH", DeviceParameters.AuthToken);

                httpClient.DefaultRequestHeaders.Accept.Add(new System.Net.Http.Headers.MediaTypeWithQualityHeaderValue("application/json"));
            }

            return httpClient;
        }

        /// <summary>
        /// [CallerMemberName] fills caller with the calling method's name, for example
        /// GetAllUserPurchases, so the error names the public operation.
        /// </summary>
        async Task<T> GetAsync<T>(string ApiUri, [CallerMemberName] string caller = null)
        {
            var client = GetHttpClient();
            var response = await client.GetAsync(ApiUri);
            // A 404 is let through and handled by the length check below.
            if (!response.IsSuccessStatusCode && response.StatusCode != HttpStatusCode.NotFound)
            {
                throw new PurchaseException($"{caller} failed:  {response}");
            }
            var content = await response.Content.ReadAsStringAsync();
            AppData.RegisterSessionEvent($"Content Type: {typeof(T)?.Name}");
            // The Azure token response carries an access token, so its content is kept out of the
            // session log.
            AppData.RegisterSessionEvent(typeof(T) == typeof(StoreTokenAzureDto) ? "Content: <redacted>" : $"Content: {content}");

            // An empty 404 body has length 0 and returns default, which is null for these DTO
            // classes, while "{}" has length 2 and deserializes to an object with default
            // properties.
            return content.Length < 2 ? default : JsonConvert.DeserializeObject<T>(content);
        }
    }

    public class StoreTokenAzureDto
    {
        /// <summary>
        /// The server sends this field as access_token, while Resource relies on default name
        /// matching.
        /// </summary>
        [JsonProperty("access_token")]
        public string AccessToken { get; set; }
        public string Resource { get; set; }
    }

    public class StoreTokenDto
    {
        public string Token { get; set; }
        public StoreType StoreType { get; set; }
    }

    public class StoreTokenStatusDto
    {
        public bool IsStoreTokenRequired { get; set; }
    }

    /// <summary>
    /// Serialized as the verifypurchase request body; ProductKey also seeds the local result token
    /// check.
    /// </summary>
    public class VerifyReceipt
    {
        public DateTime TransactionDateUtc { get; set; }
        public string PurchaseToken { get; set; }
        public string ExternalState { get; set; }
        public string ProductKey { get; set; }
        public StoreType StoreType { get; set; }
        public DateTime? StartLifeTimeDateUtc { get; set; }
        public DateTime? EndLifeTimeDateUtc { get; set; }
        public bool IsTrialPeriod { get; set; }
        public string Region { get; set; }
        public string TransactionId { get; set; }
        public long? ProductId { get; set; }

    }

    public class VerifyReceiptResponseDto
    {
        public string ResultToken { get; set; }
    }
}

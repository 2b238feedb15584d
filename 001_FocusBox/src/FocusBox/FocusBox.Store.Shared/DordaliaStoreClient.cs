/*
 * Calls the store web service through one HttpClient, whose base address comes from the "StoreUrl"
 * configuration value and whose auth header comes from DeviceParameters.AuthToken. Every public
 * call gets the client through GetHttpClient, which refreshes that header if the token has changed
 * since the last request. Non-success responses come back as null or false rather than as
 * exceptions. VerifyReceipt accepts the server's reply only when its ResultToken equals the hash
 * that PurchaseResultGenerator computes locally.
 */
using FocusBox.Data;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;

namespace FocusBox.Store
{
    public class DordaliaStoreClient
    {
        private readonly HttpClient httpClient;

        public DordaliaStoreClient()
        {
            httpClient = new HttpClient(AuthHandler.Instance);
            // The configuration is resolved through Startup.ServiceProvider, so that provider must
            // be set up before this client is constructed.
            httpClient.BaseAddress = new System.Uri(Startup.ServiceProvider.GetService<Microsoft.Extensions.Configuration.IConfiguration>()["StoreUrl"]);
            httpClient.DefaultRequestHeaders.Add("X-ZUMO-AUTH", DeviceParameters.AuthToken);
        }

        public async Task<List<PurchaseDto>> GetAllUserPurchases()
        { 
            var res = await GetHttpClient().GetAsync("/api/store/restore");

            // Any non-success status yields null, so callers must check for null before using the
            // list.
            if (!res.IsSuccessStatusCode)
                return null;

            return JsonConvert.DeserializeObject<List<PurchaseDto>>(await res.Content.ReadAsStringAsync());
        }

        public async Task<PurchaseDto> CheckPurchase(string productKey)
        {
            var res = await GetHttpClient().GetAsync("/api/store/activepurchased?productKey=" + productKey);

            if (!res.IsSuccessStatusCode)
                return null;

            return JsonConvert.DeserializeObject<PurchaseDto>(await res.Content.ReadAsStringAsync());
        }

        public async Task<bool> VerifyReceipt(VerifyReceipt verifyReceipt)
        { 
            var res = await GetHttpClient().PostAsync("/api/store/verifypurchase", new StringContent(
                JsonConvert.SerializeObject(verifyReceipt),
                UTF8Encoding.UTF8, "application/json"));

            if (!res.IsSuccessStatusCode)
                return false;

            // The purchase counts as verified only when the returned ResultToken equals the local
            // hash of the product key with the "success" suffix; a missing or different token
            // gives false.
            var resultToken = JsonConvert.DeserializeObject<VerifyReceiptResponseDto>(await res.Content.ReadAsStringAsync());
            var resultTokenGenerator = new PurchaseResultGenerator(verifyReceipt.ProductKey, true);

            return resultToken.ResultToken == resultTokenGenerator.GetResultToken();
        }

        private HttpClient GetHttpClient()
        {
            // Compares the header's first value with the current token, so a token that changes
            // after construction is sent on the next request.
            if (httpClient.DefaultRequestHeaders.GetValues("X-ZUMO-AUTH").First() != DeviceParameters.AuthToken)
            {
                httpClient.DefaultRequestHeaders.Remove("X-ZUMO-AUTH");
                httpClient.DefaultRequestHeaders.Add("X-ZUMO-AUTH", DeviceParameters.AuthToken);
                httpClient.DefaultRequestHeaders.Accept.Add(
                        new MediaTypeWithQualityHeaderValue("application/json"));
            }

            return httpClient;
        }
    }
}

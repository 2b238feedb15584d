// Stand-in for the servers FocusBox calls: the Dordalia store API (signed-in users, X-ZUMO-AUTH of the mobile backend)
// and the device-activity service. The store keeps the purchases it verified for each user. It verifies a Google Play
// receipt as the real one asks Google Play: by the purchase token, which only the billing stand-in's records know, and
// those only hold what a test itself recorded (TestPurchases.Record, in the process that runs this backend); so
// everything else stays unpaid.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;
using Android.BillingClient.Api;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace Backend
{
    internal static class StoreApi
    {
        private static readonly string[] StoreTypes = { "MicrosoftStore", "GooglePlay", "AppleStore", "WebStore" };

        // What the store sells: product key, Google Play SKU, name, life time.
        private static readonly (string Key, string GoogleId, string Name, string LifeTime)[] Products =
        {
            ("ProFocusMonthly", "dordalia.focus.monthly", "Pro Focus (monthly)", "Month"),
            ("ProFocusYearly", "quavovik.focus.yearly", "Pro Focus (yearly)", "Year"),
            ("ProTasksMonthly", "dordalia.pro.monthly", "Pro Tasks (monthly)", "Month"),
            ("ProTasksYearly", "dordalia.pro.yearly", "Pro Tasks (yearly)", "Year"),
        };

        public static void Map(WebApplication app, State state)
        {
            app.MapGet("/api/store/dordaliaStoreVersion", () => MobileBackend.Json(new JsonObject { ["DordaliaStoreVersion"] = "store_v2.0" }));
            var store = app.MapGroup("/api/store").AddEndpointFilter(async (context, next) =>
                MobileBackend.WithUser(state, context.HttpContext, userId => null) ?? await next(context));
            foreach (var path in new[] { "/purchaseList", "/restore" })
            {
                store.MapGet(path, (HttpContext http) => MobileBackend.WithUser(state, http, userId =>
                    MobileBackend.Json(new JsonArray(PurchasesOf(state, userId).ToArray()))));
            }
            store.MapGet("/activePurchased", (HttpContext http, string productKey) => MobileBackend.WithUser(state, http, userId =>
            {
                var purchase = PurchasesOf(state, userId).LastOrDefault(p => (string)p["ProductKey"] == productKey && (string)p["State"] == "Purchased");
                return purchase == null ? Results.NotFound() : MobileBackend.Json(purchase);
            }));
            store.MapGet("/azureToken", () => MobileBackend.Json(new JsonObject
            {
                ["access_token"] = State.NewToken(),
                ["Resource"] = "https://onestore.microsoft.com",
            }));
            store.MapGet("/platformTokenStatus", (HttpContext http, string storeType) => MobileBackend.WithUser(state, http, userId =>
                MobileBackend.Json(new JsonObject { ["IsStoreTokenRequired"] = !state.StoreTokens.ContainsKey(userId + "|" + storeType) })));
            store.MapPost("/platformStoreToken", async (HttpContext http) =>
            {
                var body = await MobileBackend.ReadObject(http.Request);
                if (string.IsNullOrEmpty((string)body?["Token"]))
                {
                    return Results.BadRequest();
                }
                lock (state)
                {
                    state.StoreTokens[state.UserOf(http.Request) + "|" + StoreTypeOf(body)] = (string)body["Token"];
                    state.Save();
                }
                return Results.Ok();
            });
            store.MapPost("/verifypurchase", async (HttpContext http) =>
            {
                var receipt = await MobileBackend.ReadObject(http.Request) ?? new JsonObject();
                return MobileBackend.WithUser(state, http, userId =>
                {
                    var result = ((string)receipt["ProductKey"] ?? "").ToLowerInvariant() + (Verify(state, userId, receipt) ? "success" : "failed");
                    return MobileBackend.Json(new JsonObject { ["ResultToken"] = Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(result))).ToLowerInvariant() });
                });
            });

            app.MapPost("/api/deviceactivity", async (HttpContext http) =>
            {
                var activity = await MobileBackend.ReadObject(http.Request);
                if (string.IsNullOrEmpty((string)activity?["DeviceId"]))
                {
                    return Results.BadRequest();
                }
                lock (state)
                {
                    activity["ReceivedAt"] = state.Now();
                    state.DeviceActivities[(string)activity["DeviceId"]] = activity;
                    state.Save();
                }
                return Results.Ok();
            });
            app.MapGet("/api/pushhub/connection", (int levelOrder) => MobileBackend.Json(new JsonObject
            {
                ["NotificationHubName"] = "focusbox-level-" + levelOrder,
                ["ConnectionString"] = "Endpoint=sb://focusbox-hub.example/;SharedAccessKeyName=DefaultListenSharedAccessSignature;SharedAccessKey=stand-in",
            }));
        }

        private static string StoreTypeOf(JsonObject body)
        {
            var storeType = body["StoreType"]?.ToString() ?? "";
            return int.TryParse(storeType, out var number) && number >= 0 && number < StoreTypes.Length ? StoreTypes[number] : storeType;
        }

        /// <summary>Records the receipt's purchase for the user when Google Play knows its token as a purchase of the
        /// receipt's product that no other user claimed.</summary>
        private static bool Verify(State state, string userId, JsonObject receipt)
        {
            var token = (string)receipt["PurchaseToken"];
            var product = Products.FirstOrDefault(p => p.Key == (string)receipt["ProductKey"]);
            var paid = token != null && StoreTypeOf(receipt) == "GooglePlay" ? TestPurchases.ByToken(token) : null;
            if (paid == null || product.Key == null || !paid.Skus.Contains(product.GoogleId)
                || state.Purchases.Any(u => u.Key != userId && u.Value.Any(p => (string)p["PurchaseToken"] == token)))
            {
                return false;
            }
            if (!state.Purchases.TryGetValue(userId, out var purchases))
            {
                state.Purchases[userId] = purchases = new List<JsonObject>();
            }
            if (purchases.All(p => (string)p["PurchaseToken"] != token))
            {
                var start = DateTimeOffset.FromUnixTimeMilliseconds(paid.PurchaseTime).UtcDateTime;
                purchases.Add(new JsonObject
                {
                    ["Id"] = state.Purchases.Sum(u => u.Value.Count) + 1,
                    ["CreatedAtUtc"] = DateTime.UtcNow,
                    ["TransactionDateUtc"] = start,
                    ["ExternalState"] = paid.PurchaseState.ToString(),
                    ["ProductName"] = product.Name,
                    ["ProductType"] = "Subscription",
                    ["ProductKey"] = product.Key,
                    ["ProductId"] = Array.IndexOf(Products, product) + 1,
                    ["ProductLifeTime"] = product.LifeTime,
                    ["ProductLifeTimeValue"] = 1,
                    ["StartLifeTimeDateUtc"] = start,
                    ["TransactionId"] = paid.OrderId,
                    ["StoreType"] = "GooglePlay",
                    ["PurchaseToken"] = token,
                });
                state.Save();
            }
            return true;
        }

        /// <summary>The user's verified purchases, Purchased until their life time ends, then Expired.</summary>
        private static IEnumerable<JsonObject> PurchasesOf(State state, string userId)
        {
            return (state.Purchases.TryGetValue(userId, out var purchases) ? purchases : new List<JsonObject>()).Select(p =>
            {
                var purchase = (JsonObject)p.DeepClone();
                var start = (DateTime)p["StartLifeTimeDateUtc"];
                purchase["State"] = DateTime.UtcNow < ((string)p["ProductLifeTime"] == "Year" ? start.AddYears(1) : start.AddMonths(1)) ? "Purchased" : "Expired";
                return purchase;
            });
        }
    }
}

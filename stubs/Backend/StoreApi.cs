// Stand-in for the servers FocusBox calls: the Dordalia store API (signed-in users, X-ZUMO-AUTH of the mobile backend)
// and the device-activity service. Billing answers unpaid: the store knows no purchase and verifies no receipt.
using System;
using System.Linq;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace Backend
{
    internal static class StoreApi
    {
        private static readonly string[] StoreTypes = { "MicrosoftStore", "GooglePlay", "AppleStore", "WebStore" };

        public static void Map(WebApplication app, State state)
        {
            app.MapGet("/api/store/dordaliaStoreVersion", () => MobileBackend.Json(new JsonObject { ["DordaliaStoreVersion"] = "1.0" }));
            var store = app.MapGroup("/api/store").AddEndpointFilter(async (context, next) =>
                MobileBackend.WithUser(state, context.HttpContext, userId => null) ?? await next(context));
            store.MapGet("/purchaseList", () => MobileBackend.Json(new JsonArray()));
            store.MapGet("/restore", () => MobileBackend.Json(new JsonArray()));
            store.MapGet("/activePurchased", () => Results.NotFound());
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
                    var storeType = body["StoreType"]?.ToString() ?? "";
                    storeType = int.TryParse(storeType, out var number) && number >= 0 && number < StoreTypes.Length ? StoreTypes[number] : storeType;
                    state.StoreTokens[state.UserOf(http.Request) + "|" + storeType] = (string)body["Token"];
                    state.Save();
                }
                return Results.Ok();
            });
            store.MapPost("/verifypurchase", () => MobileBackend.Json(new JsonObject { ["ResultToken"] = null }));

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
    }
}

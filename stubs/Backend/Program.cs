// Stand-in for the servers FocusBox calls (the mobile backend with its sign-in, the Dordalia store, the device-activity
// service, the todo providers' APIs and their OAuth endpoints): one small ASP.NET Core app that binds where it is told.
//   dotnet run --project stubs/Backend -- --urls http://127.0.0.1:5080 [--data <folder>]
//   using (var server = Backend.Program.Start("http://127.0.0.1:0", dataFolder)) { ... server.Url ... }
using System;
using System.Linq;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace Backend
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            Build(args).Run();
        }

        /// <summary>Starts the backend in-process on <paramref name="url"/> (port 0 picks a free port); data persists in
        /// <paramref name="dataFolder"/> when given. Dispose the result to stop it.</summary>
        public static Server Start(string url, string dataFolder = null)
        {
            var args = dataFolder == null ? new[] { "--urls", url } : new[] { "--urls", url, "--data", dataFolder };
            var app = Build(args);
            app.StartAsync().GetAwaiter().GetResult();
            var address = app.Services.GetRequiredService<IServer>().Features.Get<IServerAddressesFeature>().Addresses.First();
            return new Server(app, address);
        }

        private static WebApplication Build(string[] args)
        {
            var builder = WebApplication.CreateBuilder(new WebApplicationOptions { Args = args, ContentRootPath = AppContext.BaseDirectory });
            builder.Logging.SetMinimumLevel(LogLevel.Warning);
            var app = builder.Build();
            var state = State.Load(builder.Configuration["data"]);
            MobileBackend.Map(app, state);
            StoreApi.Map(app, state);
            TodoApis.Map(app, state);
            return app;
        }
    }

    public sealed class Server : IDisposable
    {
        private readonly WebApplication app;

        internal Server(WebApplication app, string url)
        {
            this.app = app;
            Url = url;
        }

        /// <summary>The base URL the backend listens on, e.g. http://127.0.0.1:41234 (no trailing slash).</summary>
        public string Url { get; }

        public void Dispose()
        {
            app.StopAsync().GetAwaiter().GetResult();
            ((IDisposable)app).Dispose();
        }
    }
}

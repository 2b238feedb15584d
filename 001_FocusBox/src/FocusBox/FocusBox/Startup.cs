/*
 * Builds the app-wide service provider from a generic host, reading configuration from a content
 * root entry, the embedded appsettings.json and FOCUSBOX_-prefixed environment variables. It
 * registers two named HTTP clients with retries plus singleton store, storage and activity
 * services, and logs to an uncolored console. Init must run before ServiceProvider is read.
 */
using System;
using System.IO;
using System.Net.Http;
using System.Reflection;
using FocusBox.Dependencies;
using FocusBox.Store.DordaliaClient;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Polly;
using Polly.Extensions.Http;
using Xamarin.Essentials;
using FocusBox.Helpers;
using FocusBox.Services;
using FocusBox.Data;
using FocusBox.Data.PushNotifications;

namespace FocusBox
{
	public static class Startup
	{
		/// <summary>
		/// Null until Init has run.
		/// </summary>
		public static IServiceProvider ServiceProvider { get; private set; }

		public static void Init()
		{
			using Benchmark benchmark = new Benchmark();

			var assembly = Assembly.GetExecutingAssembly();

			using Stream stream = assembly.GetManifestResourceStream("FocusBox.appsettings.json");

			ServiceProvider = new HostBuilder()
			.ConfigureHostConfiguration(c =>
			{
				// Later sources win on duplicate keys, so environment variables (prefix stripped)
				// override appsettings.json, which overrides this entry.
				c.AddCommandLine(new string[] { $"ContentRoot={FileSystem.AppDataDirectory}" });
				c.AddJsonStream(stream);
				c.AddEnvironmentVariables("FOCUSBOX_");
			})
			.ConfigureServices((c, x) =>
			{
				ConfigureServices(c, x);
			})
			.ConfigureLogging(l => l.AddConsole(o =>
			{
				o.DisableColors = true;
			}))
			.Build().Services;
		}

		/// <summary>
		/// Configuration of ObjectBuilder injections.
		/// </summary>
		private static void ConfigureServices(HostBuilderContext ctx, IServiceCollection services)
		{
			using Benchmark benchmark = new Benchmark();

			// Transient failures are retried after 1, 5 and 10 seconds: up to four attempts and 16
			// seconds of waiting. All clients of this name share AuthHandler.Instance as their
			// primary handler.
			services.AddHttpClient("DordaliaUrl", client =>
			{
				client.BaseAddress = new Uri(ctx.Configuration["DordaliaUrl"]);
			}).AddTransientHttpErrorPolicy(builder =>
			   builder.WaitAndRetryAsync(new[]
			   {
						TimeSpan.FromSeconds(1),
						TimeSpan.FromSeconds(5),
						TimeSpan.FromSeconds(10)
			   }))
			   .ConfigurePrimaryHttpMessageHandler(() => AuthHandler.Instance);

			// Same retry schedule, with the default primary handler.
			services.AddHttpClient("ZbbServiceUrl", client =>
			{
				client.BaseAddress = new Uri(ctx.Configuration["ZbbServiceUrl"]);
			}).AddTransientHttpErrorPolicy(builder =>
				builder.WaitAndRetryAsync(new[]
				{
						TimeSpan.FromSeconds(1),
						TimeSpan.FromSeconds(5),
						TimeSpan.FromSeconds(10)
				}));

			services.AddSingleton<DordaliaStoreClient>();

			services.AddSingleton<DeviceActivitySender>();

			services.AddSingleton<IStoreService, StoreService>();
			services.AddSingleton<IStorage, BaseStorage>();
		}
	}
}

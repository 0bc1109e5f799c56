/*
 * Loads application configuration once and exposes it through static properties. SetupSettings
 * picks an appsettings.json from the application location first, then from the settings directory,
 * and otherwise falls back to JSON files embedded in the assembly. It then reads BaseUrl,
 * Environment and the AzureAd section. GetData fills a settings object by reflection from keys
 * named after its type, so SetupSettings must run before any of these properties are read.
 */
using System;
using System.IO;
using System.Reflection;
using Application.Helpers;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.FileProviders;
using NLog;

namespace Application
{
	public static class AppSettings
	{
		static IConfigurationRoot _configuration;

		private static readonly Logger Logger = LogManager.GetLogger(typeof(AppSettings).FullName);

		public static string BaseUrl { get; private set; }
		public static AppEnvironment Environment { get; private set; }
		public static AzureAd AzureAd { get; private set; }
		public static string MacOsVersion { get; set; }
		public static string MacConnectorVersion { get; set; }
		public static int MacCountOfMonitors { get; set; }

		public static void SetupSettings(string appSettingsDirectory, string appLocation)
		{
			var type = typeof(AppSettings);
			try
			{
				var appLocationAppSettingsFilePath = Path.Combine(appLocation, "appsettings.json");
				var appSettingsAppSettingsFilePath = Path.Combine(appSettingsDirectory, "appsettings.json");

				// If both directories contain the file, the one under appLocation wins; an empty
				// string means neither exists.
				var appSettingsFilePath = File.Exists(appLocationAppSettingsFilePath)
					? appLocationAppSettingsFilePath
					: File.Exists(appSettingsAppSettingsFilePath)
						? appSettingsAppSettingsFilePath
						: string.Empty;

				var builder = new ConfigurationBuilder();

				if (!string.IsNullOrEmpty(appSettingsFilePath))
				{
					builder.AddJsonFile(appSettingsFilePath);
				}
				else
				{
					// Every embedded file is optional and reloads on change; later sources
					// override earlier ones, so a key in TestQA beats Staging, which beats
					// Production.
					builder.SetFileProvider(new EmbeddedFileProvider(type.Assembly, type.Namespace))
						.AddJsonFile("appsettings.Production.json", true, true)
						.AddJsonFile("appsettings.Staging.json", true, true)
						.AddJsonFile("appsettings.TestQA.json", true, true);
				}

				_configuration = builder.Build();

				BaseUrl = _configuration["BaseUrl"];
				// A missing value is null, which fails TryParse, so an absent or unknown
				// environment falls back to Production.
				Environment = Enum.TryParse(_configuration["Environment"], out AppEnvironment environment)
					? environment
					: AppEnvironment.Production;

				// Obtaining configuration section:
				var azureAdData = GetData<AzureAd>();
				AzureAd = new AzureAd
				{
					ClientId = azureAdData.ClientId,
					RedirectUri = azureAdData.RedirectUri,
					Authority = azureAdData.Authority
				};
			}
			catch (Exception e)
			{
				LogHelper.LogError(Logger, "GetValuesFormConfig", e);
				// Logs, then rethrows, so a configuration failure still stops the caller.
				throw;
			}
		}

		private static T GetData<T>() where T : class, new()
		{
			var cfgData = new T();
			foreach (var prop in cfgData.GetType().GetProperties())
			{
				// Keys take the form TypeName:PropertyName, for example AzureAd:ClientId. Blank
				// values leave the property at its default, and SetValue assigns a string, so
				// every property of T must be string-typed.
				var propValue = _configuration[cfgData.GetType().Name + ":" + prop.Name];
				if (!string.IsNullOrWhiteSpace(propValue))
					prop.SetValue(cfgData, propValue);
			}

			return cfgData;
		}
	}
}

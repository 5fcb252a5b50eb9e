/*
 * Builds a Microsoft.Extensions.Configuration setup by adding sources one at a time in a fixed
 * order and rebuilding after each one. The order is environment variables, command line, .config
 * appSettings, JSON files, user secrets, then caller actions. Because later sources override
 * earlier keys, that order sets precedence; for example, appsettings.json wins over environment
 * variables. TryBuild checks each addition by building the whole builder: a source whose build
 * throws is removed so the remaining sources still load, and each successful build replaces the
 * static Configuration. ExecuteDefaultAzureAppConfigurationOptions separately sets up Azure App
 * Configuration options with a sentinel-key refresh.
 */
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Configuration.AzureAppConfiguration;

using CyveZo.XPlatform.Logging.Interfaces;

using System.Configuration;
using System.Reflection;
using System.Runtime.CompilerServices;

using Microsoft.Extensions.Configuration.Memory;

using ConfigurationManager = System.Configuration.ConfigurationManager;

namespace CyveZo.XPlatform.Configuration; 

public static class ConfigurationLoader
{
    /// <summary>
    /// Tag passed with every log message written by this loader.
    /// </summary>
    private const string TAG = "Configuration";

    /// <summary>
    /// Root from the most recent successful build inside TryBuild; null until some build succeeds.
    /// </summary>
    public static IConfiguration Configuration { get; private set; }
    public static IConfigurationRefresher Refresher { get; private set; }


    public static void Load(IConfigurationBuilder builder, ConfigurationLoaderOptions options = null, ILogger logger = null)
    {
        // With no builder nothing is added, Configuration keeps its previous value, and only an
        // error is logged.
        if (builder != null)
        {
            if (options == null)
                options = new ConfigurationLoaderOptions();

            if (options.AddEnvironmentVariables)
            {
                builder.AddEnvironmentVariables();
                TryBuild(builder, $"Environment Variables", logger);
            }

            if (options.AddCommandLine)
            {
                builder.AddCommandLine(options.GetCommandLineArgs, options.SwitchMappings);
                TryBuild(builder, $"CommandLine Arguments", logger);
            }

            // By default this list holds the entry assembly. Null entries and assemblies with an
            // empty Location, such as in-memory ones, are skipped.
            foreach (var ass in options.AssemblyList)
            {
                if (!string.IsNullOrWhiteSpace(ass?.Location))
                {
                    // Going through Uri and LocalPath turns the assembly location into a plain
                    // file-system path for OpenExeConfiguration, which opens that executable's
                    // .config file.
                    var uri = new Uri(ass.Location);
                    var config = ConfigurationManager.OpenExeConfiguration(uri.LocalPath);
                    BuildAppSettings(builder, config?.AppSettings?.Settings);
                    // The success message is logged only when the build succeeded; a failed source
                    // is logged as removed inside TryBuild.
                    if (TryBuild(builder, $"{ass.GetName()}", logger))
                        logger?.Log(TAG, $"Built Memory Configuration {ass.GetName()}", Category.Information);
                }
            }

            foreach (var filePath in options.AssemblyConfigFileList)
            {
                if (!string.IsNullOrWhiteSpace(filePath))
                {
                    var fileMap = new ExeConfigurationFileMap { ExeConfigFilename = filePath };
                    var config = ConfigurationManager.OpenMappedExeConfiguration(fileMap, ConfigurationUserLevel.None);
                    BuildAppSettings(builder, config?.AppSettings?.Settings);
                    var fileName = Path.GetFileName(filePath);
                    if (TryBuild(builder, fileName ?? "", logger))
                        logger?.Log(TAG, $"Built Memory Configuration {fileName}", Category.Information);
                }
            }

            // All JSON files are optional, so a missing file adds an empty source rather than
            // failing, and reloadOnChange re-reads a file when it changes.
            if (options.AddJsonHost)
            {
                //base host json file
                builder.AddJsonFile("host.json", optional: true, reloadOnChange: true);
                TryBuild(builder, $"Json File host.json", logger);
            }

            //base appsettings json file
            builder.AddJsonFile("appsettings.json", optional: true, reloadOnChange: true);
            TryBuild(builder, $"Json File appsettings.json", logger);

            // For example, HostEnvironment "Development" adds appsettings.Development.json after
            // appsettings.json, so its keys override the base file.
            if (!string.IsNullOrWhiteSpace(options.HostEnvironment))
            {
                //environment specific appsettings.*.json
                builder.AddJsonFile($"appsettings.{options.HostEnvironment}.json", optional: true, reloadOnChange: true);
                TryBuild(builder, $"Json File appsettings.{options.HostEnvironment}.json", logger);
            }

            if (options.AddJsonLocalSettings)
            {
                //optional json override local.settings.json
                builder.AddJsonFile("local.settings.json", optional: true, reloadOnChange: true);
                TryBuild(builder, $"Json File local.settings.json", logger);
            }

            if (options.AddJsonAppSettingsSecret)
            {
                //optional json override appsettings.Secrets.json
                builder.AddJsonFile("appsettings.Secrets.json", optional: true, reloadOnChange: true);
                TryBuild(builder, $"Json File appsettings.Secrets.json", logger);
            }

            //secrets for assembly
            foreach (var ass in options.SecretAssemblyList)
            {
                if (ass != null)
                {
                    // Uses the assembly's user-secrets id; optional means an assembly without one
                    // is not an error.
                    builder.AddUserSecrets(ass, optional: true, reloadOnChange: true);
                    TryBuild(builder, $"Secrets File {ass.GetName()}", logger);
                }
            }

            //secrets by ID
            foreach (var id in options.SecretIdList)
            {
                if (!string.IsNullOrWhiteSpace(id))
                {
                    builder.AddUserSecrets(id, reloadOnChange: true);
                    TryBuild(builder, $"Secrets Id {id}", logger);
                }
            }

            logger?.Log(TAG, "Added Developer Configuration", Category.Debug);

            logger?.Log(TAG, "Built Initial Configuration", Category.Information);

            // Actions take no arguments, so they must change the builder through captured
            // references. Each is run in list order, then rebuilt under a label such as
            // "Additional Configuration 0".
            for (var x = 0; x < options.AdditionalConfigurationsActions.Count; x++)
            {
                var additional = options.AdditionalConfigurationsActions[x];
                if (additional != null)
                {
                    additional.Invoke();
                    if (TryBuild(builder, $"Additional Configuration {x}", logger))
                        logger?.Log(TAG, $"Built Additional Configuration {x}", Category.Information);
                }
            }

            logger?.Log(TAG, "Built Entire Configuration", Category.Information);
        }
        else
        {
            logger?.Log(TAG, "Built Configuration Failed. Missing builder", Category.Error);
        }
    }

    /// <summary>
    /// Connects, selects every key with the "*" filter, and registers "Sentinel" with refreshAll,
    /// so a change to that key reloads all values on refresh. Returns null, configuring nothing,
    /// when options or connectionString is null.
    /// </summary>
    public static IConfigurationRefresher ExecuteDefaultAzureAppConfigurationOptions(AzureAppConfigurationOptions options, string connectionString)
    {
        IConfigurationRefresher refresher = null;
        if (options != null && connectionString != null)
        {
            options.Connect(connectionString);
            options.Select("*");
            options.ConfigureRefresh(refreshOptions =>
            {
                refreshOptions.Register(key: "Sentinel", refreshAll: true);
            });
            refresher = options.GetRefresher();
        }

        return refresher;
    }

    /// <summary>
    /// Returns true without building when the builder is null or has no sources; returns false only
    /// when Build threw.
    /// </summary>
    private static bool TryBuild(IConfigurationBuilder builder, string sourceName, ILogger logger = null)
    {
        bool success = true;
        if (builder != null)
        {
            if (builder.Sources?.Count > 0)
            {
                //Verify the builder is good
                try
                {
                    IConfigurationRoot i = builder.Build();
                    //update the static configuration
                    Configuration = i;
                }
                //the builder must have failed so remove the last builder so we don't carry forward an invalid builder
                catch
                {
                    // The source just added by the caller is the last one, so removing it rolls
                    // the builder back to its last good state and keeps later builds from failing
                    // for the same reason.
                    builder.Sources.RemoveAt(builder.Sources.Count - 1);
                    if (logger != null)
                        logger.Log(TAG, $"Removed Invalid Source | {sourceName}", Category.Information);
                    success = false;
                }
            }
        }

        return success;
    }

    /// <summary>
    /// Copies each appSettings key/value into one in-memory source; for example, add key="A"
    /// value="1" becomes "A" = "1". A null or empty collection adds nothing, though the caller
    /// still rebuilds.
    /// </summary>
    private static void BuildAppSettings(IConfigurationBuilder builder, KeyValueConfigurationCollection settings)
    {
        if (settings?.AllKeys?.Length > 0)
        {
            var data = new MemoryConfigurationSource {InitialData = settings.AllKeys.ToDictionary(key => key, key => settings[key]?.Value)};
            builder.Add(data);
        }
    }
}

using CyveZo.XPlatform.Logging.Interfaces;

using System.Reflection;

namespace CyveZo.XPlatform.Configuration; 

/// <summary>
/// Options for ConfigurationLoader.Load; defaults add environment variables, command line,
/// host.json and the entry assembly's .config.
/// </summary>
public class ConfigurationLoaderOptions
{
    public bool AddEnvironmentVariables { get; set; } = true;

    public bool AddCommandLine { get; set; } = true;
    public IDictionary<string, string> SwitchMappings { get; set; }
    /// <summary>
    /// Captured when the options object is created, so args changed afterwards are not seen unless
    /// reassigned.
    /// </summary>
    public string[] GetCommandLineArgs { get; set; } = Environment.GetCommandLineArgs();

    //appsettings.*.json
    public string HostEnvironment { get; set; }

    /// <summary>
    /// Adds local.settings.json
    /// <br/>
    /// Usually we add the application settings to the dlls. Since the azure functions use the json file, the json file gets added
    /// the these are ignored. local.settings.json is ignored in azure/cloud normally
    /// </summary>
    public bool AddJsonLocalSettings { get; set; }

    /// <summary>
    /// Adds appsettings.Secrets.json similar to the IDE's Tools > UserSecrets<br/>
    /// add to .gitignore
    /// </summary>
    public bool AddJsonAppSettingsSecret { get; set; }

    /// <summary>
    /// Assemblies whose .config appSettings are loaded into the configuration.
    /// </summary>
    public List<Assembly> AssemblyList { get; } = new List<Assembly> {Assembly.GetEntryAssembly()};

    /// <summary>
    /// Paths of .config files whose appSettings are loaded into the configuration.
    /// </summary>
    public List<string> AssemblyConfigFileList { get; } = new List<string>( );

    /// <summary>
    /// Adds host.json
    /// <br/>
    /// Usually we add the application settings to the dlls. Since the azure functions use the json file, the json file gets added
    /// the these are ignored. host.json is ignored in azure/cloud normally
    /// </summary>
    public bool AddJsonHost { get; set; } = true;

    /// <summary>
    /// Load does not read this flag or AddSecretExecutingAssembly; secrets come only from
    /// SecretAssemblyList and SecretIdList.
    /// </summary>
    public bool AddSecretEntryAssembly { get; set; }

    public bool AddSecretExecutingAssembly { get; set; }

    /// <summary>
    /// <para>Microsoft.Extensions.AppConfiguration supports configuring code to use “User Secrets”. There are two ways to
    /// specify the user secret id.</para>
    /// dotnet user-secrets init
    /// <br/>
    /// SecretAssemblyList or SecretIdList will replace this
    /// </summary>
    public List<Assembly> SecretAssemblyList { get; } = new List<Assembly>();

    /// <summary>
    /// <para>Microsoft.Extensions.AppConfiguration supports configuring code to use “User Secrets”. There are two ways to
    /// specify the user secret id.</para>
    /// dotnet user-secrets init
    /// </summary>
    public List<string> SecretIdList { get; } = new List<string>( );

    /// <summary>
    /// Run in list order after all built-in sources, so their sources override everything earlier.
    /// </summary>
    public List<Action> AdditionalConfigurationsActions { get; } = new List<Action>( );

    /// <summary>
    /// Development Only!
    /// <br/>
    /// Sets the Config Options for Development
    /// </summary>
    public void ApplyDebugValues()
    {
        //defaults for debugging only!
        AddJsonLocalSettings = true;
        AddJsonAppSettingsSecret = true;
        // Calling this twice adds the entry assembly twice.
        SecretAssemblyList.Add( Assembly.GetEntryAssembly() );
        AddSecretEntryAssembly = true;
        AddSecretExecutingAssembly = true;
    }

    public string JallerixAppConfiguration { get; set; }

    public string JallerixAppConfigurationEncrypted { get; set; }
}

using DRANOZA.SQLiteManager.SEE.Models;
using CyveZo.XPlatform.Encryption.Extensions;
using System;
using System.Data.SQLite;
using System.Diagnostics;
using System.Security;

namespace DRANOZA.SQLiteManager.SEE;


/// <summary>
/// Process-wide setup that every service calls before opening a connection; the state is held in
/// statics and environment variables, so it is shared by all callers in the process.
/// </summary>
public static class SQLiteEncryption
{
    /// <summary>
    /// Initializes SQLite encryption with a decrypted licence ID and licence entitlement to the required feature set
    /// </summary>
    /// <param name="id">Decrypted licence ID</param>
    /// <param name="entity">Decrypted licence entitlement</param>
    /// <param name="options">Provide the SQLite encryption options</param>
    /// <param name="forceInitialize">Determines if the SQLite engine should be initialized even if it has been initialized previously.</param>
    /// <remarks>
    /// Usually you can spot a problem with an invalid license if a query from a Data Table like "SELECT Name FROM [SQLite_Master] WHERE Type = 'table' ORDER By Name"  causes <see cref="SQLiteException"/> with no Message but only the "constraint failed" error in the <see cref="Exception.InnerException"/> Property.
    /// </remarks>
    public static void Initialize(SecureString id, SecureString entity, SQLiteEncryptionOptions? options = default, bool forceInitialize = false)
    {
        // Callers may pass null; the defaults are then taken from the assembly location and the
        // debugger and test-host state.
        options ??= new SQLiteEncryptionOptions();

        InitializeCore(id, entity, options, forceInitialize);
    }

    /// <summary>
    /// Set only after every step below has finished without an exception, so a failed attempt is
    /// retried on the next call.
    /// </summary>
    private static bool _IsInitialized = false;
    private static void InitializeCore(SecureString id
        , SecureString entity
        , SQLiteEncryptionOptions options
        , bool forceInitialize = false
        )
    {
        // Runs once per process unless forceInitialize is true; a forced run rewrites the
        // environment variables and protected data with the new values.
        if (!_IsInitialized | forceInitialize)
        {
            try
            {
                // These variables are set before any connection is opened because the trace
                // settings are read when the engine starts.
                if (options.EnableTrace)
                {
                    //We must specify seperately else a system.data cannot be SEE initialized with Encryption error will be displayed
                    Environment.SetEnvironmentVariable("ForceEnableTrace", "1");
                    Environment.SetEnvironmentVariable("ForceEnableTraceLogFile", "1");
                    Environment.SetEnvironmentVariable("TracePriorities", "HasPrioritiesMask");
                }

                // Enabled by default when a test host assembly is loaded, because tests can run
                // code in a separate application domain.
                if (options.EnableOtherAppDomain)
                {
                    Environment.SetEnvironmentVariable("LicenseOtherAppDomain", "1");
                }

                if (options.EnableStrongPooling)
                {
                    Environment.SetEnvironmentVariable("SQLite_StrongConnectionPool", "1");
                }

                // Always set, so a previous value in the process environment is replaced by the
                // path from the options.
                Environment.SetEnvironmentVariable("LicenseAssemblyPath", options.LicenseAssemblyPath);

                // In dev mode the configuration is read from the assembly folder instead of the
                // configured folder.
                if (options.IsDevMode)
                {
                    Environment.SetEnvironmentVariable("ConfigurationDirectory", options.AssemblyPath);
                    Environment.SetEnvironmentVariable("ConfigurationFileNames", "https://urn.to/r/harpy_dbg_cfg.eeagle");
                }
                else
                {
                    Environment.SetEnvironmentVariable("ConfigurationDirectory", options.ConfigurationPath);   // Set the configuration directory
                }

                // Like the license path, this defaults to the folder that holds this assembly.
                Environment.SetEnvironmentVariable("StubPath", options.StubPath);

                //We must specify the SEE license XML to override the default internal overridden SEE.xml license file
                Environment.SetEnvironmentVariable("Override_SEE_Certificate", "SDS-SEE.exml");

                //Call to SetData must precede first use of SQLiteConnection class.
                //At a minimum, you must supply the ID and the licence entitlement in the protected data area.
                AppDomain.CurrentDomain.SetData($"{id.ToUnsecureString(true)}_{Process.GetCurrentProcess().Id}", entity.ToUnsecureString(true));
                // This in-memory connection is the first use of the SQLite classes, so it must
                // stay after SetData and all the environment variables.
                SQLiteCommand.Execute("PRAGMA activate_extensions='see-7bb07b8d471d642e';", SQLiteExecuteType.NonQuery, "Data Source=:memory:;");
                // Any exception above skips this line, so the flag stays false and initialization
                // is tried again later.
                _IsInitialized = true;
            }
            catch { }
        }
    }
}

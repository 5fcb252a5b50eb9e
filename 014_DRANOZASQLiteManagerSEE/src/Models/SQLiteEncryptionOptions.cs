/*
 * Holds the settings that SQLiteEncryption.Initialize turns into process environment variables
 * before the first SQLite connection. The constructor takes every path default from the directory
 * of the assembly that contains SQLiteEncryption. It sets dev mode from an attached debugger and
 * the other-app-domain flag from loaded test assemblies.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Reflection;

namespace DRANOZA.SQLiteManager.SEE.Models;

public class SQLiteEncryptionOptions
{
    public string AssemblyPath { get; }

    public bool EnableTrace { get; set; }

    public bool EnableOtherAppDomain { get; set; }
    
    public bool EnableStrongPooling { get; set; }

    public string LicenseAssemblyPath { get; set; }

    public string ConfigurationPath { get; set; }

    public string StubPath { get; set; }

    public bool IsDevMode { get; set; }

    /// <summary>
    /// Example: if that assembly sits in C:\app, then AssemblyPath, LicenseAssemblyPath and
    /// StubPath are all C:\app, and ConfigurationPath is C:\app joined with lib, a versioned folder
    /// and Configurations. AssemblyPath has no setter, so it cannot be changed afterwards.
    /// </summary>
    public SQLiteEncryptionOptions()
    {
        //This must be done so we can read out the Harpy configuration files.
        AssemblyPath = System.IO.Path.GetDirectoryName(Assembly.GetAssembly(typeof(SQLiteEncryption)).Location);
        LicenseAssemblyPath = AssemblyPath;
        StubPath = AssemblyPath;
        //Set the configuration directory
        ConfigurationPath = System.IO.Path.Combine(AssemblyPath, "lib", "Harpy1.0", "Configurations");
        // With a debugger attached, Initialize points ConfigurationDirectory at AssemblyPath
        // instead of ConfigurationPath.
        IsDevMode = Debugger.IsAttached;
        EnableOtherAppDomain = IsRunningUnderTest();
    }

    /// <summary>
    /// Matches full names by prefix, ignoring case. It sees only the assemblies already loaded when
    /// the constructor runs.
    /// </summary>
    private bool IsRunningUnderTest()
    {
        return AppDomain.CurrentDomain.GetAssemblies().Any(a =>
            a.FullName.StartsWith("Microsoft.VisualStudio.TestPlatform", StringComparison.OrdinalIgnoreCase) ||
            a.FullName.StartsWith("xunit", StringComparison.OrdinalIgnoreCase));
    }
}

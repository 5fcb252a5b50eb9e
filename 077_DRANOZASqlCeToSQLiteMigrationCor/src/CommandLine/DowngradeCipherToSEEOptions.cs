/*
 * Defines the command-line verb that downgrades a database from cipher encryption to SEE. It holds
 * the paths to the two tool folders and to the target database. The default database path is
 * computed each time an instance is created. The code walks up from the application's base
 * directory to the first directory that holds the named config file. The StandaloneDatabasePath
 * app setting in that file, with environment variables expanded, gives the folder that holds
 * SaData.db. If no config file is found, or the setting is empty, the default falls back to
 * SADataDB.db in the base directory.
 */
using CommandLine;
using CyveZo.XPlatform.BleIdentifier;
using CyveZo.XPlatform.Common;
using Brand = CyveZo.XPlatform.BleIdentifier.Brand;
using System.Xml.Linq;

namespace DRANOZA.SqlCeToSQLiteMigration.Core.CommandLine;

[Verb("downgrade-cipher-to-see", HelpText = "Downgrade Cipher to SEE")]
public class DowngradeCipherToSEEOptions : BaseOptions
{
    private static string? TryGetSaDataDbPath(string? startingPath = null)
    {
        bool foundConfig = false;
        string? candidatePath = null;

        string initialPath = string.IsNullOrWhiteSpace(startingPath)
            ? AppContext.BaseDirectory
            : startingPath;

        // When the starting path is not an existing directory, it is treated as a file path and
        // its containing directory is used instead.
        DirectoryInfo? currentDirectory =
            Directory.Exists(initialPath)
                ? new DirectoryInfo(initialPath)
                : new DirectoryInfo(Path.GetDirectoryName(initialPath) ?? AppContext.BaseDirectory);

        // The root of the starting drive or volume marks where the upward search must stop.
        string rootPath = Path.GetPathRoot(currentDirectory.FullName) ?? string.Empty;

        while (currentDirectory is not null && !foundConfig)
        {
            string configPath = Path.Combine(
                currentDirectory.FullName,
                "CyveZo.Fuse2.Config.dll.config");

            if (File.Exists(configPath))
            {
                string? storagePath = TryReadAppSettingValue(
                    configPath,
                    "StandaloneDatabasePath");

                if (!string.IsNullOrWhiteSpace(storagePath))
                {
                    storagePath = Environment.ExpandEnvironmentVariables(storagePath.Trim());
                    candidatePath = Path.Combine(storagePath, "SaData.db");
                    foundConfig = true;
                }

                // The search stops at the first config file found, even when that file lacks the
                // setting; in that case it does not go on to look further up.
                currentDirectory = null;
            }
            else
            {
                // Trailing separators are trimmed on both sides so the root directory, whose full
                // name ends in a separator, matches rootPath. Once the root is reached, the loop
                // ends instead of moving to Parent.
                string currentFullPath = currentDirectory.FullName.TrimEnd(Path.DirectorySeparatorChar);
                string rootFullPath = rootPath.TrimEnd(Path.DirectorySeparatorChar);

                currentDirectory = string.Equals(
                    currentFullPath,
                    rootFullPath,
                    StringComparison.OrdinalIgnoreCase)
                        ? null
                        : currentDirectory.Parent;
            }
        }

        return candidatePath;
    }

    /// <summary>
    /// Returns the value attribute of the first add element, under any appSettings element, whose
    /// key matches case-insensitively. It returns null when the file can't be loaded or parsed,
    /// when no key matches, or when the matching element has no value attribute, because the empty
    /// catch swallows every exception.
    /// </summary>
    private static string? TryReadAppSettingValue(string configPath, string key)
    {
        string? value = null;

        try
        {
            XDocument document = XDocument.Load(configPath);
            XElement? config = document.Root;
            XElement? element = config?.Descendants("appSettings")
                .Elements("add")
                .FirstOrDefault(e => string.Equals((string?)e.Attribute("key"), key, StringComparison.OrdinalIgnoreCase));
            value = (string?)element?.Attribute("value");
        }
        catch
        {
        }

        return value;
    }

    [Option("brand", HelpText = "Brand to Downgrade")]
    public Brand? Brand { get; set; }

    [Option("see-tools-path", HelpText = "Path to DRANOZA.Tools.SQLiteManager.SEE.")]
    public string SEEToolsPath { get; set; } = Path.Combine(AppContext.BaseDirectory, "DRANOZA.Tools.SQLiteManager.SEE");

    [Option("opensqlcipher-tools-path", HelpText = "Path to DRANOZA.Tools.SQLiteManager.OpenSQLCipher.")]
    public string OpenSQLCipherToolsPath { get; set; } = Path.Combine(AppContext.BaseDirectory, "DRANOZA.Tools.SQLiteManager.OpenSQLCipher");

    /// <summary>
    /// This initializer runs on every construction, so the file-system search happens even when the
    /// option is also given on the command line.
    /// </summary>
    [Option("sqlite-database-path", HelpText = "Path to the new SQLite database.")]
    public string SQLiteDatabasePath { get; set; } = TryGetSaDataDbPath(null) ?? Path.Combine(AppContext.BaseDirectory, "SADataDB.db");
}

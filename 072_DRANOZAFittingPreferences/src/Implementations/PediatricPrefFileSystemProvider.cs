using System.IO.Abstractions;
using System.Runtime.Serialization;
using System.Xml;

namespace DRANOZA.Fitting.Preferences.Implementations;

/// <summary>
/// File system implementation of <see cref="IPediatricPreferenceProvider"/>
/// </summary>
public class PediatricPrefFileSystemProvider : IPediatricPreferenceProvider
{
    /// <summary>
    /// The file system
    /// </summary>
    private readonly IFileSystem _FileSystem;

    /// <summary>
    /// Privater settings for PediatricPreferences DataContract serializer.
    /// </summary>
    private readonly DataContractSerializerSettings _PediatricDataContractSerializerSettings;

    /// <summary>
    /// Privater settings for PediatricPreferences XmlWriter.
    /// </summary>
    private readonly XmlWriterSettings _PediatricXmlWriterSettings;

    /// <summary>
    /// Gets or sets the path1.
    /// </summary>
    /// <value>
    /// The path1.
    /// </value>
    public string Path1 { get; set; }

    /// <summary>
    /// Gets or sets the path2.
    /// </summary>
    /// <value>
    /// The path2.
    /// </value>
    public string Path2 { get; set; }

    /// <summary>
    /// Initializes a new instance of the <see cref="PediatricPrefFileSystemProvider"/> class.
    /// </summary>
    /// <param name="fileSystem">The file system.</param>
    public PediatricPrefFileSystemProvider(IFileSystem fileSystem)
    {
        _FileSystem = fileSystem;
        _PediatricDataContractSerializerSettings = CreatePediatricsDataContractSerializerSettings();
        _PediatricXmlWriterSettings = CreatePediatricsXmlWriterSettings();
    }

    /// <summary>
    /// Create a new instance of <see cref="PediatricPrefFileSystemProvider"/> with a given path.
    /// </summary>
    /// <param name="fileSystem">The file system.</param>
    /// <param name="path1">Path1 to the xml provider.</param>
    /// <param name="path2">Path2 to the xml provider.</param>
    /// <returns>
    /// Refreshed instance to PediatricPrefFileSystemProvider.
    /// </returns>
    public static PediatricPrefFileSystemProvider Create(IFileSystem fileSystem, string path1, string path2)
    {
        return new PediatricPrefFileSystemProvider(fileSystem) { Path1 = path1, Path2 = path2 };
    }

    /// <summary>
    /// Loads the pediatrics preferences.
    /// </summary>
    /// <returns>
    /// The pediatrics preferences.
    /// </returns>
    /// <exception cref="System.InvalidOperationException">Path could not be found</exception>
    public async Task<PediatricsPreferences> LoadPreferences()
    {
        PediatricsPreferences pediatricsPreferences = new PediatricsPreferences();

        string fileName = string.Empty;
        // Path1 is preferred for reading, and Path2 is the fallback. Saving always goes to Path1.
        if (!string.IsNullOrWhiteSpace(Path1) && _FileSystem.File.Exists(Path1))
        {
            fileName = Path1;
        }
        else if (!string.IsNullOrWhiteSpace(Path2) && _FileSystem.File.Exists(Path2))
        {
            fileName = Path2;
        }
        else
        {
            throw new InvalidOperationException("Path could not be found");
        }

        await Task.Run(() =>
        {
            DataContractSerializer ser = null;
            try
            {
                ser = new DataContractSerializer(typeof(PediatricsPreferences), _PediatricDataContractSerializerSettings);

                // Opened through the injected file system, like the existence checks above.
                using (Stream fs = _FileSystem.File.OpenRead(fileName))
                {
                    // The default reader quotas are applied.
                    using (XmlDictionaryReader reader = System.Xml.XmlDictionaryReader.CreateTextReader(fs, new System.Xml.XmlDictionaryReaderQuotas()))
                    {
                        pediatricsPreferences = (PediatricsPreferences)ser.ReadObject(reader, true);
                    }
                }
            }
            catch
            {
                throw;
            }
            finally
            {
                ser = null;
            }
            // A null result is replaced with an empty instance, so callers never receive null on
            // success. Serializer errors still propagate.
            if (pediatricsPreferences == null)
            {
                pediatricsPreferences = new PediatricsPreferences();
            }
        });

        return pediatricsPreferences;
    }

    /// <summary>
    /// Saves the preferences.
    /// </summary>
    /// <param name="pediatricsPreferences">The preferences.</param>
    public async Task SavePreferences(PediatricsPreferences pediatricsPreferences)
    {
        // A null argument is ignored, and no file is written.
        if (pediatricsPreferences != null)
        {
            string fileName = string.Empty;
            if (!string.IsNullOrWhiteSpace(Path1))
            {
                fileName = Path1;
            }
            else
            {
                throw new InvalidOperationException("Path could not be found");
            }

            await Task.Run(() =>
            {
                DataContractSerializer ser;
                try
                {
                    ser = new DataContractSerializer(typeof(PediatricsPreferences), _PediatricDataContractSerializerSettings);

                    // FileMode.Create truncates an existing Path1. A failure during WriteObject
                    // leaves a partial file.
                    using (Stream fs = _FileSystem.File.Open(fileName, FileMode.Create))
                    {
                        using (XmlDictionaryWriter writer = System.Xml.XmlDictionaryWriter.CreateDictionaryWriter(System.Xml.XmlWriter.Create(fs, _PediatricXmlWriterSettings)))
                        {
                            ser.WriteObject(writer, pediatricsPreferences);
                        }
                    }
                }
                catch
                {
                    throw;
                }
                finally
                {
                    ser = null;
                }
            });
        }
    }

    /// <summary>
    /// Settings for PediatricsPreferences DataContractSerializer.
    /// </summary>
    /// <returns></returns>
    private DataContractSerializerSettings CreatePediatricsDataContractSerializerSettings()
    {
        return new DataContractSerializerSettings
        {
            DataContractResolver = new PediatricsPreferencesDataContractResolver()
        };
    }

    /// <summary>
    /// Create Settings for PediatricsPreferences XmlWriter.
    /// </summary>
    /// <returns></returns>
    private XmlWriterSettings CreatePediatricsXmlWriterSettings()
    {
        // No XML declaration, indented output, and duplicate namespace declarations dropped when
        // writing.
        return new XmlWriterSettings()
        {
            OmitXmlDeclaration = true,
            NamespaceHandling = NamespaceHandling.OmitDuplicates,
            Indent = true
        };
    }
}

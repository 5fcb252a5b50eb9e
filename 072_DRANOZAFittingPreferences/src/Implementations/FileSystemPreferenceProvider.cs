using System.IO.Abstractions;
using System.Xml.Linq;
using System.Xml.Serialization;

namespace DRANOZA.Fitting.Preferences.Implementations;

/// <summary>
/// File system implementation of <see cref="IPreferenceProvider"/>
/// </summary>
public class FileSystemPreferenceProvider : IPreferenceProvider
{
    private readonly IFileSystem _FileSystem;
    /// <summary>
    /// Used during saving preference. When a value for this key has been changed
    /// and saved, the value is persisted to the source file.
    /// </summary>
    public List<string> PersistedPreferenceKeys { get; set; }

    /// <summary>
    /// Used during saving preference. When a value for this key has been changed
    /// and saved, the value is persisted to the source file.
    /// </summary>
    /// <remarks>
    /// These are used to persist the grouping preferences like Rules group, Manufacturing group...
    /// </remarks>
    public List<string> DerivedPreferences { get; set; }

    /// <summary>
    /// Determines if the xml element, Market should be treated as root
    /// </summary>
    public bool MarketAsRoot { get; private set; }

    /// <summary>
    /// Gets or sets the path.
    /// </summary>
    /// <value>
    /// The path.
    /// </value>
    public string Path { get; set; }

    /// <summary>
    /// Holds cached preferences from source.
    /// </summary>
    private PreferenceSource _PreferenceSource = new PreferenceSource();

    /// <summary>
    /// Initializes a new instance of the <see cref="FileSystemPreferenceProvider"/> class.
    /// </summary>
    /// <param name="fileSystem">The file system.</param>
    public FileSystemPreferenceProvider(IFileSystem fileSystem)
    {
        _FileSystem = fileSystem;
    }


    /// <summary>
    /// Create a new instance of <see cref="FileSystemPreferenceProvider"/> with a given path.
    /// </summary>
    /// <param name="fileSystem">The file system.</param>
    /// <param name="path">Path to the xml provider.</param>
    /// <param name="persistedPreferences">List of preference Ids that should be persisted when updated.</param>
    /// <param name="derivedPreferences">List of preference Id parts whose preferences should be persisted when updated.</param>
    /// <returns>Refreshed instance to FileSystemPreferenceProvider.</returns>
    public static FileSystemPreferenceProvider Create(IFileSystem fileSystem, string path, List<string> persistedPreferences = null, List<string> derivedPreferences = null)
    {
        return new FileSystemPreferenceProvider(fileSystem)
        {
            Path = path,
            PersistedPreferenceKeys = persistedPreferences,
            DerivedPreferences = derivedPreferences
        };
    }

    /// <summary>
    /// Loads preferences from the source file.
    /// </summary>
    /// <returns>An enumerable list of preferences.</returns>
    public async Task<List<Preference>> LoadPreferences()
    {
        if (string.IsNullOrEmpty(Path))
        {
            throw new InvalidOperationException("Path is not set");
        }

        // MarketAsRoot is set on a worker thread during this call, so it should only be read after
        // the returned task completes.
        await Task.Run(() =>
        {
            if (_FileSystem.File.Exists(Path ?? string.Empty))
            {
                //Read the text from the file to do some changes, this is a hack to be able to parse with different roots
                string prefString = _FileSystem.File.ReadAllText(Path);
                // A Market root is renamed to Root so the PreferenceSource serializer, which
                // expects Root, can read it. Any other "<Market" text in the file is renamed too.
                if (prefString.Contains("<Market"))
                {
                    prefString = prefString.Replace("<Market", "<Root").Replace("</Market>", "</Root>");
                    MarketAsRoot = true;
                }
                PreferenceSource prefSource = null;
                var serializer = new XmlSerializer(typeof(PreferenceSource));
                try
                {
                    prefSource = serializer.Deserialize(new StringReader(prefString)) as PreferenceSource;

                }
                catch (Exception)
                {
                    //It is fine if the deserialize throws an exception because we have the _PreferenceSource empty.
                }
                // Deserialization failures are swallowed, and the previously cached source is
                // kept. A missing or unreadable file therefore returns the earlier preferences,
                // which start empty.
                if (prefSource != null)
                {
                    _PreferenceSource = prefSource;
                    _PreferenceSource?.Preferences?.ForEach(pref => pref.Initialize());
                }
            }
        });

        // Can be null if the source has no Preferences element.
        return _PreferenceSource.Preferences;
    }

    /// <summary>
    /// Saves the preferences.
    /// </summary>
    /// <param name="preferences">The preferences.</param>
    /// <returns>Task.</returns>
    public Task SavePreferences(IEnumerable<Preference> preferences)
    {
        return Task.Run(() =>
        {
            //Filter preferences to save based on persisted preference keys
            var modifiedPreferences = preferences
            .Where(p => PersistedPreferenceKeys?.Contains(p.Id ?? string.Empty) == true ||
            DerivedPreferences?.Any(d => p.Id?.Contains(d) == true) == true);

            if (modifiedPreferences != null && modifiedPreferences.Any())
            {
                // Cache the default values in source file
                var cachedDefaultValues = new Dictionary<string, string>();
                // Order matters. Source values are swapped to LastSavedValue, new ones are added,
                // serialization runs, and then the original values are restored. This writes saved
                // values to disk while keeping in-memory defaults.
                CatchValuesBeforeSaving(cachedDefaultValues);
                _PreferenceSource.Preferences ??= new List<Preference>();
                ReconcilePreferences(_PreferenceSource.Preferences, modifiedPreferences, cachedDefaultValues);
                // The file is overwritten with Root as its root, even if it was loaded with a
                // Market root.
                using (var sw = _FileSystem.File.CreateText(Path ?? string.Empty))
                {
                    var serializer = new XmlSerializer(typeof(PreferenceSource));
                    serializer.Serialize(sw, _PreferenceSource);
                }
                RestoreValuesAfterSaving(cachedDefaultValues);
            }
        });
    }

    /// <summary>
    /// Appends the modified preferences to the preferences cached from the source file
    /// </summary>
    /// <param name="sourcePreferences">The preferences cached from the source file.</param>
    /// <param name="modifiedPreferences">The modified preferences.</param>
    /// <param name="cachedDefaultValues">The cached default values.</param>
    private void ReconcilePreferences(List<Preference> sourcePreferences, IEnumerable<Preference> modifiedPreferences, Dictionary<string, string> cachedDefaultValues)
    {
        foreach (var modifiedPreference in modifiedPreferences)
        {
            // A preference not already in the source is appended. Its current Value is cached so
            // it is restored after serializing. A duplicate Id among the modified set makes
            // Dictionary.Add throw.
            if (!sourcePreferences.Any(sourcePref => sourcePref.Id == modifiedPreference.Id))
            {
                cachedDefaultValues.Add(modifiedPreference.Id, modifiedPreference.Value);
                sourcePreferences.Add(modifiedPreference);
            }

            // This runs for every modified preference, including ones already in the source. Those
            // instances are the source objects only if the same references were passed.
            modifiedPreference.Value = modifiedPreference.EditValue;
            modifiedPreference.LastSavedValue = modifiedPreference.EditValue;
        }
    }

    /// <summary>
    /// Caches the values before serializing.
    /// </summary>
    private void CatchValuesBeforeSaving(Dictionary<string, string> cachedDefaultValues)
    {
        _PreferenceSource?.Preferences?.ForEach(sourcePreference =>
        {
            // Add throws if two source preferences share an Id, or if an Id is null.
            cachedDefaultValues.Add(sourcePreference.Id, sourcePreference.Value);

            sourcePreference.Value = sourcePreference.LastSavedValue;
        });
    }

    /// <summary>
    /// Restores values after serializing.
    /// </summary>
    private void RestoreValuesAfterSaving(Dictionary<string, string> cachedDefaultValues)
    {
        _PreferenceSource?.Preferences?.ForEach(preference =>
        {
            if (cachedDefaultValues.ContainsKey(preference.Id))
            {
                preference.Value = cachedDefaultValues[preference.Id];
            }
        });
    }


    /// <summary>
    /// Resets the edit value.
    /// </summary>
    /// <param name="modifiedPreferences">The modified preferences.</param>
    /// <returns></returns>
    public Task ResetEditValue(IEnumerable<Preference> modifiedPreferences)
    {
        return Task.Run(() =>
        {
            // Set edit value of the preferences to last saved value
            foreach (var preference in modifiedPreferences)
            {
                preference.EditValue = preference.LastSavedValue;
            }
        });
    }

    /// <summary>
    /// Used to delete given preferences from xml file
    /// </summary>
    /// <param name="preferencesToBeCleaned"></param>
    public void CleanPreferences(List<string> preferencesToBeCleaned)
    {
        // Uses the static System.IO File, not the injected file system, so mocked file systems do
        // not apply here.
        if (!File.Exists(Path))
            return;

        var lines = File.ReadLines(Path);
        // An empty file is skipped, because XDocument.Load would throw on it.
        if (lines == null || lines.Count() <= 0)
            return;

        // Load the existing XML file
        var xmlDocument = XDocument.Load(Path);

        // Get the Pref elements containing the specified ID
        var prefElements = (xmlDocument?.Element("Root") ?? xmlDocument?.Element("Market"))?.Element("Preferences")?.Elements("Pref");
        if (prefElements != null)
        {
            foreach (string prefId in preferencesToBeCleaned)
            {
                // Select the Pref elements with a matching ID attribute
                var elementsToRemove = prefElements.Where(pref => (string)pref.Attribute("ID") == prefId);

                // Remove the selected Pref elements
                elementsToRemove.Remove();
            }
        }

        // Save the updated XML file
        xmlDocument?.Save(Path);
    }
}

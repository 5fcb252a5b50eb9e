/*
 * Backs a settings dialog that edits a refresh interval in minutes and a default language, both
 * read from PrefSettings. Typing into TimerDelayText reparses the interval and re-evaluates the
 * save and close commands. Their shared predicate requires an existing machine pref file, a valid
 * interval and an actual change. Saving writes through PrefSettings.Save, then publishes
 * SettingsChangedEvent carrying only the parts that changed. Opening the dialog reloads the stored
 * values, a UI language change re-sorts the language list, and the IDataErrorInfo indexer supplies
 * inline validation text for the interval.
 */
using CyveZo.Fuse2.FSNotify.Events;
using CyveZo.Fuse2.FSNotify.Support;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse3.Logging.Interfaces;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.Logging.Interfaces;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Prism.Commands;
using Prism.Events;
using System.Text.RegularExpressions;

namespace CyveZo.Fuse2.FSNotify.ViewModels;

public class SettingsViewModel : BaseViewModel, IDataErrorInfo
{
    private static class RunTimeStringIDs
    {
        public const string DefaultLanguage = "820";
        public const string EnterValidInterval = "9835";
        public const string EnterValidIntervalMinimum = "9939";
        public const string EnterInterval = "9836";
        public const string SettingsSaved = "9837";
        public const string UpdateInMinutes = "9838";
        public const string Cancel = "2190";
        public const string Save = "2184";
        public const string NotificationsSettings = "9839";
        public const string CloseTooltip = "2874";
    }

    readonly ICyveZoLogger _Logger;
    readonly IEventAggregator _EventAggregator;
    /// <summary>
    /// Interval as last loaded or saved; compared with _TimerInterval to detect an edit.
    /// </summary>
    short _OriginalTimerInterval;
    PrefSettings _PrefSettings;
    string _TimerDelayText;
    ObjectName _WarningMessage;
    ObservableCollection<ObjectName> _Languages;
    long _DefaultLanguageStringID;

    public string TimerDelayText
    {
        get { return _TimerDelayText; }
        set
        {
            if (SetProperty(ref _TimerDelayText, value))
            {
                OnDelayTimerTextChanged();
            }
        }
    }

    public ObjectName WarningMessage
    {
        get { return _WarningMessage; }
        set { SetProperty(ref _WarningMessage, value); }
    }

    public Point Position { get; set; }

    public ObservableCollection<ObjectName> Languages
    {
        get { return _Languages; }
        set { SetProperty(ref _Languages, value); }
    }

    public long DefaultLanguageStringID
    {
        get { return _DefaultLanguageStringID; }
        set
        {
            if (SetProperty(ref _DefaultLanguageStringID, value))
            {
                UpdateCanSave();
            }
        }
    }
    /// <summary>
    /// Reverse lookup from the selected string ID to its locale key; yields null when no pref
    /// language has that ID.
    /// </summary>
    private string DefaultLocale => _PrefSettings.Languages.FirstOrDefault(p => p.Value == _DefaultLanguageStringID).Key;

    private ObjectName DefaultLanguage => Languages.FirstOrDefault(l => l.StringID == _DefaultLanguageStringID);

    private bool _IsOpen;
    public bool IsOpen
    {
        get { return _IsOpen; }
        set
        {
            // Opening reloads the stored values first, discarding unsaved edits; this also runs
            // when the dialog is already open.
            if (value)
            {
                InitializeSettings();
            }
            SetProperty(ref _IsOpen, value);
        }
    }

    public ICommand SaveSettingsCommand { get; private set; }

    public ICommand CloseCommand { get; set; }

    public ICommand ExitCommand { get; set; }

    /// <summary>
    /// Parameterless form passes nulls; InitializeContent skips reading prefSettings when it is
    /// null.
    /// </summary>
    public SettingsViewModel()
        : this(null, null, null, null)
    {
        Position = new Point(0, 0);
    }

    /// <summary>
    /// Parsed interval, where -1 means the text was empty, non-numeric or outside the short range.
    /// </summary>
    private short _TimerInterval = -1;

    public SettingsViewModel(IStringServiceManager stringService, IEventAggregator eventAggregator, PrefSettings prefSettings, ICyveZoLogger logger)
        : base(stringService)
    {
        _EventAggregator = eventAggregator;
        _PrefSettings = prefSettings;
        _Logger = logger;

        InitializeContent();
    }

    protected override void OnLanguageChanged()
    {
        base.OnLanguageChanged();
        // Display names change with the UI language, so the list is re-sorted, and TimerDelayText
        // is raised again so bound validation text is re-evaluated.
        SortLanguages();
        RaisePropertyChanged(nameof(TimerDelayText));
    }

    private bool CanSaveSettings()
    {
        // Without the machine pref file nothing can be saved; this predicate also gates
        // CloseCommand, so both stay disabled.
        if (!_PrefSettings.MachinePrefExists)
        {
            _Logger?.Log("Machine2.pref not found!", Category.Info);
            return false;
        }

        // Accepts 0 or at least 15: text "10" parses to 10 and fails, "0" and "15" pass, and "abc"
        // becomes -1 and fails.
        if (string.IsNullOrEmpty(TimerDelayText) || _TimerInterval < 0 || (_TimerInterval > 0 && _TimerInterval < 15))
        {
            return false;
        }

        // An interval change alone is enough; otherwise the selected language must differ from the
        // stored one.
        if (_TimerInterval != _OriginalTimerInterval)
        {
            return true;
        }

        if (DefaultLanguageStringID == _PrefSettings.DefaultLanguageStringID)
        {
            _Logger?.Log("Default language did not change.", Category.Debug);
        }

        return DefaultLanguageStringID != _PrefSettings.DefaultLanguageStringID;
    }

    private void SaveSettings()
    {
        _Logger?.Log("SaveSettings....", Category.Debug);

        if (CanSaveSettings())
        {
            // Captured before _PrefSettings.Save so the comparisons use the values from before
            // this save.
            var oldLanguageID = _PrefSettings.DefaultLanguageStringID;
            var isNewInterval = _TimerInterval != _OriginalTimerInterval;
            var defaultLocale = DefaultLocale;
            var isNewLocale = DefaultLanguageStringID != _PrefSettings.DefaultLanguageStringID;

            _PrefSettings.Save(_TimerInterval, defaultLocale);

            WarningMessage = GetString(RunTimeStringIDs.SettingsSaved);

            // The published tuple holds null for each part that did not change, e.g. interval 30
            // to 60 with the same language gives (60, null).
            short? tmpInterval = null;
            if (isNewInterval)
            {
                tmpInterval = _TimerInterval;
            }

            if (!isNewLocale)
            {
                defaultLocale = null;
            }

            // Resetting to 0 and then back to the stored ID makes the second assignment a change
            // even if the ID is equal, so bindings and UpdateCanSave run again.
            DefaultLanguageStringID = 0;
            _EventAggregator.GetEvent<SettingsChangedEvent>().Publish(new Tuple<short?, string>(tmpInterval, defaultLocale));
            _OriginalTimerInterval = _TimerInterval;

            DefaultLanguageStringID = _PrefSettings.DefaultLanguageStringID;
            UpdateCanSave();
        }
        else
        {
            _Logger?.Log("CanSaveSettings veto...", Category.Debug);
        }
    }

    private void OnDelayTimerTextChanged()
    {
        // Negative text such as "-5" parses and is refused later by CanSaveSettings; text beyond
        // the short range such as "40000" fails here and becomes -1.
        if (!short.TryParse(TimerDelayText, out _TimerInterval))
        {
            _TimerInterval = -1;
        }
        UpdateCanSave();
        // Any edit clears a previous saved message.
        WarningMessage = null;
    }

    /// <summary>
    /// Makes bound buttons re-query CanSaveSettings; the null-conditional covers the parameterless
    /// constructor, which never creates these commands.
    /// </summary>
    private void UpdateCanSave()
    {
        (SaveSettingsCommand as DelegateCommand)?.RaiseCanExecuteChanged();
        (CloseCommand as DelegateCommand)?.RaiseCanExecuteChanged();
    }

    private void SortLanguages()
    {
        var languages = new List<ObjectName>(Languages);
        languages.Sort((l1, l2) =>
        {
            // The US locale sorts first; every other language follows in String.Compare order of
            // its display name, which is culture-sensitive.
            if (l1.StringID == _PrefSettings.USLocaleStringID)
            {
                return -1;
            }
            if (l2.StringID == _PrefSettings.USLocaleStringID)
            {
                return 1;
            }
            return String.Compare(l1.StringValue, l2.StringValue);
        });

        // Clearing the selection before swapping the collection and restoring it afterwards lets
        // the selection rebind to an item in the new list.
        DefaultLanguageStringID = 0;
        Languages = new ObservableCollection<ObjectName>(languages);
        DefaultLanguageStringID = _PrefSettings.DefaultLanguageStringID;
    }

    private void InitializeContent()
    {
        AddStrings(typeof(RunTimeStringIDs));

        if (_PrefSettings == null)
        {
            return;
        }

        var langList = new List<ObjectName>();
        foreach (var lang in _PrefSettings.Languages)
        {
            // Each pref language value is a string ID, and its localized text becomes one list
            // entry.
            langList.Add(StringServiceManager.GetString(lang.Value.ToString()));
        }
        Languages = new ObservableCollection<ObjectName>(langList);

        // Commands are built before InitializeSettings so its property changes can refresh their
        // enabled state.
        SaveSettingsCommand = new DelegateCommand(SaveSettings, CanSaveSettings);
        CloseCommand = new DelegateCommand(CancelSettings, CanSaveSettings);
        ExitCommand = new DelegateCommand(CancelSettings);
        InitializeSettings();
    }

    private void CancelSettings()
    {
        IsOpen = false;
    }

    public void InitializeSettings()
    {
        DefaultLanguageStringID = _PrefSettings.DefaultLanguageStringID;

        SortLanguages();
        // Set directly because the TimerDelayText setter only reparses when the text changes, e.g.
        // when reopening with an unchanged "30".
        _TimerInterval = _PrefSettings.TimerInterval;
        _OriginalTimerInterval = _TimerInterval;
        TimerDelayText = _TimerInterval.ToString();
        WarningMessage = null;
    }

    #region IDataErrorInfo implementation
    public string Error { get; }

    public string this[string columnName]
    {
        get
        {
            string errorMessage = string.Empty;

            // Only TimerDelayText is validated; every other column returns an empty string,
            // meaning no error.
            if (columnName?.Equals(nameof(TimerDelayText), StringComparison.Ordinal) == true)
            {
                if (string.IsNullOrEmpty(TimerDelayText))
                {
                    errorMessage = GetString(RunTimeStringIDs.EnterInterval).StringValue;
                }
                else if (Regex.IsMatch(TimerDelayText, "[^0-9]"))
                {
                    // Any non-digit, including a minus sign, gets this generic message, so
                    // negative numbers never reach the minimum check.
                    errorMessage = GetString(RunTimeStringIDs.EnterValidInterval).StringValue;
                }
                else if (int.TryParse(TimerDelayText, out var timerInterval) && timerInterval > 0 && timerInterval < 15)
                {
                    errorMessage = GetString(RunTimeStringIDs.EnterValidIntervalMinimum).StringValue;
                }
            }
            // Digit-only text too large for short, e.g. "99999", ends here with no message, yet
            // CanSaveSettings still rejects it as -1.
            return errorMessage;
        }
    }
    #endregion
}

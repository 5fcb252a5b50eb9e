/*
 * Loads machine-wide preferences from an XML file under the common application data folder and
 * exposes them as validated properties: timer intervals, the time of the last web update poll, and
 * the supported languages with their string IDs and default locale. The constructor runs
 * Initialize once, which fills Languages before choosing DefaultLocale, because the DefaultLocale
 * setter only accepts keys already in that dictionary. When the file is missing, fixed fallbacks
 * are used and the language list stays empty. Save and SaveWebUpdatePollTime each reload the file,
 * change the matching Pref elements in place and write it back. SetCultureInfo applies a locale to
 * the calling thread's culture settings.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Microsoft.Win32;
using CyveZo.XPlatform.Logging.Interfaces;

namespace CyveZo.Fuse2.FSNotify.Support
{
    public class PrefSettings
    {
        private const string DEFAULT_LOCALE = "en-US";
        /// <summary>
        /// DoNotVerify returns the folder path even if the folder does not exist, so
        /// MachinePrefExists, rather than this lookup, decides whether a file is present.
        /// </summary>
        private static readonly string _MachinePrefFile = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData, Environment.SpecialFolderOption.DoNotVerify), @"Northwind\FSNotify", "Machine2.pref");
        private readonly CyveZo.Fuse3.Logging.Interfaces.ICyveZoLogger _Logger;
        /// <summary>
        /// Set through the DefaultLocale property everywhere except the missing-file branch of
        /// Initialize, which writes it directly because Languages is empty there.
        /// </summary>
        private string _DefaultLocale;
        private const string DEFAULT_LANGUAGE = "DefaultLanguage";
        internal const short MIN_DELAY = 15; //day(s)
        internal const short MIN_WEB_DELAY = 1; // day(s)
        private const string FALLBACK_LANGUAGE = "en-US";
        private const short FALLBACK_INTERVAL = 60;
        private const short FALLBACK_WEBUPDATE_INTERVAL = 1;
        private short _TimerInterval;
        private short _TimerWebInterval;
        private long _LastTimeWebUpdatePolled;

        /// <summary>
        /// The private setter ignores any value that is not a key in Languages, so assigning an
        /// unknown locale keeps the previous one and leaves it null if none was set yet.
        /// </summary>
        public string DefaultLocale
        {
            get { return _DefaultLocale; }
            private set
            {
                if (Languages.ContainsKey(value))
                {
                    _DefaultLocale = value;
                }
            }
        }

        /// <summary>
        /// Looks up the string ID of the current default locale and returns 0 when that locale is
        /// not in Languages.
        /// </summary>
        public long DefaultLanguageStringID
        {
            get
            {
                if (!Languages.TryGetValue(DefaultLocale, out var res))
                {
                    res = 0;
                }
                return res;
            }

        }

        /// <summary>
        /// Maps a locale name from the file's Value ID attribute to the long ID of its Name
        /// element; filled only by Initialize.
        /// </summary>
        public Dictionary<string, long> Languages { get; private set; }

        /// <summary>
        /// The setter clamps its input: negatives become 0 and values from 0 up to MIN_DELAY - 1
        /// become MIN_DELAY, so 7 is stored as 15 and 60 stays 60.
        /// </summary>
        public short TimerInterval
        {
            get { return _TimerInterval; }
            private set
            {
                if (value < 0)
                {
                    _TimerInterval = 0;
                }
                else if (value < MIN_DELAY)
                {
                    _TimerInterval = MIN_DELAY;
                }
                else
                {
                    _TimerInterval = value;
                }
            }
        }

        /// <summary>
        /// Clamped like TimerInterval but against MIN_WEB_DELAY, so negatives become 0 and 0
        /// becomes 1.
        /// </summary>
        public short TimerWebInterval
        {
            get { return _TimerWebInterval; }
            private set
            {
                if (value < 0)
                {
                    _TimerWebInterval = 0;
                }
                else if (value < MIN_WEB_DELAY)
                {
                    _TimerWebInterval = MIN_WEB_DELAY;
                }
                else
                {
                    _TimerWebInterval = value;
                }
            }
        }

        public long LastTimeWebUpdatePolled
        {
            get { return _LastTimeWebUpdatePolled; }
            set { _LastTimeWebUpdatePolled = value; }
        }

        /// <summary>
        /// Holds the string ID of the en-US entry; it stays 0 unless Initialize finds that locale
        /// in Languages.
        /// </summary>
        public long USLocaleStringID { get; private set; }

        public bool MachinePrefExists => File.Exists(_MachinePrefFile);

        public PrefSettings(CyveZo.Fuse3.Logging.Interfaces.ICyveZoLogger logger)
        {
            _Logger = logger;
            Languages = new Dictionary<string, long>();
            Initialize();
        }

        /// <summary>
        /// Fills every setting from the preference file, falling back pref by pref when a value is
        /// absent or out of range, and rethrows any exception after logging it, so a file that
        /// cannot be loaded makes the constructor throw.
        /// </summary>
        private void Initialize()
        {
            long idValue;
            if (!MachinePrefExists)
            {
                _Logger?.Log($"{_MachinePrefFile} Not found! Using defaults.", Category.Warn);
                TimerInterval = FALLBACK_INTERVAL;
                _DefaultLocale = DEFAULT_LOCALE;
                TimerWebInterval = FALLBACK_WEBUPDATE_INTERVAL;
                // Puts the last poll 1.1 days back, more than the one-day fallback interval, so
                // the next check finds that interval already elapsed.
                DateTime definedTime = DateTime.UtcNow.Subtract(TimeSpan.FromDays(FALLBACK_WEBUPDATE_INTERVAL + 0.1));
                LastTimeWebUpdatePolled = definedTime.Ticks;
                return;
            }

            try
            {

                var root = XDocument.Load(_MachinePrefFile);

                // Each setting is a Pref element found by its ID attribute anywhere in the
                // document; the first match wins.
                var webtimerIntervalDefenation = root.Descendants("Pref")?.FirstOrDefault(p => p.Attribute("ID")?.Value == "WebUpdateTimerIntervalDays");

                // A missing element turns into an empty string, so TryParse fails and the fallback
                // applies; a negative value also falls back, and 0 is raised to MIN_WEB_DELAY.
                if (!Int16.TryParse(webtimerIntervalDefenation?.Attribute("DefaultValue").Value ?? string.Empty, out short timerWebDefaultValue) || timerWebDefaultValue < 0)
                {
                    timerWebDefaultValue = FALLBACK_WEBUPDATE_INTERVAL;
                }
                else
                {
                    if (timerWebDefaultValue < MIN_WEB_DELAY)
                    {
                        timerWebDefaultValue = MIN_WEB_DELAY;
                    }
                }

                TimerWebInterval = timerWebDefaultValue;

                var lastTimeWebUpdatePolled = root.Descendants("Pref")?.FirstOrDefault(p => p.Attribute("ID")?.Value == "LastTimeWebUpdatePolled");
                // The stored value is DateTime ticks; a missing, unparsable, zero or negative
                // value is replaced by the same 1.1-days-ago time used when the file is missing.
                if (!long.TryParse(lastTimeWebUpdatePolled?.Attribute("Value").Value ?? string.Empty, out long lastTimeWebUpdatePolledValue) || lastTimeWebUpdatePolledValue <= 0)
                {
                    _Logger?.Log($"Invalid or value not set in machine pref for {nameof(LastTimeWebUpdatePolled)}", Category.Info);
                    DateTime definedTime = DateTime.UtcNow.Subtract(TimeSpan.FromDays(FALLBACK_WEBUPDATE_INTERVAL + 0.1));
                    lastTimeWebUpdatePolledValue = definedTime.Ticks;
                }

                LastTimeWebUpdatePolled = lastTimeWebUpdatePolledValue;

                var timerIntervalDefenation = root.Descendants("Pref")?.FirstOrDefault(p => p.Attribute("ID")?.Value == "TimerIntervalMinutes");

                // Unlike the web interval, a missing or negative value becomes 0 here, and the
                // TimerInterval setter then raises that 0 to MIN_DELAY, so the stored result is 15
                // either way.
                if (!Int16.TryParse(timerIntervalDefenation?.Attribute("DefaultValue").Value ?? string.Empty, out short timerDefaultValue) || timerDefaultValue < 0)
                {
                    timerDefaultValue = 0;
                }
                else
                {
                    if (timerDefaultValue < MIN_DELAY)
                    {
                        timerDefaultValue = MIN_DELAY;
                    }
                }
                TimerInterval = timerDefaultValue;

                var languageDefenation = root.Descendants("Pref")?.FirstOrDefault(p => p.Attribute("ID")?.Value == "Language");
                if (languageDefenation != null)
                {
                    // Only the first Values element under the Language pref is read; each Value
                    // inside it supplies one language.
                    var langDefValList = languageDefenation.Descendants("Values")?.FirstOrDefault()?.Descendants("Value").ToList();
                    langDefValList?.ForEach(v =>
                    {
                        var langId = v.Attribute("ID").Value;
                        // When two Value elements share an ID, the first one read stays and later
                        // ones are skipped.
                        if (!Languages.ContainsKey(langId))
                        {
                            var name = v.Descendants("Name")?.FirstOrDefault();
                            if (name != null)
                            {
                                var id = name.Attribute("ID").Value;
                                // An entry is added only if its Name element has an ID that parses
                                // as a long; otherwise that language is left out.
                                if (!string.IsNullOrEmpty(id) && Int64.TryParse(id, out idValue))
                                {
                                    Languages.Add(langId, idValue);
                                }
                            }
                        }
                    });
                    // The default is read only when a Language pref exists, and it passes through
                    // the setter, so a name not found in Languages leaves DefaultLocale empty and
                    // sends control into the fallback chain below.
                    var language = root.Descendants("Pref")?.FirstOrDefault(p => p.Attribute("ID")?.Value == DEFAULT_LANGUAGE);
                    if (language == null)
                    {
                        _Logger?.Log($"{DEFAULT_LANGUAGE} Pref does not exist", Category.Exception);
                    }
                    else
                    {
                        DefaultLocale = language.Attribute("DefaultValue").Value;
                    }
                }
                // Fallback order for the default locale: the registry DefaultLanguage value, then
                // the current culture's name, then en-US, then the first entry the dictionary
                // enumerates; each candidate must already be a key in Languages.
                if (string.IsNullOrEmpty(DefaultLocale))
                {
                    _Logger?.Log($"Default language is not set in preference file '{_MachinePrefFile}'", Category.Exception);
                    var localeFromRegistry = false;
                    // OpenSubKey returns null when the key is absent, which is checked before
                    // reading the value.
                    using (var regSub = Registry.LocalMachine.OpenSubKey(@"Software\Northwind\FSNotify"))
                    {
                        if (regSub == null)
                        {
                            _Logger?.Log("PrefSettings.Initialize: FSNotify Registry data is missing or corrupted", Category.Warn);
                        }
                        else
                        {
                            var regLoc = Convert.ToString(regSub.GetValue(DEFAULT_LANGUAGE));
                            if (!string.IsNullOrEmpty(regLoc) && Languages.ContainsKey(regLoc))
                            {
                                DefaultLocale = regLoc;
                                localeFromRegistry = true;
                            }
                        }
                    }

                    if (!localeFromRegistry)
                    {
                        _Logger?.Log($"Could not set default language from registry, try from current culture", Category.Warn);
                        var cInfo = CultureInfo.CurrentCulture;

                        if (Languages.ContainsKey(cInfo.Name))
                        {
                            DefaultLocale = cInfo.Name;
                        }
                        else
                        {
                            _Logger?.Log($"Current culture is not supported by Northwind translation services", Category.Warn);
                            if (Languages.ContainsKey(DEFAULT_LOCALE))
                            {
                                DefaultLocale = DEFAULT_LOCALE;
                            }
                            else
                            {
                                _Logger?.Log($"Default '{DEFAULT_LOCALE}' culture is not defined in preferences", Category.Exception);
                                if (Languages.Any())
                                {
                                    DefaultLocale = Languages.ElementAt(0).Key;
                                }
                                else
                                {
                                    // With no languages at all, DefaultLocale stays null and
                                    // DefaultLanguageStringID has no entry to look up.
                                    _Logger?.Log($"Languages are not defined in preferences", Category.Exception);
                                }
                            }
                        }
                    }

                }

                if (Languages.TryGetValue(DEFAULT_LOCALE, out idValue))
                {
                    USLocaleStringID = idValue;
                }

            }
            catch (Exception ex)
            {
                _Logger?.Log($"Error reading settings from file '{_MachinePrefFile}'. Exception: {ex.Message}", Category.Exception);
                throw;
            }
        }

        /// <summary>
        /// Reverse lookup from a string ID to its locale; when nothing matches, FirstOrDefault
        /// yields a default pair whose key is null, so null is returned.
        /// </summary>
        public string GetLocale(long stringId)
        {
            return Languages?.FirstOrDefault(l => l.Value == stringId).Key ?? null;
        }

        /// <summary>
        /// Writes the current UTC time in ticks to the LastTimeWebUpdatePolled pref and mirrors it
        /// in the property; unlike Save, failures are only logged and never rethrown.
        /// </summary>
        public void SaveWebUpdatePollTime()
        {
            try
            {
                if (!MachinePrefExists)
                {
                    _Logger?.Log($"Preference file '{_MachinePrefFile}' doesn't exist.", Category.Exception);
                    return;
                }

                var doc = XDocument.Load(_MachinePrefFile);

                var lastWebUpdatePollValue = DateTime.UtcNow.Ticks;

                var lastTimeWebUpdatePolled = doc.Descendants("Pref")?.FirstOrDefault(p => p.Attribute("ID")?.Value == "LastTimeWebUpdatePolled");

                if (lastTimeWebUpdatePolled == null)
                {
                    _Logger?.Log("LastTimeWebUpdatePolled not there. Creating....", Category.Debug);
                    // A missing pref is added as a child of the first Preferences element; if that
                    // element is also missing, nothing is added but the document is still saved
                    // and the in-memory time still updated.
                    var preferenceNode = doc.Descendants("Preferences")?.FirstOrDefault();
                    if (preferenceNode == null)
                    {
                        _Logger?.Log($"No Preferences tag found. Preference file '{_MachinePrefFile}' is corrupt.", Category.Exception);
                    }
                    else
                    {
                        lastTimeWebUpdatePolled = new XElement("Pref",new XAttribute("ID", "LastTimeWebUpdatePolled"), new XAttribute("Value", lastWebUpdatePollValue));
                        preferenceNode.Add(lastTimeWebUpdatePolled);
                        _Logger?.Log("LastTimeWebUpdatePolled pref added....", Category.Debug);
                    }
                }
                else
                {
                    _Logger?.Log("LastTimeWebUpdatePolled Updating value....", Category.Debug);
                    lastTimeWebUpdatePolled.SetAttributeValue("Value", lastWebUpdatePollValue);
                }

                LastTimeWebUpdatePolled = lastWebUpdatePollValue;

                _Logger?.Log($"Saving Preference file '{_MachinePrefFile}'", Category.Info);
                doc.Save(_MachinePrefFile);
            }
            catch (Exception ex)
            {
                _Logger?.Log($"Error in saving web update time setting to file '{_MachinePrefFile}'. Exception: {ex.Message}", Category.Exception);
            }
        }

        /// <summary>
        /// Only timerInterval and language are applied: both pass through their property setters
        /// first, so the values written to the file are the clamped interval and the locale that
        /// DefaultLocale actually holds, not necessarily the arguments.
        /// </summary>
        public void Save(short timerInterval, string language, short webTimerInterval = FALLBACK_WEBUPDATE_INTERVAL, long lastTimeWebUpdatePolled = 0)
        {
            if (!MachinePrefExists)
            {
                _Logger?.Log($"Preferences file '{_MachinePrefFile}' doesn't exist.", Category.Exception);
                return;
            }
            try
            {
                _Logger?.Log($"Saving - TimerInterval: '{timerInterval}' DefaultLocale: '{language}'", Category.Debug);
                // The properties change before the file is loaded, so they keep the new values
                // even if loading or saving then throws.
                TimerInterval = timerInterval;
                DefaultLocale = language;
                var doc = XDocument.Load(_MachinePrefFile);

                var timerIntervalDefenation = doc.Descendants("Pref")?.FirstOrDefault(p => p.Attribute("ID")?.Value == "TimerIntervalMinutes");
                if (timerIntervalDefenation == null)
                {
                    var preferenceNode = doc.Descendants("Preferences")?.FirstOrDefault();
                    if (preferenceNode != null)
                    {
                        // A missing TimerIntervalMinutes pref is created under the first
                        // Preferences element; without that element nothing is written for it.
                        timerIntervalDefenation = new XElement("Pref", new XAttribute("ID", "TimerIntervalMinutes"), new XAttribute("DefaultValue", TimerInterval));
                        preferenceNode.Add(timerIntervalDefenation);
                    }
                }
                else
                {
                    timerIntervalDefenation.SetAttributeValue("DefaultValue", TimerInterval);
                }

                var language_pref = doc.Descendants("Pref")?.FirstOrDefault(p => p.Attribute("ID")?.Value == "Language");
                if (language_pref != null)
                {
                    // The default locale is written both to the Language pref's DefaultValue and
                    // to the separate DefaultLanguage pref, which is created when absent.
                    language_pref.SetAttributeValue("DefaultValue", DefaultLocale);
                }
                else
                {
                    _Logger?.Log($"Preferences file '{_MachinePrefFile}' doesn't have any languages.", Category.Exception);
                }

                var defaultLang = doc.Descendants("Pref")?.FirstOrDefault(p => p.Attribute("ID")?.Value == DEFAULT_LANGUAGE);
                if (defaultLang == null)
                {
                    _Logger?.Log($"Preferences file '{_MachinePrefFile}' doesn't have new default language pref.", Category.Warn);
                    var preferenceNode = doc.Descendants("Preferences")?.FirstOrDefault();
                    if (preferenceNode != null)
                    {
                        defaultLang = new XElement("Pref", new XAttribute("ID", DEFAULT_LANGUAGE), new XAttribute("DefaultValue", DefaultLocale));
                        preferenceNode.Add(defaultLang);
                    }
                }
                else
                {
                    defaultLang.SetAttributeValue("DefaultValue", DefaultLocale);
                }

                doc.Save(_MachinePrefFile);
            }
            catch (Exception ex)
            {
                _Logger?.Log($"Error saving settings to file '{_MachinePrefFile}'. Exception: {ex.Message}", Category.Exception);
                throw;
            }
        }

        /// <summary>
        /// Returns null instead of throwing for the exceptions caught below, which lets
        /// SetCultureInfo test the result and retry with the default locale.
        /// </summary>
        private CultureInfo CreateSpecificCulture(string locale)
        {
            CultureInfo cInfo = null;
            try
            {
                cInfo = CultureInfo.CreateSpecificCulture(locale);
            }
            catch (CultureNotFoundException)
            {
                cInfo = null;
            }
            catch (NullReferenceException)
            {
                cInfo = null;
            }
            return cInfo;
        }

        /// <summary>
        /// Method sets locales CurrentCulture and CurrentUICulture
        /// <Note>it is an outsourcing of static setter of a Culture object</Note>
        /// </summary>
        /// <param name="locale"></param>
        public void SetCultureInfo(string locale)
        {
            // An empty or null locale is replaced by en-US before the culture is built.
            if (string.IsNullOrEmpty(locale))
            {
                _Logger?.Log($"{nameof(SetCultureInfo)}: LanguageID is not specified. Defaulting to {DEFAULT_LOCALE}", Category.Warn);
                locale = DEFAULT_LOCALE;
            }
            var cInfo = CreateSpecificCulture(locale);
            if (cInfo == null)
            {
                _Logger?.Log($"{nameof(SetCultureInfo)}: LanguageID was not set! Culture {locale} is not valid. Defaulting to {DEFAULT_LOCALE}", Category.Warn);
                locale = DEFAULT_LOCALE;
                // One retry with en-US; if that also fails, the thread's cultures are left as they
                // were.
                cInfo = CreateSpecificCulture(locale);
                if (cInfo == null)
                {
                    _Logger?.Log($"{nameof(SetCultureInfo)}: default '{DEFAULT_LOCALE}' was not set! Skip changing culture", Category.Warn);
                    return; //skip changing culture
                }
            }
            // Both properties belong to the calling thread only, so other threads keep their own
            // culture settings.
            System.Threading.Thread.CurrentThread.CurrentCulture = cInfo;
            System.Threading.Thread.CurrentThread.CurrentUICulture = cInfo;
        }
    }
}

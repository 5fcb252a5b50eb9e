/*
 * Runs a one-time check at startup for market data updates and web updates, and reports the
 * results through Prism events. StartUpdatesCheck resolves the services and hands them to
 * CheckUpdates. CheckUpdates lets only the first call start StartUpdatesThreadAsync, and later
 * calls republish cached results. That async flow first finishes any pending market update, then
 * gives a downloadable market update priority over the web update check. A market update is
 * downloaded, unzipped to a random temp folder, copied into the market files path and recorded in
 * configuration. A web update check only runs when the stored next-check date has come, and the
 * next date is then saved from the frequency preference.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using DRANOZA.DevOps.Agents.JALLERIX;
using DRANOZA.Fitting.Preferences;
using Prism.Events;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse3.Configuration.Interfaces;
using CyveZo.Fuse3.Logging.Interfaces;
using Unity;

namespace CyveZo.Fuse2.Notifications.Support
{
    /// <summary>
    /// Every member is static, so the polled flag and the cached display name and count are shared
    /// by all callers in the process.
    /// </summary>
    public class DevOpsWebUpdateChecker
    {
        /// <summary>
        /// These ids are only passed as NameID ids when CreateWebPreference and
        /// CreateUpdatesFrequency rebuild missing preferences.
        /// </summary>
        private const string WEB_CHECK_FOR_UPDATES = "3574";
        private const string WEB_NEXT_CHECK = "3582";
        private const string WEB_AUTO_DOWNLOAD = "3575";
        private const string WEB_UPDATE_FREQUENCY = "3576";
        private const string WEB_ONE_WEEKS = "3577";
        private const string WEB_TWO_WEEKS = "3578";
        private const string WEB_THREE_WEEKS = "3579";
        private const string WEB_FOUR_WEEKS = "3580";
        private const string CHECKFORUPDATES = "3584";

        /// <summary>
        /// It is set by the first CheckUpdates call before any network work begins, so every later
        /// call in the process republishes the cached values and does not poll again.
        /// </summary>
        public static bool IsAlreadyPolled { get; set; } = false;

        /// <summary>
        /// These hold the count and display name from the last successful web update check, which
        /// CheckUpdates republishes. Until a check fills them, they keep these initial values.
        /// </summary>
        static int _WebUpdateCount = 0;
        static string _DisplayName = string.Empty;

        /// <summary>
        /// Use this when calling from App.OnStartup as this version will resolve the required interfaces
        /// </summary>
        public static Task StartUpdatesCheck(IUnityContainer container)
        {
            // Each service comes from the container, so this entry point needs them all registered
            // before startup reaches it.
            var preferenceService = container.Resolve<IPreferenceService>();
            var cyveZoLogger = container.Resolve<ICyveZoLogger>();
            var stringService = container.Resolve<IStringServiceManager>();
            var eventAggregator = container.Resolve<IEventAggregator>();
            var configMan = container.Resolve<IConfigMan>();
            // The returned task is the whole check, so a caller that awaits it waits for the
            // network calls and any market update processing.
            return CheckUpdates(configMan, preferenceService, eventAggregator, cyveZoLogger);
        }

        /// <summary>
        /// Acts as a process-wide gate: the first call sets IsAlreadyPolled and runs the async
        /// check, and each later call only replays the cached results to current subscribers.
        /// </summary>
        static Task CheckUpdates
        (
            IConfigMan configMan,
            IPreferenceService preferenceService,
            IEventAggregator eventAggregator,
            ICyveZoLogger logger
        )
        {
            logger?.Log("CheckUpdates", CyveZo.XPlatform.Logging.Interfaces.Category.Operational);

            // Later callers, such as views created after startup, still get the display name and
            // count because they are published again here.
            if (IsAlreadyPolled)
            {
                logger?.Log("Already Polled, skipping....", CyveZo.XPlatform.Logging.Interfaces.Category.Operational);
                eventAggregator?.GetEvent<WebUpdateAvailable>()?.Publish(new List<string> { _DisplayName });
                eventAggregator?.GetEvent<WebUpdateCount>()?.Publish(_WebUpdateCount);
                return Task.CompletedTask;
            }
            // The flag is set before the async work starts. A second call made while the first is
            // still running therefore republishes whatever the cache holds at that moment.
            IsAlreadyPolled = true;

            return StartUpdatesThreadAsync(configMan, preferenceService, eventAggregator, logger);
        }

        /// <summary>
        /// Returns true when either path is possible. One is web updates, which need both the
        /// config switch and the EnableWebUpdates preference. The other is market updates, which
        /// need product updates to be enabled in config.
        /// </summary>
        static bool ShouldCheckForUpdates
        (
            IConfigMan configMan,
            IPreferenceService preferenceService,
            CyveZo.XPlatform.Logging.Interfaces.ILogger logger
        )
        {
            if (configMan == null)
            {
                logger?.Log("ConfigMan is null, cannot check for updates", CyveZo.XPlatform.Logging.Interfaces.Category.Error);
                return false;
            }

            // The preference is only read when the config switch allows web updates, because &&
            // short-circuits. With AllowWebUpdates false, EnableWebUpdates has no effect.
            bool allowWebUpdates = configMan.AllowWebUpdates;
            bool serviceWantsWebUpdates = allowWebUpdates && preferenceService.GetValue<bool>("EnableWebUpdates");
            bool isMarketUpdateEnabled = configMan.IsProductUpdateEnabled();

            logger?.Log($"AllowWebUpdates: {allowWebUpdates}, EnableWebUpdates preference: {serviceWantsWebUpdates}, IsProductUpdateEnabled: {isMarketUpdateEnabled}", CyveZo.XPlatform.Logging.Interfaces.Category.Diagnostic);
            // Example: AllowWebUpdates false and IsProductUpdateEnabled true gives true, so the
            // caller goes on to check for a market update only.
            return (serviceWantsWebUpdates || isMarketUpdateEnabled);
        }

        // ReSharper disable once FunctionComplexityOverflow
        static async Task StartUpdatesThreadAsync
        (
            IConfigMan configMan,
            IPreferenceService preferenceService,
            IEventAggregator eventAggregator,
            ICyveZoLogger logger
        )
        {
            logger?.Log("StartUpdatesThreadAsync: Begin...", CyveZo.XPlatform.Logging.Interfaces.Category.Diagnostic);
            // This flag tells the finally block whether a web update check was attempted. When it
            // is true, the next check date is saved even if the check threw.
            bool updateWebUpdateTimePreference = false;

            try
            {
                // All six settings come from application preferences in configuration, not from
                // the user preference service.
                var instance = configMan.GetApplicationPreference("DevOpsURI");
                var apiKey = configMan.GetApplicationPreference("DevOpsKey");
                var brand = configMan.GetApplicationPreference("Brand");
                var market = configMan.GetApplicationPreference("Market");
                var productVersion = configMan.GetApplicationPreference("ProductVersion");
                var marketDbVersion = configMan.GetApplicationPreference("DevOpsMarketDbVersion");

                // A missing market DB version counts as "0". It is passed to the session and also
                // becomes part of the copied market file names.
                if (string.IsNullOrEmpty(marketDbVersion))
                {
                    marketDbVersion = "0";
                }

                // The DB version is not part of this test because it was already defaulted. Any of
                // the other five being empty ends the check before a session is created.
                if (string.IsNullOrEmpty(instance)
                    || string.IsNullOrEmpty(apiKey)
                    || string.IsNullOrEmpty(brand)
                    || string.IsNullOrEmpty(market)
                    || string.IsNullOrEmpty(productVersion))
                {
                    logger.Log("Update Configuration values missing, cannot check for updates", CyveZo.XPlatform.Logging.Interfaces.Category.Warning);
                    return;
                }

                //Create the web web update session
                var webUpdateSession = new WebUpdateSession(instance, apiKey, brand, market, productVersion, marketDbVersion, logger);

                //If this is a restart after the update, let's just cleanup
                bool restarting = await webUpdateSession.CompleteOnGoingMarketUpdate().ConfigureAwait(false);
                // A true result means an earlier market update was just being completed. The
                // method returns without checking for anything new and leaves the next-check date
                // unchanged.
                if (restarting)
                {
                    return;
                }

                // When neither web nor market updates are enabled, the method returns here. The
                // end-of-thread log line is then skipped, but finally still runs with the flag
                // false.
                if (ShouldCheckForUpdates(configMan, preferenceService, logger))
                {
                    var amOnline = await webUpdateSession.IsInternetUp().ConfigureAwait(false);
                    if (amOnline)
                    {
                        // The market check is only made when product updates are enabled. When it
                        // is pending, it replaces the web update check for this run entirely.
                        var marketUpdatePending = configMan.IsProductUpdateEnabled()
                                                 && await webUpdateSession.IsMarketUpdateAvailable().ConfigureAwait(false);
                        if (marketUpdatePending)
                        {
                            await HandleMarketUpdateAsync(webUpdateSession, brand, productVersion, market, marketDbVersion, configMan, eventAggregator, logger).ConfigureAwait(false);
                        }
                        else
                        {
                            // The same two conditions are re-tested here because
                            // ShouldCheckForUpdates can return true through the market path alone.
                            if (configMan.AllowWebUpdates && preferenceService.GetValue<bool>("EnableWebUpdates"))
                            {
                                // This gates the remote call on the stored next-check date. When
                                // it is not yet due, nothing is published and the date is left as
                                // it is.
                                if (IsTimeToCheckForWebUpdate(preferenceService, logger))
                                {
                                    // The flag is set before the remote call, so finally moves the
                                    // next-check date forward even if IsUpdateAvailable or
                                    // IsObsolete throws.
                                    updateWebUpdateTimePreference = true;
                                    // The two flag arguments are session options whose meaning
                                    // lies in WebUpdateSession. Only the boolean result and the
                                    // session's count and current info are used afterwards.
                                    var webUpdateAvailable = await webUpdateSession.IsUpdateAvailable(true, false).ConfigureAwait(false);
                                    if (webUpdateAvailable)
                                    {
                                        // The results are cached in the static fields before
                                        // publishing, so later CheckUpdates calls can replay the
                                        // same name and count.
                                        _WebUpdateCount = webUpdateSession.WebUpdatesAvailableCount;
                                        _DisplayName = webUpdateSession.CurrentUpdateInfo.DisplayName;
                                        logger.Log("Web update available", CyveZo.XPlatform.Logging.Interfaces.Category.Diagnostic);
                                        //Tell the notifications about it
                                        eventAggregator?.GetEvent<WebUpdateAvailable>()?.Publish(new List<string> { webUpdateSession.CurrentUpdateInfo.DisplayName });
                                        eventAggregator?.GetEvent<WebUpdateCount>()?.Publish(webUpdateSession.WebUpdatesAvailableCount);
                                    }
                                    else
                                    {
                                        logger.Log("No web updates available at this time.", CyveZo.XPlatform.Logging.Interfaces.Category.Diagnostic);

                                        // Obsolescence is only asked about when no web update is
                                        // available.
                                        var obsolete = await webUpdateSession.IsObsolete().ConfigureAwait(false);
                                        if (obsolete)
                                        {
                                            logger.Log("This running version is obsolete at this time.", CyveZo.XPlatform.Logging.Interfaces.Category.Diagnostic);
                                            // Because of ConfigureAwait(false), this code may be
                                            // running on a pool thread. Dispatcher.InvokeAsync
                                            // makes each publish happen on the application
                                            // dispatcher's thread. An obsolete build is reported
                                            // as an empty display name and a count of zero.
                                            await Application.Current.Dispatcher.InvokeAsync(() =>
                                            {
                                                eventAggregator?.GetEvent<WebUpdateAvailable>()?.Publish(new List<string> { string.Empty });
                                            });
                                            await Application.Current.Dispatcher.InvokeAsync(() =>
                                            {
                                                eventAggregator?.GetEvent<WebUpdateCount>()?.Publish(0);
                                            });
                                        }
                                    }
                                }
                                else
                                {
                                    logger.Log("Scheduled update check Interval has not elapsed yet. Skipping check", CyveZo.XPlatform.Logging.Interfaces.Category.Diagnostic);
                                }
                            }
                            else
                            {
                                logger.Log("Web Updates not allowed", CyveZo.XPlatform.Logging.Interfaces.Category.Diagnostic);
                            }
                        }
                    }
                    else
                    {
                        logger.Log("Internet not accessible to check for Updates", CyveZo.XPlatform.Logging.Interfaces.Category.Warning);
                    }
                }
                else
                {
                    return;
                }
            }
            catch (Exception exception)
            {
                // Any failure in the flow is logged and not rethrown, so the returned task
                // completes normally for the caller.
                logger.LogException(exception);
            }
            finally
            {
                // This runs on every exit path, including the early returns, but only acts after a
                // web update check was attempted.
                if (updateWebUpdateTimePreference)
                {
                    await UpdateWebUpdatePreferencesAsync(logger, preferenceService).ConfigureAwait(false);
                }
            }

            logger.Log("StartUpdatesThread: End", CyveZo.XPlatform.Logging.Interfaces.Category.Diagnostic);
        }


        /// <summary>
        /// Copies the market file (.mkt) and preference file (.pref), named after the market, from
        /// the unzipped folder into destPath, overwriting existing copies. It returns the first
        /// destination path copied, or an empty string when neither source exists or the first copy
        /// throws.
        /// </summary>
        static string StartMarketUpdate(string srcPath, string destPath, string brand, string productVersion, string market, string marketDbVersion, ICyveZoLogger logger)
        {
            var updateKeyFile = string.Empty;

            try
            {
                logger.Log("StartMarketUpdate...", CyveZo.XPlatform.Logging.Interfaces.Category.Diagnostic);
                // Example: market "M", brand "B1", product version "5.2" and DB version "0" give
                // source "M.mkt" and destination "Market-B1-5.2-M-0.mkt".
                var srcMarketFile = Path.Combine(srcPath, $"{market}.mkt");
                var destMarketFile = Path.Combine(destPath, $"Market-{brand}-{productVersion}-{market}-{marketDbVersion}.mkt");
                if (File.Exists(srcMarketFile))
                {
                    File.Copy(srcMarketFile, destMarketFile, true);
                    // The .mkt copy is tried first, so when it succeeds its path is the returned
                    // key file. The .pref path is only returned when the market file is missing.
                    if (updateKeyFile == string.Empty)
                    {
                        updateKeyFile = destMarketFile;
                    }
                }
                else
                {
                    logger.Log("Market Source File not found: " + srcMarketFile, CyveZo.XPlatform.Logging.Interfaces.Category.Warning);
                }

                // The same naming is used with a .pref extension. A missing preference file is
                // only logged and does not change a key file already chosen.
                var srcPrefFile = Path.Combine(srcPath, $"{market}.pref");
                var destPrefFile = Path.Combine(destPath, $"Market-{brand}-{productVersion}-{market}-{marketDbVersion}.pref");
                if (File.Exists(srcPrefFile))
                {
                    File.Copy(srcPrefFile, destPrefFile, true);
                    if (updateKeyFile == string.Empty)
                    {
                        updateKeyFile = destPrefFile;
                    }
                }
                else
                {
                    logger.Log("Preference Source File not found: " + srcPrefFile, CyveZo.XPlatform.Logging.Interfaces.Category.Warning);
                }
            }
            catch (Exception ex)
            {
                logger.LogException(ex);
            }

            // If the .pref copy throws after the .mkt copy succeeded, the catch keeps the .mkt
            // path, so callers still see success.
            return updateKeyFile;
        }

        /// <summary>
        /// Works out the next web update check date as today plus the UpdatesFrequency span, writes
        /// it to UpdatesNextCheckDate and saves the preferences. Missing preferences are rebuilt
        /// with their defaults first.
        /// </summary>
        static async Task UpdateWebUpdatePreferencesAsync(ICyveZoLogger logger, IPreferenceService preferenceService)
        {
            try
            {
                logger.Log("Brand  WebUpdate Thread: Saving Preference Changes", CyveZo.XPlatform.Logging.Interfaces.Category.Diagnostic);

                // A rebuilt frequency preference defaults to "FourWeeks", so a missing preference
                // gives the 28-day span below.
                var preference = preferenceService.GetPreference("UpdatesFrequency");
                if (preference == null)
                {
                    preference = CreateWebPreference("UpdatesFrequency", logger);
                    if (preference == null)
                    {
                        logger.Log("Brand  Updates Frequency Prefernce is null", CyveZo.XPlatform.Logging.Interfaces.Category.Warning);
                        return;
                    }
                }

                TimeSpan scheduleSpan;
                // Example: "TwoWeeks" gives 14 days, so a run on day D sets the next check to
                // midnight of D+14.
                switch (preference.Value)
                {
                    case "OneWeek":
                        scheduleSpan = new TimeSpan(7, 0, 0, 0);
                        break;
                    case "TwoWeeks":
                        scheduleSpan = new TimeSpan(14, 0, 0, 0);
                        break;
                    case "ThreeWeeks":
                        scheduleSpan = new TimeSpan(21, 0, 0, 0);
                        break;
                    // "FourWeeks" and any value not listed above both give 28 days.
                    default:
                        scheduleSpan = new TimeSpan(28, 0, 0, 0);
                        break;
                }

                // A rebuilt UpdatesNextCheckDate only supplies the object to write into. Its
                // default value of today is replaced just below.
                var preferenceNextCheck = preferenceService.GetPreference("UpdatesNextCheckDate");
                if (preferenceNextCheck == null)
                {
                    preferenceNextCheck = CreateWebPreference("UpdatesNextCheckDate", logger);
                    if (preferenceNextCheck == null)
                    {
                        logger.Log("Update Next Check Date Preference is null", CyveZo.XPlatform.Logging.Interfaces.Category.Warning);
                        return;
                    }
                }

                // DateTime.Today is local midnight, so the stored date has no time part. The check
                // becomes due when a later run's Today reaches it.
                var nextCheckDate = DateTime.Today.Add(scheduleSpan);
                logger.Log("Brand  - WebUpdate Thread: Setting NextCheckDate to: " + nextCheckDate.Date.ToShortDateString(), CyveZo.XPlatform.Logging.Interfaces.Category.Diagnostic);
                // The date is stored as the decimal string of DateTime.Ticks.
                // IsTimeToCheckForWebUpdate parses it back with long.TryParse.
                preferenceNextCheck.EditValue = nextCheckDate.Ticks.ToString();

                // Save errors are caught and logged below, so a failed save leaves the check due
                // again on the next startup.
                await preferenceService.SavePreferences();
            }
            catch (Exception ex)
            {
                logger.LogException(ex);
            }
        }

        /// <summary>
        /// Builds one option of the frequency enum. The id is the value matched by the switch in
        /// UpdateWebUpdatePreferencesAsync, and stringId becomes its NameID.
        /// </summary>
        static PreferenceValue CreateUpdatesFrequency(string id, string stringId) => new PreferenceValue
        {
            Id = id,
            NameId = new NameID { Id = stringId }
        };

        /// <summary>
        /// Builds a default Preference object for one of four known keys and returns null for an
        /// empty or unknown key. It only logs and returns the object; nothing in this method adds
        /// it to the preference service.
        /// </summary>
        static Preference CreateWebPreference(string preferenceKey, ICyveZoLogger logger)
        {
            logger.Log("Brand " + preferenceKey + " Preference Missing", CyveZo.XPlatform.Logging.Interfaces.Category.Warning);

            if (string.IsNullOrEmpty(preferenceKey))
            {
                logger.Log("No Key Provided For Replacement", CyveZo.XPlatform.Logging.Interfaces.Category.Warning);
                return null;
            }

            Preference preference = null;
            string preferenceValue;

            // Both boolean preferences default to "1", which IsTimeToCheckForWebUpdate reads as
            // schedule checking being on.
            if (preferenceKey == "UpdatesCheckOnSchedule" || preferenceKey == "UpdatesDownloadAutomatically")
            {
                var preferenceID = preferenceKey == "UpdatesCheckOnSchedule" ? WEB_CHECK_FOR_UPDATES : WEB_AUTO_DOWNLOAD;
                preferenceValue = "1";
                preference = new Preference
                {
                    Id = preferenceKey,
                    Type = "Boolean",
                    NameId = new NameID { Id = preferenceID },
                    Value = preferenceValue,
                    EditValue = preferenceValue
                };
                logger.Log("Brand " + preferenceKey + " Preference Replaced", CyveZo.XPlatform.Logging.Interfaces.Category.Diagnostic);
            }
            else if (preferenceKey == "UpdatesNextCheckDate")
            {
                // The default next-check date is today's midnight in ticks. A rebuilt date is
                // therefore already due, because the due test is ticks <= Today.Ticks.
                preferenceValue = DateTime.Today.Date.Ticks.ToString();
                preference = new Preference
                {
                    Id = preferenceKey,
                    Type = "String",
                    NameId = new NameID { Id = WEB_NEXT_CHECK },
                    Value = preferenceValue,
                    EditValue = preferenceValue
                };
                logger.Log("Brand " + preferenceKey + " Preference Replaced", CyveZo.XPlatform.Logging.Interfaces.Category.Diagnostic);
            }
            else if (preferenceKey == "UpdatesFrequency")
            {
                // The enum preference carries all four choices, so a settings view can list them.
                // Each option id matches a case in the frequency switch.
                preference = new Preference
                {
                    Id = preferenceKey,
                    Type = "Enum",
                    NameId = new NameID { Id = WEB_UPDATE_FREQUENCY },
                    Values = new List<PreferenceValue>()
                };
                preference.Values.Add(CreateUpdatesFrequency("OneWeek", WEB_ONE_WEEKS));
                preference.Values.Add(CreateUpdatesFrequency("TwoWeeks", WEB_TWO_WEEKS));
                preference.Values.Add(CreateUpdatesFrequency("ThreeWeeks", WEB_THREE_WEEKS));
                preference.Values.Add(CreateUpdatesFrequency("FourWeeks",  WEB_FOUR_WEEKS));
                // Both Value and EditValue are set, so code reading either sees four weeks.
                preference.Value = "FourWeeks";
                preference.EditValue = "FourWeeks";
                logger.Log("Brand " + preferenceKey + " Preference Replaced", CyveZo.XPlatform.Logging.Interfaces.Category.Diagnostic);
            }
            else
            {
                // For an unrecognized key, preference stays null and is returned as null, and
                // callers treat that as a failed restore.
                logger.Log("Invalid Key " + preferenceKey + " Provided For Replacement", CyveZo.XPlatform.Logging.Interfaces.Category.Diagnostic);
            }

            return preference;
        }

        /// <summary>
        /// Downloads a pending market update, checks for the zip, unzips it and copies the market
        /// files into place. Each stage's outcome is reported to the session: PostDownloadEnd
        /// covers the download and PostInstallBegin covers unpacking and copying. Each failure uses
        /// its own negative code, and 0 means success.
        /// </summary>
        static async Task HandleMarketUpdateAsync
        (
            WebUpdateSession webUpdateSession,
            string brand,
            string productVersion,
            string market,
            string marketDbVersion,
            IConfigMan configMan,
            IEventAggregator eventAggregator,
            ICyveZoLogger logger
        )
        {
            // The event id returned with the download is passed with every later post, so all
            // outcomes of this update share one id.
            var downloadInfo = await webUpdateSession.DownloadMarketUpdate().ConfigureAwait(false);
            var eventId = downloadInfo.EventId;
            logger.Log("EventID from DownloadInfo: " + eventId, CyveZo.XPlatform.Logging.Interfaces.Category.Diagnostic);
            // The checks run in order: cancellation (-103), an unhandled download error (-104),
            // then a missing local file (-101). Only when all pass is the download posted as
            // successful with 0.
            if (downloadInfo.DownloadCancelled)
            {
                logger.Log("Operation cancelled", CyveZo.XPlatform.Logging.Interfaces.Category.Diagnostic);
                await webUpdateSession.PostDownloadEnd(eventId, -103, "Download cancelled.").ConfigureAwait(false);
            }
            else if (!string.IsNullOrEmpty(downloadInfo.DownloadUnhandledError))
            {
                logger.Log($"Download Error {downloadInfo.DownloadError}: ${downloadInfo.DownloadUnhandledError}", CyveZo.XPlatform.Logging.Interfaces.Category.Error);
                await webUpdateSession.PostDownloadEnd(eventId, -104, $"Download Error {downloadInfo.DownloadError}: ${downloadInfo.DownloadUnhandledError}").ConfigureAwait(false);
            }
            else if (string.IsNullOrEmpty(downloadInfo.LocalFileName) || !File.Exists(downloadInfo.LocalFileName))
            {
                logger.Log("Download Error - No local zip file after download. LocalFilename: " + downloadInfo.LocalFileName, CyveZo.XPlatform.Logging.Interfaces.Category.Error);
                await webUpdateSession.PostDownloadEnd(eventId, -101, "Download Error: No local zip file after download call.").ConfigureAwait(false);
            }
            else
            {
                // we have the NAP zip file. Lets process it...
                await webUpdateSession.PostDownloadEnd(eventId, 0, "").ConfigureAwait(false);

                // just to be safe...
                var zipFilename = webUpdateSession.GetZipFilename(downloadInfo);

                // The zip path is resolved again through the session and checked a second time.
                // Failing this check posts -102 as an install-begin result, because the download
                // has already been reported as successful.
                if (File.Exists(zipFilename))
                {
                    // The session's current info is pointed at the resolved zip path before the
                    // sizes are logged for comparison.
                    webUpdateSession.CurrentUpdateInfo.LocalFileName = zipFilename;

                    // get size of zipFile
                    var zipInfo = new FileInfo(zipFilename);
                    logger.Log("zipFile Length: " + zipInfo.Length, CyveZo.XPlatform.Logging.Interfaces.Category.Operational);
                    logger.Log("CurrentUpdateInfo.Size: " + webUpdateSession.CurrentUpdateInfo.Size, CyveZo.XPlatform.Logging.Interfaces.Category.Operational);
                    logger.Log("CurrentDownloadInfo.ContentLength: " + webUpdateSession.CurrentDownloadInfo.ContentLength, CyveZo.XPlatform.Logging.Interfaces.Category.Operational);

                    logger.Log("Unpacking zip file to temp...", CyveZo.XPlatform.Logging.Interfaces.Category.Diagnostic);

                    // unzipping on a background thread
                    var unzippedPath = string.Empty;
                    // The unzip runs on a pool thread via Task.Run. Unzip catches its own
                    // exceptions, so failure shows here only as an empty path, which leads to -105
                    // below.
                    await Task.Run(() => { unzippedPath = Unzip(zipFilename, logger); }).ConfigureAwait(false);

                    if (!string.IsNullOrEmpty(unzippedPath))
                    {
                        if (Directory.Exists(unzippedPath))
                        {
                            // The destination is the MarketFilesPath application preference.
                            // StartMarketUpdate copies the renamed .mkt and .pref files there.
                            var marketFilePath = configMan.GetApplicationPreference("MarketFilesPath");
                            var updateKeyFile = StartMarketUpdate(unzippedPath,
                                                                                    marketFilePath,
                                                                                    brand,
                                                                                    productVersion,
                                                                                    market,
                                                                                    marketDbVersion,
                                                                                    logger);

                            // An empty key file means neither market file could be copied, which
                            // posts -108.
                            if (string.IsNullOrEmpty(updateKeyFile))
                            {
                                await webUpdateSession.PostInstallBegin(eventId, -108, "Error processing market update files from temp")
                                                      .ConfigureAwait(false);
                            }
                            else
                            {
                                await webUpdateSession.PostInstallBegin(eventId, 0, "").ConfigureAwait(false);
                                // Only the market-related values are given; every web-update
                                // parameter is null. The new market DB version comes from the
                                // session's current update info.
                                webUpdateSession.SetConfigVals
                                    (
                                        installReadyFlag: null,
                                        eventId: null,
                                        zipFilename: null,
                                        zipLength: null,
                                        displayName: null,
                                        releaseDate: null,
                                        updatedMarketDbVersion: webUpdateSession.CurrentUpdateInfo.DataVersion,
                                        marketDb: updateKeyFile,
                                        marketEventId: eventId
                                    );

                                // The key file path is handed to CompletingMarketUpdateEvent
                                // subscribers on the application dispatcher's thread, after
                                // configuration has been written.
                                await Application.Current.Dispatcher.InvokeAsync(() =>
                                {
                                    eventAggregator?.GetEvent<CompletingMarketUpdateEvent>()?.Publish(updateKeyFile);
                                });
                            }
                        }
                        else
                        {
                            logger.Log("unZippedPath not found: " + unzippedPath, CyveZo.XPlatform.Logging.Interfaces.Category.Error);
                            await webUpdateSession.PostInstallBegin(eventId, -106, "Error: Path to Unzipped File is not found.").ConfigureAwait(false);
                        }
                    }
                    else
                    {
                        logger.Log("Failed to unpack zip file...", CyveZo.XPlatform.Logging.Interfaces.Category.Diagnostic);
                        await webUpdateSession.PostInstallBegin(eventId, -105, "Error: Failed to unpack zip file.").ConfigureAwait(false);
                    }
                }
                else
                {
                    await webUpdateSession.PostInstallBegin(eventId, -102, "Error: zip file not found in %temp% location.").ConfigureAwait(false);
                    logger.Log("Error - zip file not found in %temp% location: " + zipFilename, CyveZo.XPlatform.Logging.Interfaces.Category.Error);
                }
            }
        }

        /// <summary>
        /// Returns true only when the UpdatesCheckOnSchedule value is "1" and the stored next-check
        /// date is today or earlier. A missing preference is rebuilt with a default, and any
        /// exception counts as not due.
        /// </summary>
        static bool IsTimeToCheckForWebUpdate(IPreferenceService preferenceService, ICyveZoLogger logger)
        {
            var isTimeToCheck = false;
            try
            {
                // A rebuilt UpdatesCheckOnSchedule defaults to "1", so a missing preference still
                // lets the date test run.
                var preferenceCheckSchedule = preferenceService.GetPreference("UpdatesCheckOnSchedule");
                if (preferenceCheckSchedule == null)
                {
                    logger.Log("Brand WebThread - Missing UpdatesCheckOnSchedule Preference", CyveZo.XPlatform.Logging.Interfaces.Category.Warning);
                    logger.Log("Brand WebThread - Missing UpdatesCheckOnSchedule Preference - Attempting to Restore", CyveZo.XPlatform.Logging.Interfaces.Category.Warning);
                    preferenceCheckSchedule = CreateWebPreference("UpdatesCheckOnSchedule", logger);
                    if (preferenceCheckSchedule == null)
                    {
                        logger.Log("Brand WebThread - UpdatesCheckOnSchedule Preference Failed to Restore", CyveZo.XPlatform.Logging.Interfaces.Category.Warning);
                        return isTimeToCheck;
                    }
                    else
                    {
                        logger.Log("Brand WebThread - UpdatesCheckOnSchedule Preference Restored Successfully", CyveZo.XPlatform.Logging.Interfaces.Category.Diagnostic);
                    }
                }

                // Any other value, such as "0", turns scheduled checking off, and the method
                // returns false.
                if (preferenceCheckSchedule != null && preferenceCheckSchedule.Value == "1")
                {
                    logger.Log("Brand WebUpdate Thread: CheckOnSchedule = True", CyveZo.XPlatform.Logging.Interfaces.Category.Diagnostic);
                    var preferenceNextCheck = preferenceService.GetPreference("UpdatesNextCheckDate");
                    if (preferenceNextCheck == null)
                    {
                        logger.Log("Brand WebThread - Missing UpdatesNextCheckDate Preference", CyveZo.XPlatform.Logging.Interfaces.Category.Warning);
                        logger.Log("Brand WebThread - Missing UpdatesNextCheckDate Preference - Attempting to Restore", CyveZo.XPlatform.Logging.Interfaces.Category.Diagnostic);
                        preferenceNextCheck = CreateWebPreference("UpdatesNextCheckDate", logger);
                        if (preferenceNextCheck == null)
                        {
                            logger.Log("Brand  WebThread - UpdatesNextCheckDate Preference: Failed to Restore", CyveZo.XPlatform.Logging.Interfaces.Category.Warning);
                        }
                        else
                        {
                            logger.Log("Brand  WebThread - UpdatesNextCheckDate Preference: Restored Successfully", CyveZo.XPlatform.Logging.Interfaces.Category.Diagnostic);
                        }
                    }

                    // if for some reason the NextCheckDate is null | empty, lets set it to today
                    if (preferenceNextCheck != null && preferenceNextCheck.Value != null && string.IsNullOrEmpty(preferenceNextCheck.Value))
                    {
                        logger.Log("Brand  WebThread - UpdatesNextCheckDate Preference: Setting initial date to Today", CyveZo.XPlatform.Logging.Interfaces.Category.Diagnostic);
                        // Only the empty-string case reaches this line, and it sets EditValue. The
                        // Value tested below is unchanged, so the empty branch of that test
                        // handles it.
                        preferenceNextCheck.EditValue = DateTime.Today.Ticks.ToString();
                    }

                    if (preferenceNextCheck != null)
                    {
                        // When Value is empty, TryParse fails and leaves dateTicks at 0, but the
                        // second test still passes. A zero tick count is always before today, so
                        // the check is due. A non-numeric, non-empty value makes the whole test
                        // fail, and the result is false.
                        if (long.TryParse(preferenceNextCheck.Value, out var dateTicks) || string.IsNullOrEmpty(preferenceNextCheck.Value))
                        {
                            logger.Log("Brand  WebUpdate Thread: Current NextCheckDate: " + new DateTime(dateTicks).Date.ToShortDateString(), CyveZo.XPlatform.Logging.Interfaces.Category.Diagnostic);
                            // Example: a stored value equal to today's midnight ticks is equal to
                            // Today.Ticks, so the check runs today. A value one day later makes it
                            // wait until tomorrow.
                            if (dateTicks <= DateTime.Today.Ticks)
                            {
                                isTimeToCheck = true;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                logger.LogException(ex);
            }

            return isTimeToCheck;
        }

        /// <summary>
        /// Builds a full path in the temp directory from a random file name with its extension
        /// removed, and returns the first one that does not exist yet. The folder itself is not
        /// created here.
        /// </summary>
        static string GetTempUniqueFolder()
        {
            var path = string.Empty;
            // At most 100 random names are tried. If all of them exist, the last path built is
            // returned anyway.
            for (var i = 0; i < 100; i++)
            {
                var fileName = Path.GetRandomFileName();
                path = Path.Combine(Path.GetTempPath(), Path.GetFileNameWithoutExtension(fileName));
                path = Path.GetFullPath(path);
                if (!Directory.Exists(path))
                {
                    break;
                }
            }

            return path;
        }

        // returns the directory the zip file is unzipped to. returns an empty string if failure
        // ***!!! NOTE: this routine is doing things the hard way so it could also
        // be easily back ported in-market where we're not .net 4.5 or later...
        static string Unzip(string zipPath, ICyveZoLogger logger)
        {
            // Extracts every file entry of the zip into a new folder under the temp directory.
            // Directory entries and entries that would land outside that folder are skipped. The
            // folder is created as each entry's parent directory is created.
            var destinationDirectory = string.Empty;

            try
            {
                logger.Log("Unziping...", CyveZo.XPlatform.Logging.Interfaces.Category.Operational);
                var entriesExtracted = 0;

                // Getting a fresh random folder means files from an earlier run can never be in
                // the way. ExtractToFile is called without overwrite and would throw on an
                // existing file.
                destinationDirectory = GetTempUniqueFolder();

                // The trailing separator makes the later StartsWith test compare whole folder
                // names. Without it, a folder "...\abc" would also accept paths under a sibling
                // "...\abcd".
                if (!destinationDirectory.EndsWith(Path.DirectorySeparatorChar.ToString(), StringComparison.OrdinalIgnoreCase))
                {
                    destinationDirectory = destinationDirectory + Path.DirectorySeparatorChar;
                }

                // Opening and reading failures, including a corrupt zip, go to the catch, which
                // turns them into an empty return value.
                using (var zip = ZipFile.OpenRead(zipPath))
                {
                    logger.Log("Zip Opened...", CyveZo.XPlatform.Logging.Interfaces.Category.Diagnostic);

                    var count = zip.Entries.Count;
                    // Progress starts counting at 1 and counts up after each use, so four entries
                    // log 0.25, 0.5, 0.75 and 1.
                    var doneCount = 1;

                    foreach (var entry in zip.Entries)
                    {
                        logger.Log($"Processing entry: {entry.FullName}", CyveZo.XPlatform.Logging.Interfaces.Category.Diagnostic);

                        // GetFullPath resolves ".." segments in the entry name. An entry such as
                        // "../x" therefore produces a path outside destinationDirectory and fails
                        // the test below.
                        var destinationPath = Path.GetFullPath(Path.Combine(destinationDirectory, entry.FullName));

                        var outerContainingDirectory = Path.GetDirectoryName(destinationPath);
                        // The parent folder is created before the containment test, so
                        // CreateDirectory also creates the root temp folder on the first entry.
                        if (!Directory.Exists(outerContainingDirectory))
                        {
                            logger.Log($"Creating dir: {outerContainingDirectory}", CyveZo.XPlatform.Logging.Interfaces.Category.Diagnostic);
                            Directory.CreateDirectory(outerContainingDirectory);
                        }

                        // The comparison ignores case to match Windows path handling. Only entries
                        // that resolve inside the extraction folder are written.
                        if (destinationPath.StartsWith(destinationDirectory, StringComparison.OrdinalIgnoreCase))
                        {
                            // If the zip entry represents a directory, then
                            // avoid trying to create the Directory without
                            // any existing Entry.
                            if (entry.FullName.EndsWith("/") ||
                                entry.FullName.EndsWith("\\") ||
                                (entry.ExternalAttributes & 0x10) == 0x10)
                            {
                                // Ignore the empty name associated with
                                // Directory entries.
                                if (entry.Name.Length == 0)
                                {
                                    logger.Log("Skipping dir entry", CyveZo.XPlatform.Logging.Interfaces.Category.Operational);
                                }
                                else
                                {
                                    // Unexpected. No idea what this entry might be.
                                    logger.Log("Skipping Unexpected Name specified for dir entry: " + entry.Name, CyveZo.XPlatform.Logging.Interfaces.Category.Warning);
                                }
                            }
                            else
                            {
                                // An existing file at the target makes this throw. The whole
                                // extraction then counts as failed, even though the earlier
                                // entries are already on disk.
                                entry.ExtractToFile(destinationPath);
                                entriesExtracted++;
                            }
                        }
                        else
                        {
                            logger.Log("Extraction skipped. destinationPath: " + destinationPath, CyveZo.XPlatform.Logging.Interfaces.Category.Warning);
                        }

                        // Progress is logged for every entry, whether or not it was extracted or
                        // skipped.
                        var progress = ((float)doneCount++) / count;
                        logger.Log("" + progress, CyveZo.XPlatform.Logging.Interfaces.Category.Operational);
                    }

                    logger.Log("Unziping complete: " + entriesExtracted + " files.", CyveZo.XPlatform.Logging.Interfaces.Category.Diagnostic);
                }
            }
            catch (Exception exception)
            {
                // The folder path is cleared on any exception, so callers can treat an empty
                // result as failure without checking what was partly extracted.
                destinationDirectory = string.Empty;
                logger.LogException(exception);
            }

            return destinationDirectory;
        }
    }
}

/*
 * Runs one client update session against a remote update service through _JallerixAgent. It checks
 * for application and market-data updates, asks whether the running version is obsolete, downloads
 * the chosen package, and posts download and install events back to the service. IsUpdateAvailable
 * or IsMarketUpdateAvailable must run first, because they fill _CurrentUpdateInfo, and the
 * download methods, GetFormatedFileSize, GetZipFilename and WasCurrentUpdateDownloaded all read
 * it. State that must survive a restart lives in a lazily loaded ConfigHelper. SetConfigVals
 * writes that state, and InstallReadyFlag, DevOpsEventId and CompleteOnGoingMarketUpdate read it
 * back. CurrentState and the two counts raise PropertyChanged so a bound view can follow the
 * session.
 */
using DRANOZA.DevOps.Agents.JALLERIX;
using DRANOZA.DevOps.Agents.JALLERIX.Models;
using DRANOZA.DevOps.Common.API.Constants;
using DRANOZA.DevOps.Common.API.Models;
using CyveZo.Fuse2.Notifications.Support;
using CyveZo.Fuse3.Logging.Interfaces;
using CyveZo.Fuse3.Shared.Common;
using CyveZo.XPlatform.Logging.Interfaces;
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Threading;
using System.Threading.Tasks;

namespace CyveZo.Fuse2.Notifications
{
    public class WebUpdateSession : INotifyPropertyChanged, IDisposable
    {
        /// <summary>
        /// The values start at 0 for NotConnected. The CurrentState setter only stores and
        /// announces a value; no method in this class assigns CurrentState.
        /// </summary>
        public enum State
        {
            NotConnected = 0,
            Searching,
            NoUpdates,
            Obsolete,
            ReadyToDownload,
            Downloading,
            ReadyToInstall,
            Installing
        };

        // Private Members
        private string _Brand;
        private string _Market;
        private string _Version;
        private string _MarketDbVersion;
        private ICyveZoLogger _Logger;
        /// <summary>
        /// Created with the session, but it is usable only after the constructor has called
        /// Initialize with the service address and key.
        /// </summary>
        private JALLERIXAgent _JallerixAgent = new JALLERIXAgent();
        private State _CurrentState;
        /// <summary>
        /// Shared by the application and market paths. Whichever availability check ran last
        /// decides which update the download and file helpers work on.
        /// </summary>
        private UpdateInfo _CurrentUpdateInfo = new UpdateInfo();
        /// <summary>
        /// Replaced by each download call with the agent's result. That result may be null if the
        /// agent returns none.
        /// </summary>
        private DownloadInfo _CurrentDownloadInfo = new DownloadInfo();
        /// <summary>
        /// Backing field for Fuse2Config. It stays null until the first access, which loads the
        /// stored configuration.
        /// </summary>
        private ConfigHelper _Fuse2Config;
        /// <summary>
        /// Some paths write these two fields directly rather than through their properties, and
        /// those writes raise no PropertyChanged.
        /// </summary>
        private int _WebUpdatesAvailableCount;
        private int _MarketUpdatesAvailableCount;
        private bool _disposedValue;

  
        /// <summary>
        /// Negative codes are sent as the errorCode of the Post* event methods, and 0 means
        /// success. CompleteOnGoingMarketUpdate reports Install_Market_NotProcessed.
        /// </summary>
        public enum ApiEventErrorCodes
        {
            ERROR_SUCCESS = 0,
            Download_NoLocalZip = -101,
            Download_NoTempZip = -102,
            Download_Cancelled = -103,
            Unhandled_Exception = -104,
            Install_ZipFail = -105,
            Install_ZipPath_NotFound = -106,
            Install_Market_NotProcessed = -107,
            Install_Market_No_Valid_File = -108,
        }

        //
        // Constructor
        //
        public WebUpdateSession(string baseURI, string apiKey, string brand, string market, string version, string marketDbVersion, ICyveZoLogger logger)
        {
            // Logs through the logger parameter, because _Logger is not assigned until the next
            // line.
            logger.Log($"DevOps URI: {baseURI}\nBrand: {brand}\nMarket: {market}", Category.Info);
            _Logger = logger;
            // Configures the agent before any query method can use it. The configuration file is
            // not read here; it is loaded on first use of Fuse2Config.
            _JallerixAgent.Initialize(baseURI, apiKey, logger);
            _Brand = brand;
            _Market = market;
            _Version = version;
            _MarketDbVersion = marketDbVersion;
        }
         
        //
        // Public Properties
        //
        public State CurrentState
        {
            get
            {
                return _CurrentState;
            }
            set
            {
                // Assigning the current value again raises no event, so bound views are notified
                // only of real changes.
                if(_CurrentState != value)
                {
                    _CurrentState = value;
                    OnPropertyChanged("CurrentState");
                }
            }
        }
        public UpdateInfo CurrentUpdateInfo
        {
            get
            {
                return _CurrentUpdateInfo;
            }
        }
        public DownloadInfo CurrentDownloadInfo { get => _CurrentDownloadInfo; }


        //
        // Private Properties
        //
        private ConfigHelper Fuse2Config
        {
            get
            {
                // The file is deserialized once, on first access. Later reads see the cached
                // object plus any changes made through SetConfigVals, not a fresh copy from disk.
                if(_Fuse2Config == null)
                {
                    _Fuse2Config = new ConfigHelper(_Logger);
                    _Fuse2Config.Deserialize();
                }
                return _Fuse2Config;
            }
        }

        public int WebUpdatesAvailableCount
        {
            get
            {
                return _WebUpdatesAvailableCount;
            }
            set
            {
                if(_WebUpdatesAvailableCount != value)
                {
                    _WebUpdatesAvailableCount = value;
                    OnPropertyChanged("WebUpdatesAvailableCount");
                }
            }
        }
        public int MarketUpdatesAvailableCount
        {
            get
            {
                return _MarketUpdatesAvailableCount;
            }
            set
            {
                if(_MarketUpdatesAvailableCount != value)
                {
                    _MarketUpdatesAvailableCount = value;
                    OnPropertyChanged("MarketUpdatesAvailableCount");
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Called by the property setters with the literal property name. Nothing is raised when no
        /// handler is attached.
        /// </summary>
        public void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        protected virtual void Dispose(bool disposing)
        {
            // Only records that disposal happened. No agent, logger or file is released here, and
            // calling it again has no effect.
            if (!_disposedValue)
            {
                 _disposedValue = true;
            }
        }

        public void Dispose()
         {
            Dispose(true);
             GC.SuppressFinalize(this);
        }

        internal async Task<bool> IsInternetUp()
        {
            // Starts as true, so if the connectivity check throws, the exception is logged and the
            // caller is told the connection is up.
            bool bResult = true;
            try
            {
                bResult = await InternetConnectionHelper.CheckInternetConnection();
            }
            catch (Exception ex)
            {
                _Logger.LogException(ex);
            }
            return bResult;
        }

        //
        // InstallReadyFlag: false if there's no file available for install
        //
        public bool InstallReadyFlag
        {
            get
            {
                return Fuse2Config.InstallReadyFlag;
            }
        }

        //
        // DevOpsEventId: GUID tied to the currently updated version
        //
        public string DevOpsEventId
        {
            get
            {
                return Fuse2Config.DevOpsEventId;
            }
        }

        //
        // Check if the update has already been downloaded by comparing local download filename and size metadata
        // to the server-saved info from JALLERIX.
        //
        internal bool WasCurrentUpdateDownloaded(bool updateAvailable 
                                                ,bool setCurrentInfo = true)
        {
            // A false stored flag means no package is waiting for install, so no file or size
            // check is made.
            if(Fuse2Config.InstallReadyFlag == false)
            {
                return false;
            }

            bool bFound = false;
            // Size is compared with byte lengths divided by 1024, so it is treated as whole
            // kilobytes. For example, 5,243,000 bytes / 1024 = 5120 with integer division, which
            // matches a Size of 5120.
            int zipFileSize = _CurrentUpdateInfo.Size;
            if(updateAvailable)
            {
                var zipFilename = _CurrentUpdateInfo.FileName; 
                // The names are compared after lowercasing, so "Update.ZIP" matches a stored
                // "update.zip".
                if (zipFilename.ToLower() == Fuse2Config.DevOpsZipName.ToLower())
                {
                    _Logger.Log("Update zip filename found locally.", Category.Info);

                    // Any stored length in the same 1024-byte block as the server size counts as a
                    // match, because the integer division drops the remainder.
                    if (zipFileSize == (Fuse2Config.DevOpsZipLength / 1024))
                    {
                        _Logger.Log("Update zip file size matches locally.", Category.Info);
                        bFound = true;
                    }
                    else
                    {
                        _Logger.Log("Update zip file size does not match local one.", Category.Info);
                        return false; // local zip size does not match
                    }
                }
                else
                {
                    _Logger.Log("Update zip filename does not match local one.", Category.Info);
                    return false; // local zip filename does not match
                }

                // The download is expected in the system temp folder under the stored zip name
                // when the update info carries no local path.
                if (_CurrentUpdateInfo.LocalFileName == null)
                {
                    _CurrentUpdateInfo.LocalFileName = Path.Combine(Path.GetTempPath(), Fuse2Config.DevOpsZipName);
                }
            }

            // The result is decided by this on-disk check, which overrides the match found above.
            // The file must exist and its length divided by 1024 must equal zipFileSize.
            var zipFilePath = _CurrentUpdateInfo.LocalFileName;
            _Logger.Log("Update zip file: " + zipFilePath, Category.Info);
            var fileInfo = new FileInfo(zipFilePath);
            if (!fileInfo.Exists)
            {
                _Logger.Log("Update zip file not found in %Temp%", Category.Warn);
                bFound = false; //local zip not found from %Temp%
            }
            else if(fileInfo.Length / 1024 != zipFileSize)
            {
                _Logger.Log("Update zip file in %Temp% does not have right size", Category.Warn);
                bFound = false; // wrong size
            }
            else
            {
                bFound = true;
            }

            return bFound;
        }

        internal async Task<bool> IsUpdateAvailable( bool setCurrentInfo = true, bool stubCurrentInfo = false)
        {
            bool updateAvail = false;
            // Clearing the info first means a failed or empty query leaves an empty UpdateInfo,
            // not the one from a previous check.
            if (setCurrentInfo)
            {
                _CurrentUpdateInfo = new UpdateInfo();
            }
            try
            {
                _Logger.Log($"Checking for Updates: {_Brand} {_Market} {_Version}", Category.Info);

                var updateInfos = await _JallerixAgent.GetAllUpdatesAsync(_Brand, _Market, _Version);
                // Only when both flags are set, the server list is empty, and the list is not
                // null, the info is filled from the stored configuration and the count is set to
                // 1. The method still returns false in that case.
                if (updateInfos?.Count == 0 && setCurrentInfo && stubCurrentInfo)
                {
                    //
                    // NOTE: Stubbing to test UI functions where there is no data on server to test at this time
                    //
                    _CurrentUpdateInfo.BrandAbbrev = _Brand;
                    _CurrentUpdateInfo.MarketAbbrev = _Market;
                    _CurrentUpdateInfo.Version = _Version;
                    _CurrentUpdateInfo.DisplayName = Fuse2Config.DevOpsUpdateDisplayName;
                    // The cast applies to DevOpsZipLength before the division, turning stored
                    // bytes into the kilobyte unit used by Size.
                    _CurrentUpdateInfo.Size = (int)Fuse2Config.DevOpsZipLength / 1024;
                    _CurrentUpdateInfo.LocalFileName = Path.Combine(Path.GetTempPath(), Fuse2Config.DevOpsZipName);
                    _CurrentUpdateInfo.ReleaseDate = Fuse2Config.DevOpsUpdateReleaseDate;
                    _WebUpdatesAvailableCount = 1;
                    return updateAvail;
                    //
                    // NOTE: END stub data
                    //
                }
                else if (updateInfos.Any())
                {
                    _Logger.Log($"Update found. Version:{updateInfos[0].Version} Id:{updateInfos[0].Id}", Category.Info);
                    updateAvail = true;
                    // The count comes from the whole server list, but only the first entry is
                    // taken as the current update.
                    _WebUpdatesAvailableCount = updateInfos.Count;
                    if (setCurrentInfo)
                    {
                        // With setCurrentInfo false, only the flag and count change, and whatever
                        // update info was already held stays as it was.
                        _CurrentUpdateInfo = updateInfos[0];
                    }
                    if (updateInfos?.Count > 1)
                    {
                        _Logger.Log("More than 1 update is set-up on server", Category.Warn);
                    }
                }
            }
            catch (AgentApiException jallerixEx)
            {
                // Service errors and all other exceptions are logged and give false. A failed
                // query therefore looks the same to the caller as "no update".
                _Logger.LogException(jallerixEx);
            }
            catch (Exception ex)
            {
                _Logger.LogException(ex);
            }
            return updateAvail;
        }

        internal async Task<bool> IsMarketUpdateAvailable()
        {
            bool updateAvail = false;
            // Always replaces the shared info, so a market check discards any application update
            // selected by IsUpdateAvailable.
            _CurrentUpdateInfo = new UpdateInfo();

            try
            {
                _Logger.Log($"Checking for market Updates: {_Brand} {_Market} {_Version} {_MarketDbVersion}", Category.Info);

                var updateInfos = await _JallerixAgent.GetAllUpdatesByTypeAsync(_Brand, _Market, _Version, UpdateType.Market, _MarketDbVersion);

                // With no market update, the info keeps the identifying fields, including type
                // Market and the current market database version, but no Id.
                if (updateInfos?.Count == 0)
                {
                    _Logger.Log($"No market Update found for: {_Brand} {_Market} {_Version} {_MarketDbVersion}", Category.Info);
                    _CurrentUpdateInfo.BrandAbbrev = _Brand;
                    _CurrentUpdateInfo.MarketAbbrev = _Market;
                    _CurrentUpdateInfo.Version = _Version;
                    _CurrentUpdateInfo.Type = UpdateType.Market;
                    _CurrentUpdateInfo.DataVersion = _MarketDbVersion;
                    // Written directly, so no PropertyChanged is raised when the count falls to 0
                    // here.
                    _MarketUpdatesAvailableCount = 0;
                    return false;
                }
                else if (updateInfos.Any())
                {
                    _Logger.Log($"Update found. Version:{updateInfos[0].Version} MarketDb Version:{updateInfos[0].DataVersion} Id:{updateInfos[0].Id}", Category.Info);
                    updateAvail = true;
                    _MarketUpdatesAvailableCount = updateInfos.Count;
                    // The first server entry becomes the current update, and its Id is what
                    // DownloadMarketUpdate asks for.
                    _CurrentUpdateInfo = updateInfos[0];
                    if (updateInfos?.Count > 1)
                    {
                        _Logger.Log("More than 1 update is set-up on server", Category.Warn);
                    }
                }
            }

            catch (AgentApiException jallerixEx)
            {
                _Logger.LogException(jallerixEx);
            }
            catch (Exception ex)
            {
                _Logger.LogException(ex);
            }
            return updateAvail;
        }

        internal async Task<bool> IsObsolete()
        {
            // Stays false when the call throws, so an unreachable service is treated as "not
            // obsolete".
            bool bObsolete = false;
            try
            {
                _Logger.Log("Calling IsObsoleteAsync api: " + _Brand + " " + _Market + " " + _Version, Category.Info);
                bObsolete = await _JallerixAgent.IsObsoleteAsync(_Brand, _Market, _Version);
                _Logger.Log("Current verion obsolete status: " + bObsolete.ToString(), Category.Info);
            }
            catch (AgentApiException jallerixEx)
            {
                _Logger.LogException(jallerixEx);
            }
            catch (Exception ex)
            {
                _Logger.LogException(ex);
            }
            return bObsolete;
        }

        internal async Task<DownloadInfo> DownloadUpdateAsync(IProgress<float> progressIndicator, CancellationToken token)
        {
            _CurrentDownloadInfo = new DownloadInfo();
            // The Id of the update picked by the last availability check. The download is
            // requested with the session's brand, market and version as well.
            var updateId = _CurrentUpdateInfo?.Id.ToString();

            _Logger.Log($"Calling Download api: {_Brand} {_Market} {_Version} {updateId}", Category.Info);
            // Exceptions from the agent, including cancellation through the token, are not caught
            // here and reach the caller.
            var downloadResult = await _JallerixAgent.GetUpdateDownloadAsync(_Brand, _Market, _Version, updateId, progressIndicator, token);
            _Logger.Log("EventID from DownloadInfo: " + downloadResult?.EventId, Category.Info);
            // The result is kept so later steps can read its EventId and LocalFileName from
            // CurrentDownloadInfo.
            _CurrentDownloadInfo = downloadResult;
            return downloadResult;
        }

        private void ReportProgress(float value)
        {
            // Progress is read as a fraction between 0 and 1. For example, 0.5 gives 50 and is
            // logged, while 0.55 gives 55 and is not. Every report whose truncated percentage is a
            // multiple of 10 is logged, so several reports within one tenth can each log.
            if ((int)(value * 100) % 10 == 0) //reports every 10 percent
            {
                _Logger.Log($"{value * 100}% downlaoded", Category.Debug); ;
            }
        }

        internal async Task<DownloadInfo> DownloadMarketUpdate()
        {
            // Nothing here ever cancels this token source. The token is only passed to the agent,
            // and the source is disposed when the download returns.
            using (var cts = new CancellationTokenSource())
            {
                _CurrentDownloadInfo = new DownloadInfo();
                var updateId = _CurrentUpdateInfo?.Id.ToString();

                _Logger.Log($"Calling Download api: {_Brand} {_Market} {_Version} {updateId}", Category.Info);
                // Progress<float> delivers each report through the synchronization context
                // captured when it is created here.
                var progressIndicator = new Progress<float>(ReportProgress);

                var downloadResult = await _JallerixAgent.GetUpdateDownloadByTypeAsync(_Brand, _Market, _Version, updateId, UpdateType.Market, _MarketDbVersion, progressIndicator, cts.Token);
                _Logger.Log("EventID from DownloadInfo: " + downloadResult?.EventId, Category.Info);
                _CurrentDownloadInfo = downloadResult;
                return downloadResult;
            }
        }

        internal string GetFormatedFileSize()
        {
            double fsize = _CurrentUpdateInfo.Size;
            // Treats Size as kilobytes. For example, 5120 / 1024 = 5.0, which gives "5.0 MB".
            string fSize = (fsize / 1024d).ToString("0.0");
            string formated = string.Format("{0} MB", fSize);
            return formated;
        }

        //
        // Call to notify the API that download process has completed (right after GetUpdateDownloadAsync)
        //
        internal Task<bool> PostDownloadEnd(string eventId, int errorCode = 0, string errorMessage = "")
        {
            // post download end event with eventId, errorCode and errorMessage
            _Logger.Log("Posting Download End to server: '" + eventId + "' errorCode: " + errorCode.ToString() + "' errorMessage: " + errorMessage, Category.Info);
            // The event is stamped with the current UTC time. Whether it was posted is returned,
            // not thrown.
            return PostEvent(_Brand, _Market, _Version, eventId, UpdateEventType.DownloadEnd, DateTime.UtcNow, errorCode, errorMessage);
        }
        //
        // Call to notify the API that install process has initiated
        //
        internal Task<bool> PostInstallBegin(string eventId, int errorCode = 0, string errorMessage = "")
        {
            // post InstallBegin event with EventID, errorCode and errorMessage
            _Logger.Log("Posting Install Begin to server: '" + eventId + "' errorCode: " + errorCode.ToString() + "' errorMessage: " + errorMessage, Category.Info);
            return PostEvent(_Brand, _Market, _Version, eventId, UpdateEventType.InstallBegin, DateTime.UtcNow, errorCode, errorMessage);
        }

        //
        // Call to notify the API that install process has completed (thus completing event)
        //
        internal Task<bool> PostInstallEnd(string eventId, int errorCode = 0, string errorMessage = "")
        {
            // post InstallEnd event with EventID, errorCode and errorMessage
            _Logger.Log("Posting Install End to server: '" + eventId + "' errorCode: " + errorCode.ToString() + "' errorMessage: " + errorMessage, Category.Info);
            return PostEvent(_Brand, _Market, _Version, eventId, UpdateEventType.InstallEnd, DateTime.UtcNow, errorCode, errorMessage);
        }

        private async Task<bool> PostEvent(string brand, string market, string version, string eventId, UpdateEventType eventType,
           DateTime eventDateTime, int errorCode = 0, string errorMessage = "")
        {
            // Checks run in order: an empty id, an id that is not a GUID, and then no connection
            // each make the result false without contacting the service. Only the last case calls
            // PostEventAsync.
            bool posted = true;

            try
            {
                // Error check
                if (String.IsNullOrEmpty(eventId))
                {
                    _Logger.Log("No eventId passed in.", Category.Error);
                    posted = false;
                }
                else
                {
                    UpdateEvent updateEvent = new UpdateEvent();
                    updateEvent.eventType = eventType;
                    updateEvent.eventDateTime = eventDateTime;
                    updateEvent.errorCode = errorCode;
                    updateEvent.errorMessage = errorMessage;

                    // The service takes the event id as a Guid, so the stored string must parse as
                    // one.
                    if (Guid.TryParse(eventId, out Guid g))
                    {
                        updateEvent.eventId = g;
                        // If the connectivity check itself fails, IsInternetUp still returns true,
                        // and the post is attempted anyway.
                        bool wasOnline = await IsInternetUp();

                        if (wasOnline)
                        {
                            posted = await _JallerixAgent.PostEventAsync(brand, market, version, updateEvent);
                        }
                        else
                        {
                            _Logger.Log("Internet not accessible at this time", Category.Warn);
                            posted = false;
                        }
                    }
                    else
                    {
                        _Logger.Log("Guid TryParse failed for "+eventId, Category.Error);
                        posted = false;
                    }
                }
            }
            catch(Exception ex)
            {
                // Any exception gives false, so posting never throws to the callers of the Post*
                // methods.
                posted = false;
                _Logger.LogException(ex);
            }
            return posted;

        }

        internal void SetConfigVals(bool? installReadyFlag, string eventId, string zipFilename, long? zipLength,
                                    string displayName, DateTime? releaseDate, string updatedMarketDbVersion = null,
                                    string marketDb = null, string marketDbVersion = null, string marketEventId = null)
        {
            try
            {
                // A null argument leaves its stored value unchanged. Callers clear a string
                // setting by passing string.Empty, as CompleteOnGoingMarketUpdate does.
                if (installReadyFlag != null)
                {
                    Fuse2Config.InstallReadyFlag = (bool)installReadyFlag;
                }
                if (eventId != null)
                {
                    Fuse2Config.DevOpsEventId = eventId;
                }

                // Written on every call, whatever the arguments, so the stored updated product
                // version always becomes this session's version.
                Fuse2Config.DevOpsUpdatedProductVersion = _Version;
                if (zipFilename != null)
                {
                   Fuse2Config.DevOpsZipName = zipFilename;
                }
                if (zipLength != null)
                {
                    Fuse2Config.DevOpsZipLength = (long)zipLength;
                }
                if (displayName != null)
                {
                    Fuse2Config.DevOpsUpdateDisplayName = displayName;
                }
                if (releaseDate != null)
                {
                    Fuse2Config.DevOpsUpdateReleaseDate = (DateTime)releaseDate;
                }
                if (updatedMarketDbVersion != null)
                {
                    Fuse2Config.DevOpsUpdatedMarketDbVersion = updatedMarketDbVersion;
                }
                if (marketDb != null)
                {
                    Fuse2Config.DevOpsMarketDb = marketDb;
                }
                if (marketEventId != null)
                {
                    Fuse2Config.DevOpsMarketEventId = marketEventId;
                }
                if (marketDbVersion != null)
                {
                    Fuse2Config.DevOpsMarketDbVersion = marketDbVersion;
                }

                // Saves all values at once after they are set. If saving or a conversion throws,
                // the exception is only logged, and the in-memory config may hold values that were
                // never written.
                Fuse2Config.Serialize();
            }
            catch (Exception ex)
            {
                _Logger.LogException(ex);
            }
        }

        internal string GetZipFilename(DownloadInfo downloadInfo)
        {
            string zipFile = string.Empty;
            try
            {
                // Assumes the agent saved the download under a temporary name. The file is
                // renamed, in the same folder, to the server file name of the current update.
                var fileInDownloadDir = new FileInfo(downloadInfo.LocalFileName);
                string folder = fileInDownloadDir.DirectoryName;
                zipFile = Path.Combine(folder, _CurrentUpdateInfo.FileName);

                // An older file with the target name is removed first, because MoveTo fails when
                // the destination exists.
                if (File.Exists(zipFile)) // delete file if it already exists
                {
                    _Logger.Log("Existing zipFile found. Deleting: " + zipFile, Category.Info);
                    try
                    {
                        File.Delete(zipFile);
                    }
                    catch (Exception delEx)
                    {
                        // If the old file cannot be deleted, UTC ticks are inserted before the
                        // extension. For example, "update.zip" becomes "update" plus the tick
                        // digits plus ".zip", which gives a fresh name.
                        _Logger.Log("Failed to delete: " + zipFile, Category.Debug);
                        _Logger.Log(delEx.Message, Category.Debug);

                        // unable to delete file, this probably means the file is currently in use.
                        // Append the current ticks to the filename instead.
                        zipFile = Path.Combine(folder, Path.GetFileNameWithoutExtension(zipFile) + DateTime.UtcNow.Ticks.ToString() + Path.GetExtension(zipFile)); // add new extension
                    }
                }

                _Logger.Log("Renaming zipFile...", Category.Info);
                fileInDownloadDir.MoveTo(zipFile); // rename file to real zip we download from server
            }
            catch (Exception ex)
            {
                _Logger.LogException(ex);
            }
            // The computed path is returned even when the move threw. A missing file at that path
            // is the only sign that the rename failed.
            return zipFile;
        }


        internal async Task<bool> CompleteOnGoingMarketUpdate()
        {
            bool success = false;

            // The stored path of a downloaded market file. An empty value means no market install
            // is pending, and the method returns false.
            string downloadedMarket = Fuse2Config.DevOpsMarketDb;
            if (string.IsNullOrEmpty(downloadedMarket))
            {
                return success;
            }

            _Logger.Log("Completing Market update...", Category.Info);
            success = true; //local variable
            // The event id is read before either branch clears it through SetConfigVals. Reading
            // it after the clear would post with an empty id, which PostEvent rejects.
            string marketEventId = Fuse2Config.DevOpsMarketEventId;

            // If the downloaded market file is still there, it was not consumed, so the install is
            // reported as failed. If it is gone, the update is treated as applied.
            if (File.Exists(downloadedMarket))
            {
                _Logger.Log("Dowloaded market file was not processed properly and is still at " + downloadedMarket, Category.Warn);

                // Clear config and post Install failure
                SetConfigVals(null, null, null, null, null, null, string.Empty, string.Empty, null, string.Empty);
                // Posts failure code -107. The config has already been cleared above, so the
                // install does not stay pending even when this post fails.
                await PostInstallEnd(marketEventId, (int)ApiEventErrorCodes.Install_Market_NotProcessed, "Dowloaded market file was not processed properly");


                // Clean up
                try
                {
                    // clean-up dowloaded market
                    _Logger.Log("Cleaning up downloaded market file...", Category.Info);
                    // Deleted after posting. A failed delete is only logged, and the config is
                    // already cleared either way.
                    File.Delete(downloadedMarket);
                }
                catch (Exception ex)
                {
                    _Logger.Log("Failed to delete: '" + downloadedMarket + "' - " + ex.Message, Category.Warn);
                }
            }
            else // if the Market was successfully updated (downloaded market file is gone), update the local LatestMarketDbVersion
            {
                // update Fuse2Config to latest updated version of market
                _Logger.Log("Old market ver: " + Fuse2Config.DevOpsMarketDbVersion, Category.Info);
                // The version recorded for the download is promoted to the current market database
                // version by the SetConfigVals call below, which also clears the pending fields.
                var updatedMarketVer = Fuse2Config.DevOpsUpdatedMarketDbVersion;
                _Logger.Log("New market ver: " + updatedMarketVer, Category.Info);

                // Clear config and post Install success
                SetConfigVals(null, null, null, null, null, null, string.Empty, string.Empty, updatedMarketVer, string.Empty);
                await PostInstallEnd(marketEventId);
            }

            // True whenever a pending market install was found, whether it was reported as a
            // success or a failure. The result of posting the event does not change it.
            return success;
        }
    }
}

/*
 * Registers a product with a local update agent over COM, fetches its update notifications and
 * wraps each one so it can be downloaded and run, with progress reported through events. The
 * WebUpdateManager constructor either removes the product's registration or registers it.
 * Registering syncs the stored version and, when the agent reports a server connection, uploads a
 * registration profile. GetWebUpdates then checks IsRegistered, service state and connection
 * before turning each Notification into a WebUpdate. Each WebUpdate reads its fields straight from
 * its notice and raises events tagged with the notice ID. The constructor and GetWebUpdates open
 * the static WebUpdateLog first and close it in finally, so log lines reach the file only while
 * one of them is running.
 */
using MitaRo;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace CyveZo.Fuse.Library.WebUpdateService
{
    public partial class WebUpdateService
    {
        /// <summary>
        /// Keeps one product's registration settings. Every agent operation creates a new
        /// USAgentClass for that call, so no COM agent object is held between calls.
        /// </summary>
        public class WebUpdateManager
        {
            /// <summary>
            /// These are the names written into the profile group and the agent values. P_INSTANCE
            /// is passed to both Register and Unregister, so the two calls address the same
            /// registration.
            /// </summary>
            private const string PG_REGISTRATION = "Registration";
            private const string P_STATUS = "Status";
            private const string P_VERSION = "Version";
            private const string PV_REGISTERED = "Registered";
            private const string P_INSTANCE = "Default";

            /// <summary>
            /// These are agent error codes kept as decimal strings, meaning the product or its
            /// version is not yet registered. Both COM catch blocks compare the low 16 bits of a
            /// COMException's ErrorCode against these four.
            /// </summary>
            public const string VELVENO_ProductNotRegisteredWithAgent = "13000";
            public const string VELVENO_ProductNotRegisteredOnPMP = "13001";
            public const string VELVENO_ProductVersionNotRegisteredOnPMP = "13003";
            public const string VELVENO_ProductVersionNotRegisteredWithAgent = "13004";
            
            public string ProductCode { get; private set; }
            public string ProductVersion { get; private set; }
            public string UpdateServerURL { get; private set; }
            public LanguageEnum Language { get; private set; }
            /// <summary>
            /// Set true at the start of construction and cleared only when allowRegistration is
            /// false. A registration attempt that returns false leaves it true, so GetWebUpdates
            /// still goes on to query the agent.
            /// </summary>
            public bool IsRegistered { get; private set; }

            /// <summary>
            /// Passes allowRegistration as true, so this constructor always attempts registration.
            /// </summary>
            public WebUpdateManager(string productCode, string productVersion, string updateServerURL, LanguageEnum language)
                : this(productCode, productVersion, updateServerURL, language, true)
            { }

            /// <summary>
            /// GetWebUpdates reuses this list on every call, clearing and refilling it. A list
            /// returned earlier therefore changes contents on the next call.
            /// </summary>
            private List<WebUpdate> theUpdates = new List<WebUpdate>();
            /// <summary>
            /// Guards the single retry in the private registration routine. True means a
            /// not-registered error may still trigger Register followed by a second attempt.
            /// </summary>
            private bool _FirstPass = true;

            /// <summary>
            /// The log is opened with truncation before anything else. Unregistration returns
            /// before any registration work, and the profile is uploaded only after registration
            /// returns true and the agent reports a connection. The finally block closes the log on
            /// every path, including the early return.
            /// </summary>
            public WebUpdateManager(string productCode, string productVersion, string updateServerURL, LanguageEnum language, bool allowRegistration)
            {
                ProductCode = productCode;
                UpdateServerURL = updateServerURL;
                ProductVersion = productVersion;
                Language = language;
                IsRegistered = true;

                try
                {
                    WebUpdateLog.Initialize(true);
                    WebUpdateLog.Log("WebUpdateService: Product Code = " + productCode);
                    WebUpdateLog.Log("WebUpdateService: Server URL = " + updateServerURL);
                    WebUpdateLog.Log("WebUpdateService: Product Version = " + productVersion);
                    WebUpdateLog.Log("WebUpdateService: Language Code = " + language.ToString());
                    WebUpdateLog.Log("==============================================================");
                    WebUpdateLog.Log(" ");

                    // With allowRegistration false, the agent registration is removed and
                    // IsRegistered goes false. GetWebUpdates then returns null without calling the
                    // agent.
                    if (!allowRegistration)
                    {
                        WebUpdateLog.Log("WebUpdateService: Remove Registration Requested");
                        RemoveRegistration(ProductCode);
                        IsRegistered = false;
                        return;
                    }

                    // The routine logs its own failures and returns false instead of throwing, so
                    // a false result just skips the profile step. Exceptions reaching the catch
                    // below come from the agent and profile calls that follow.
                    if (RegisterProductWithLocalFlexNetClient())
                    {
                        WebUpdateLog.Log("WebUpdateService : RegisterProduct Completed - Connecting To Server");
                        USAgentClass theAgent = new USAgentClass();
                        if (theAgent.IsConnectedToNotificationServer(ProductCode))
                        {
                            WebUpdateLog.Log("WebUpdateService : Connected To Server - Creating Profile");
                            ProfileMgrClass theProfile = new ProfileMgrClass();
                            // The Registration group is added before its two values are set, and
                            // UploadCollection is called only after both are in place.
                            theProfile.IProfileMgr7_AddGroup(productCode, PG_REGISTRATION);
                            theProfile.IProfileMgr7_SetValue(productCode, PG_REGISTRATION, P_VERSION, productVersion);
                            theProfile.IProfileMgr7_SetValue(productCode, PG_REGISTRATION, P_STATUS, PV_REGISTERED);
                            theProfile.UploadCollection(ProductCode);
                            WebUpdateLog.Log("WebUpdateService : Profile Uploaded Successfully");
                        }
                        else
                        {
                            WebUpdateLog.Log("WebUpdateService : No Connection To Server Available");
                        }
                    }
                }
                catch
                {
                    // The caught exception and its message are dropped, so callers see only this
                    // NotSupportedException.
                    throw new NotSupportedException("WebRegistrationServices are not available");
                }
                finally
                {
                    WebUpdateLog.Dispose();
                }
            }

            /// <summary>
            /// Points the agent at UpdateServerURL, reads the version it has stored and overwrites
            /// it when it differs from ProductVersion. A not-registered error on the first pass
            /// makes it call Register and recurse once. The nested call runs with _FirstPass false,
            /// so a repeated error returns false instead of looping. Failures are reported as false
            /// rather than thrown.
            /// </summary>
            private bool RegisterProductWithLocalFlexNetClient()
            {
                WebUpdateLog.Log("WebUpdateService : RegisterProductBegin");

                try
                {
                    USAgentClass theAgent = new USAgentClass();

                    try
                    {
                        WebUpdateLog.Log("WebUpdateService : Set Server URL To Local Client");
                        theAgent.SetNotificationServerURL(ProductCode, UpdateServerURL);

                        WebUpdateLog.Log("WebUpdateService : Get Registered Version");
                        string oldProductVersion = theAgent.GetValue(ProductCode, P_VERSION);

                        WebUpdateLog.Log("WebUpdateService : Registered Version " + oldProductVersion);
                        // The comparison is ordinal and case-sensitive, and the version is written
                        // only when it differs. For example, stored "1.0" with ProductVersion
                        // "1.1" writes "1.1".
                        if (!oldProductVersion.Equals(ProductVersion))
                        {
                            WebUpdateLog.Log("WebUpdateService : Updating Registered Version To " + ProductVersion);
                            theAgent.SetValue(ProductCode, P_VERSION, ProductVersion);
                        }
                    }
                    catch (System.Runtime.InteropServices.COMException exp)
                    {
                        short velvenoErrorCode = 0;
                        WebUpdateLog.Log("WebUpdateService : COM Exception Occurred");
                        try
                        {
                            // In an unchecked context the int-to-short cast keeps only the low 16
                            // bits, and the result is compared as a decimal string. For example,
                            // low bits 13001 give "13001", which matches
                            // VELVENO_ProductNotRegisteredOnPMP.
                            velvenoErrorCode = (short)exp.ErrorCode;
                        }
                        catch
                        {
                            WebUpdateLog.Log("WebUpdateService : COM Exception Unknown");
                            return false;
                        }
       
                        if (velvenoErrorCode.ToString() == VELVENO_ProductNotRegisteredOnPMP ||
                            velvenoErrorCode.ToString() == VELVENO_ProductVersionNotRegisteredOnPMP ||
                            velvenoErrorCode.ToString() == VELVENO_ProductNotRegisteredWithAgent ||
                            velvenoErrorCode.ToString() == VELVENO_ProductVersionNotRegisteredWithAgent)
                        {
                            // Only the first pass registers. _FirstPass is cleared before Register
                            // and the nested call, so if the agent still returns one of these
                            // codes the nested call logs failure and returns false.
                            if (_FirstPass)
                            {
                                _FirstPass = false;
                                WebUpdateLog.Log("WebUpdateService : Possible New Registration");
                                WebUpdateLog.Log(" ");
                                WebUpdateLog.Log("==============================================================");
                                WebUpdateLog.Log("    Registering Product Code = " + ProductCode);
                                WebUpdateLog.Log("    Registering Server URL = " + UpdateServerURL);
                                WebUpdateLog.Log("    Registering Product Version = " + ProductVersion);
                                WebUpdateLog.Log("    Registering Language Code = " + Language.ToString());
                                WebUpdateLog.Log("==============================================================");
                                WebUpdateLog.Log(" ");
                                // If Register itself throws, the exception leaves this catch, runs
                                // the finally and is caught by the outer catch, which returns
                                // false.
                                theAgent.Register(ProductCode, ProductVersion, ConvertLanguageEnums(Language), UpdateServerURL, P_INSTANCE, true, string.Empty);
                                WebUpdateLog.Log("WebUpdateServce - Attempting To Register - Second Pass");
                                return RegisterProductWithLocalFlexNetClient();
                            }
                            else
                            {
                                WebUpdateLog.Log("WebUpdateService : Registration Failed With Local Client [" + velvenoErrorCode.ToString() + "]");
                                return false;
                            }
                        }
                        else
                        {
                            // Any other COM error returns false without logging its code.
                            return false;
                        }
                    }
                    catch
                    {
                        WebUpdateLog.Log("WebUpdateService : RegisterProduct Failed");
                        return false;
                    }
                    finally
                    {
                        // Runs on every exit, the nested call's included, so the next registration
                        // attempt again gets exactly one retry.
                        _FirstPass = true;
                    }

                    // Reached only when the URL and version steps finished without an exception.
                    IsRegistered = true;
                    WebUpdateLog.Log("WebUpdateService : RegisterProductCompleted");
                    return true;
                }
                catch
                {
                    // This catch handles failure to create the agent. It also receives exceptions
                    // thrown from inside the inner catch blocks, such as a failing Register.
                    WebUpdateLog.Log("WebUpdateService : Unable to Create USAgentClass - FlexNet Install maybe corrupt");
                    return false;
                }
            }

            /// <summary>
            /// Static so RemoveWebUpdateRegistration can unregister without an instance. Failure is
            /// logged and swallowed, and its log lines reach the file only while the log is open,
            /// as it is during the constructor.
            /// </summary>
            private static void RemoveRegistration(string productCode)
            {
                WebUpdateLog.Log("WebUpdateService : UN-RegisterProductBegin");
                try
                {
                    USAgentClass theAgent = new USAgentClass();
                    theAgent.Unregister(productCode, P_INSTANCE, true);
                }
                catch
                {
                    WebUpdateLog.Log("WebUpdateService : UN-RegisterProduct Failed");
                    return;
                }
                WebUpdateLog.Log("WebUpdateService : UN-RegisterProductCompleted");
            }

            /// <summary>
            /// Maps each named LanguageEnum value to the agent's LanguageCode. NoneLanguage and any
            /// unlisted value fall to the default and register as English.
            /// </summary>
            private LanguageCode ConvertLanguageEnums(LanguageEnum language)
            {
                switch (language)
                {
                    case LanguageEnum.Basque: return LanguageCode.LANG_BASQUE;
                    case LanguageEnum.Bulgarian: return LanguageCode.LANG_BULGARIAN;
                    case LanguageEnum.Catalan: return LanguageCode.LANG_CATALAN;
                    case LanguageEnum.ChineseSimplified: return LanguageCode.LANG_CHINESE_SIMPLIFIED;
                    case LanguageEnum.ChineseTraditional: return LanguageCode.LANG_CHINESE_TRADITIONAL;
                    case LanguageEnum.Croatian: return LanguageCode.LANG_CROATIAN;
                    case LanguageEnum.Czech: return LanguageCode.LANG_CZECH;
                    case LanguageEnum.Danish: return LanguageCode.LANG_DANISH;
                    case LanguageEnum.Dutch: return LanguageCode.LANG_DUTCH;
                    case LanguageEnum.English: return LanguageCode.LANG_ENGLISH;
                    case LanguageEnum.Finnish: return LanguageCode.LANG_FINNISH;
                    case LanguageEnum.FrenchCanada: return LanguageCode.LANG_FRENCH_CANADA;
                    case LanguageEnum.FrenchFrance: return LanguageCode.LANG_FRENCH_FRANCE;
                    case LanguageEnum.German: return LanguageCode.LANG_GERMAN;
                    case LanguageEnum.Greek: return LanguageCode.LANG_GREEK;
                    case LanguageEnum.Hungarian: return LanguageCode.LANG_HUNGARIAN;
                    case LanguageEnum.Indonesian: return LanguageCode.LANG_INDONESIAN;
                    case LanguageEnum.Italian: return LanguageCode.LANG_ITALIAN;
                    case LanguageEnum.Japanese: return LanguageCode.LANG_JAPANESE;
                    case LanguageEnum.Korean: return LanguageCode.LANG_KOREAN;
                    case LanguageEnum.Norwegian: return LanguageCode.LANG_NORWEGIAN;
                    case LanguageEnum.Polish: return LanguageCode.LANG_POLISH;
                    case LanguageEnum.PortugueseBrazil: return LanguageCode.LANG_PORTUGUESE_BRAZIL;
                    case LanguageEnum.PortuguesePortugal: return LanguageCode.LANG_PORTUGUESE_PORTUGAL;
                    case LanguageEnum.Romanian: return LanguageCode.LANG_ROMANIAN;
                    case LanguageEnum.Russian: return LanguageCode.LANG_RUSSIAN;
                    case LanguageEnum.SerbianCyrillic: return LanguageCode.LANG_SERBIAN_CYRILLIC;
                    case LanguageEnum.Slovak: return LanguageCode.LANG_SLOVAK;
                    case LanguageEnum.Slovenian: return LanguageCode.LANG_SLOVENIAN;
                    case LanguageEnum.Spanish: return LanguageCode.LANG_SPANISH;
                    case LanguageEnum.Swedish: return LanguageCode.LANG_SWEDISH;
                    case LanguageEnum.Thai: return LanguageCode.LANG_THAI;
                    case LanguageEnum.Turkish: return LanguageCode.LANG_TURKISH;
                    default: return LanguageCode.LANG_ENGLISH;
                }
            }
    
            /// <summary>
            /// Each of these members creates a fresh USAgentClass and passes ProductCode, so every
            /// read or write is a separate agent call. EnableWebClient has no getter; IsEnabled
            /// reads the state back.
            /// </summary>
            public bool EnableWebClient { set { new USAgentClass().EnableService(ProductCode, value); } }
            public bool IsEnabled() { return new USAgentClass().IsServiceEnabled(ProductCode); }
            public bool IsConnected() { return new USAgentClass().IsConnectedToNotificationServer(ProductCode); }
            public bool HasIntervalElapsed() { return new USAgentClass().HasIntervalElapsed(ProductCode); }
            public int ScheduleInterval
            {
                get { return new USAgentClass().GetIntervalElapse(ProductCode); }
                set { new USAgentClass().SetIntervalElapse(ProductCode, value); }
            }
            
            /// <summary>
            /// Returns null, not an empty sequence, when the manager is unregistered, the service
            /// is disabled or no server connection is reported. The log is opened in append mode
            /// here, so these entries follow the constructor's.
            /// </summary>
            public IEnumerable<WebUpdate> GetWebUpdates()
            {
                if (!IsRegistered)
                {
                    return null;
                }

                try
                {
                    WebUpdateLog.Initialize(false);
                    WebUpdateLog.Log("WebUpdateService : Get Updates Begin");
                    USAgentClass theAgent = new USAgentClass();

                    WebUpdateLog.Log("WebUpdateService : Checking Service Availability");
                    if (!theAgent.IsServiceEnabled(ProductCode))
                    {
                        return null;
                    }

                    WebUpdateLog.Log("WebUpdateService : Checking Server Connection");
                    if (!theAgent.IsConnectedToNotificationServer(ProductCode))
                    {
                        return null;
                    }

                    WebUpdateLog.Log("WebUpdateService : Requesting Notifications");
                    NotificationCollection theNotices = theAgent.GetNotificationCollection(ProductCode);

                    WebUpdateLog.Log("WebUpdateService : Processing Notifications");
                    // Clearing here drops the previous results; the same list instance is returned
                    // on every successful call.
                    theUpdates.Clear();

                    foreach (Notification notice in theNotices)
                    {
                        theUpdates.Add(new WebUpdate(notice));
                    }

                    WebUpdateLog.Log("WebUpdateService : Get Updates Completed");
                    return theUpdates;

                }
                catch (System.Runtime.InteropServices.COMException exp)
                {
                    // The listed not-registered codes become a plain Exception whose message is
                    // the code string, so callers can compare it with the VELVENO_ constants.
                    // Other COM errors are rethrown. Exceptions thrown in this block are not
                    // caught by the general catch below.
                    short velvenoErrorCode;
                    try
                    { velvenoErrorCode = (short)exp.ErrorCode; }
                    catch (Exception newExp)
                    {
                        WebUpdateLog.Log("WebUpdateService : Unknown COM Error Obtaining Updates");
                        throw new NotSupportedException("Get Web update error from Web service, exception message: " + newExp.Message + " ProductCode=" + ProductCode);
                    }
                    if (velvenoErrorCode.ToString() == VELVENO_ProductNotRegisteredOnPMP ||
                        velvenoErrorCode.ToString() == VELVENO_ProductNotRegisteredWithAgent ||
                        velvenoErrorCode.ToString() == VELVENO_ProductVersionNotRegisteredOnPMP ||
                        velvenoErrorCode.ToString() == VELVENO_ProductVersionNotRegisteredWithAgent)
                    {
                        WebUpdateLog.Log("WebUpdateService : VELVENO Error Obtaining Updates [" + velvenoErrorCode.ToString() + "]");
                        throw new Exception(velvenoErrorCode.ToString());
                    }
                    else
                    {
                        WebUpdateLog.Log("WebUpdateService : Unknown COM Error Obtaining Updates" + Environment.NewLine + velvenoErrorCode.ToString());
                        throw exp;
                    }
                }
                catch (Exception exp)
                {
                    // Every non-COM failure is rewrapped as NotSupportedException carrying the
                    // original message and ProductCode. That includes failures while enumerating
                    // notices or constructing a WebUpdate.
                    WebUpdateLog.Log("WebUpdateService : Unknown Error Obtaining Updates");
                    throw new NotSupportedException("Get Web update error from Web service, exception message: " + exp.Message + " ProductCode=" + ProductCode);
                }
                finally
                {
                    // Closes the log on every path, including the null returns inside the try.
                    WebUpdateLog.Dispose();
                }
            }

            /// <summary>
            /// Lets callers unregister a product code without constructing a manager, and therefore
            /// without triggering registration.
            /// </summary>
            public static void RemoveWebUpdateRegistration(string productCode)
            {
                RemoveRegistration(productCode);
            }
        }
        public partial class WebUpdate
        {
            /// <summary>
            /// KILO converts the notice's download size from kilobytes to bytes in
            /// IsDownloadComplete and also serves as the one-kilobyte tolerance there.
            /// </summary>
            private const int KILO = 1024;
            private const string SDK_SEVERITY_CRITICAL = "C";
            private const string SDK_SEVERITY_IMPORTANT = "I";
            private const string SDK_SEVERITY_OTHER = "";
            /// <summary>
            /// IsElevationRequired treats only this exact value as false.
            /// </summary>
            private const string SDK_FALSE = "0";

            /// <summary>
            /// Each event is raised by the matching private handler below with the notice's NP_ID,
            /// so one subscriber can tell updates apart.
            /// </summary>
            public event EventHandler<WebUpdateArgs> OnDownloadBegin;
            public event EventHandler<WebUpdateArgs> OnUpdateBegin;
            public event EventHandler<WebUpdateProgressArgs> OnDownloadProgressChanged;
            public event EventHandler<WebUpdateCompleteArgs> OnDownloadComplete;
            public event EventHandler<WebUpdateCompleteArgs> OnUpdateComplete;

            /// <summary>
            /// Every property and method of WebUpdate reads from or forwards to this single notice.
            /// </summary>
            private Notification thisNotice;

            /// <summary>
            /// Each handler checks for subscribers first, because invoking an event with none would
            /// throw NullReferenceException.
            /// </summary>
            private void thisNotice_OnUpdateBegin()
            {
                if (OnUpdateBegin != null)
                {
                    OnUpdateBegin(this, new WebUpdateArgs(thisNotice.GetProperty(NotificationProperty.NP_ID)));
                }
            }

            private void thisNotice_OnDownloadBegin()
            {
                if (OnDownloadBegin != null)
                {
                    OnDownloadBegin(this, new WebUpdateArgs(thisNotice.GetProperty(NotificationProperty.NP_ID)));
                }
            }

            /// <summary>
            /// The code received is passed through unchanged as WebUpdateCompleteArgs.Result, here
            /// and in the download handler.
            /// </summary>
            private void thisNotice_OnUpdateComplete(int nReturnCode)
            {
                if (OnUpdateComplete != null)
                {
                    OnUpdateComplete(this, new WebUpdateCompleteArgs(thisNotice.GetProperty(NotificationProperty.NP_ID), nReturnCode));
                }
            }

            private void thisNotice_OnDownloadComplete(int nResultCode)
            {
                if (OnDownloadComplete != null)
                {
                    OnDownloadComplete(this, new WebUpdateCompleteArgs(thisNotice.GetProperty(NotificationProperty.NP_ID), nResultCode));
                }
            }

            /// <summary>
            /// Transfer rate and time remaining arrive as strings and are passed on unparsed.
            /// </summary>
            private void thisNotice_OnProgressChanged(int nBytes, int nPercent, string strTransferRate, string strTimeRemaining)
            {
                if (OnDownloadProgressChanged != null)
                {
                    OnDownloadProgressChanged(this, new WebUpdateProgressArgs(thisNotice.GetProperty(NotificationProperty.NP_ID), nBytes, nPercent, strTransferRate, strTimeRemaining));
                }
            }

            /// <summary>
            /// Each property reads the notice again on every access; nothing is cached. Note that
            /// Market reads NP_CATEGORY and UpdateName reads NP_TITLE.
            /// </summary>
            public string AdditionalInfoURL { get { return thisNotice.GetProperty(NotificationProperty.NP_ADDITIONAL_INFO_URL); } }
            public string Description { get { return thisNotice.GetProperty(NotificationProperty.NP_DESCRIPTION); } }
            public string DownloadSize { get { return thisNotice.GetProperty(NotificationProperty.NP_DOWNLOAD_SIZE); } }
            public string ID { get { return thisNotice.GetProperty(NotificationProperty.NP_ID); } }
            public string Market { get { return thisNotice.GetProperty(NotificationProperty.NP_CATEGORY); } }
            public string NotificationType { get { return thisNotice.GetProperty(NotificationProperty.NP_TYPE); } }
            public string StartDate { get { return thisNotice.GetProperty(NotificationProperty.NP_START_DATE); } }
            public string TargetProductName { get { return thisNotice.GetProperty(NotificationProperty.NP_PRODUCT_NAME); } }
            public string TargetProductVersion { get { return thisNotice.GetProperty(NotificationProperty.NP_PRODUCT_VERSION); } }
            public string UpdateName { get { return thisNotice.GetProperty(NotificationProperty.NP_TITLE); } }
            /// <summary>
            /// IsCritical needs exactly "C", so any other severity, empty or null gives false.
            /// IsElevationRequired is the reverse: anything but "0", including empty or null, gives
            /// true.
            /// </summary>
            public bool IsCritical { get { return thisNotice.GetProperty(NotificationProperty.NP_SEVERITY) == SDK_SEVERITY_CRITICAL; } }
            public bool IsElevationRequired { get { return !(thisNotice.GetProperty(NotificationProperty.NP_ELEVATION_REQUIRED) == SDK_FALSE); } }
            public bool IsUpdate { get { return thisNotice.IsUpdate(); } }
            public bool IsMessage { get { return thisNotice.IsMessage(); } }
            public string CommandLineArgs
            {
                get { return thisNotice.GetProperty(NotificationProperty.NP_COMMAND_LINE); }
                set { thisNotice.SetProperty(NotificationProperty.NP_COMMAND_LINE, value); }
            }

            /// <summary>
            /// Returns true when the file at the notice's local filename exists and is less than
            /// one kilobyte short of the advertised size. filePath is set to that filename on every
            /// path. DownloadSize is read as kilobytes.
            /// </summary>
            public bool IsDownloadComplete(out string filePath)
            {
                filePath = thisNotice.GetProperty(NotificationProperty.NP_LOCAL_FILENAME);
                if (File.Exists(filePath))
                {
                    string isize = thisNotice.GetProperty(NotificationProperty.NP_DOWNLOAD_SIZE);
                    // A missing or empty size means completion cannot be checked, so the method
                    // returns false.
                    if (!string.IsNullOrEmpty(isize))
                    {
                        // IFuse-4165 and IFuse-4168 -- enforce English (US) convention for string to double conversion

                        Double parsedValue;
                        var usEnglish = CultureInfo.CreateSpecificCulture("en-US");

                        // With en-US rules and NumberStyles.Any, thousands separators are
                        // accepted, so "1,024" parses as 1024. Text that fails to parse gives
                        // false, so the download counts as not done.
                        if (Double.TryParse(isize, NumberStyles.Any, usEnglish, out parsedValue) == false)
                        {
                            // do not throw exception, try to continue to update, but log the incident
                            WebUpdateLog.Log("IsDownloadComplete Double.TryParse failed");
                            return false;
                        }

                        // For example, DownloadSize "100" gives 102400 bytes. A file of 101377
                        // bytes passes because 101377 + 1024 = 102401 > 102400, while 101376 bytes
                        // does not. Convert.ToInt64 rounds fractional byte counts to the nearest
                        // whole number.
                        Double size = parsedValue * KILO;

                        FileInfo FI = new FileInfo(filePath);
                        // FI.Exists is checked again because the file could have been removed
                        // after File.Exists; a missing file counts as 0 bytes.
                        long fSize = (FI.Exists) ? FI.Length : 0;
                        Int64 tmpSize = Convert.ToInt64(size);
                        if (fSize + KILO > tmpSize)
                        {
                            return true;
                        }
                    }
                }
                return false;
            }

            public bool IsDownloadInProgress()
            {
                return thisNotice.IsDownloadInProgress();
            }

            /// <summary>
            /// The silent and background flags and the target path are forwarded to the notice
            /// unchanged.
            /// </summary>
            public void Download(bool bSilent, bool bBackground, string Path)
            {
                thisNotice.Download(bSilent, bBackground, Path);
            }

            /// <summary>
            /// Unlike Download, this method and Execute swallow any exception and report it only as
            /// false, so the error detail is not passed to the caller.
            /// </summary>
            public bool DownloadAndExecute()
            {
                try
                {
                    thisNotice.DownloadAndExecute();
                    return true;
                }
                catch
                {
                    return false;
                }
            }
        
            public bool Execute()
            {
                try
                {
                    thisNotice.Execute();
                    return true;
                }
                catch
                {
                    return false;
                }
            }

            public void CancelUpdate()
            {
                thisNotice.CancelUpdate();
            }
        }
        /// <summary>
        /// Event data for the begin events, carrying only the notice ID.
        /// </summary>
        public class WebUpdateArgs : EventArgs
        {
            private string _ID;
            public WebUpdateArgs(string noticeID)
            {
                _ID = noticeID;
            }

            public string ID { get { return _ID; } }
        }

        /// <summary>
        /// Progress data fixed at construction and exposed read-only.
        /// </summary>
        public class WebUpdateProgressArgs : EventArgs
        {
            private string _ID;
            private int _bytes;
            private int _percent;
            private string _transfer;
            private string _time;

            public WebUpdateProgressArgs(string noticeID, int nBytes, int nPercent, string strTransferRate, string strTimeRemaining)
            {
                _ID = noticeID;
                _bytes = nBytes;
                _percent = nPercent;
                _transfer = strTransferRate;
                _time = strTimeRemaining;
            }

            public string ID { get { return _ID; } }

            public int BytesDownloaded { get { return _bytes; } }
            public int PercentCompleted { get { return _percent; } }
            public string TransferRate { get { return _transfer; } }
            public string TimeRemaining { get { return _time; } }
        }

        /// <summary>
        /// Completion data in which Result is the code the notice reported.
        /// </summary>
        public class WebUpdateCompleteArgs : EventArgs
        {
            private string _ID;
            private int _res;

            public WebUpdateCompleteArgs(string noticeID, int resultCode)
            {
                _ID = noticeID;
                _res = resultCode;
            }

            public string ID { get { return _ID; } }

            public int Result { get { return _res; } }
        }

        /// <summary>
        /// A file logger whose state is all static, so every WebUpdateManager shares it. Initialize
        /// and Dispose act on one stream, so a Dispose from any caller ends file logging for all of
        /// them.
        /// </summary>
        private class WebUpdateLog
        {
            /// <summary>
            /// Full path of the log file, set on each Initialize.
            /// </summary>
            public static string fileName { get; private set; }
            private static FileStream file;

            /// <summary>
            /// Set once a stream has been opened and never cleared; Dispose only nulls the stream.
            /// </summary>
            private static bool IsInitialized;

            /// <summary>
            /// Falls back to the root of drive C when the temp path cannot be read or created. With
            /// overwriteExisting true an existing log is emptied; with false it is kept and new
            /// lines are appended.
            /// </summary>
            public static void Initialize(bool overwriteExisting)
            {
                string TempPath = string.Empty;
                try
                {
                    TempPath = System.IO.Path.GetTempPath();
                    if (!System.IO.Directory.Exists(TempPath))
                    {
                        System.IO.Directory.CreateDirectory(TempPath);
                    }
                }
                catch
                {
                    TempPath = @"C:\";
                }

                try
                {
                    fileName = System.IO.Path.Combine(TempPath, "ApplicationLog_WebUpdateService.txt");
                    if (System.IO.File.Exists(fileName))
                    {
                        if (overwriteExisting)
                        {
                            // Opening with Truncate and closing at once empties the file without
                            // deleting it.
                            System.IO.File.Open(fileName, System.IO.FileMode.Truncate, System.IO.FileAccess.ReadWrite, System.IO.FileShare.ReadWrite).Close();
                        }
                    }
                    else
                    {
                        System.IO.File.Create(fileName).Close();
                    }

                    // Closes any stream left from an earlier Initialize before opening the new
                    // one, so repeated calls don't hold several handles.
                    Dispose();

                    // Append mode writes at the end of the file, and FileShare.Read lets others
                    // read the log while it stays open.
                    file = System.IO.File.Open(fileName, System.IO.FileMode.Append, System.IO.FileAccess.Write, System.IO.FileShare.Read);
                    // Set only after the open succeeds. If any step above throws, the empty catch
                    // leaves the logger state as it was.
                    IsInitialized = true;
                }
                catch
                { }
            }



            /// <summary>
            /// Writes one line and flushes it immediately, encoded as ASCII, so non-ASCII
            /// characters become '?'. After Dispose the stream is null while IsInitialized stays
            /// true. The lock then throws ArgumentNullException and the catch drops the line.
            /// </summary>
            public static void Log(string data)
            {
                if (!IsInitialized)
                {
                    return;
                }
                try
                {
                    lock (file)
                    {
                        data += Environment.NewLine;
                        byte[] buffer = System.Text.Encoding.ASCII.GetBytes(data);
                        file.Write(buffer, 0, buffer.Length);
                        file.Flush();
                    }
                }
                catch
                { }
            }

            /// <summary>
            /// Once file is null, repeated calls do nothing, and errors while closing are ignored.
            /// </summary>
            public static void Dispose()
            {
                try
                {
                    if (file != null)
                    {
                        file.Close();
                        file.Dispose();
                        file = null;
                    }
                }
                catch
                { }
            }
        }

        /// <summary>
        /// NoneLanguage has no case in ConvertLanguageEnums, so it maps to English there.
        /// </summary>
        public enum LanguageEnum
        {
            Basque,
            Bulgarian,
            Catalan,
            ChineseSimplified,
            ChineseTraditional,
            Croatian,
            Czech,
            Danish,
            Dutch,
            English,
            Finnish,
            FrenchCanada,
            FrenchFrance,
            German,
            Greek,
            Hungarian,
            Indonesian,
            Italian,
            Japanese,
            Korean,
            Norwegian,
            Polish,
            PortugueseBrazil,
            PortuguesePortugal,
            Romanian,
            Russian,
            SerbianCyrillic,
            Slovak,
            Slovenian,
            Spanish,
            Swedish,
            Thai,
            Turkish,
            NoneLanguage
        }
    }
}

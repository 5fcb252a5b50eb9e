/*
 * Prepares and runs a tele-audiology video session for the current patient. It checks sign-in, the
 * patient's telekey and plan, and legal consent, then asks the rendezvous service for a session
 * ID, token and API key. Calls are meant to go in order: SignIn or ValidateCreateSessionRequest
 * fill the shared sign-in token, ValidateCreateSessionRequest stores the request that
 * CreateSession sends, and Notify and GetSessionStatus rely on the session values until EndSession
 * clears them. Failed validation checks mostly end in ReportInitializationError, which sets
 * ErrorStatus from a string ID, logs when logging is on and returns false.
 * SaveFirstLiveAssistSession separately records the active devices in the patient's extended info.
 */
using Prism.Events;
using Prism.Services.Dialogs;
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.Fuse2.OpenTokService.Interfaces;
using CyveZo.Fuse2.RemoteFineTuning;
using CyveZo.Fuse2.RemoteFineTuning.Models;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse3.Dialogs.Interfaces;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.Fuse3.Logging.Interfaces;
using CyveZo.Fuse3.Shared.Common;
using CyveZo.XPlatform.Helpers;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.CloudAgentDesktop.Models;
using CyveZo.XPlatform.CloudAgentDesktop.Rendezvous;
using CyveZo.XPlatform.CloudAgentDesktop.Rendezvous.Models;
using CyveZo.XPlatform.CloudCommonData;
using CyveZo.XPlatform.CloudCommonData.Models;
using CyveZo.XPlatform.Logging.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Unity;
using CyveZo.XPlatform.OpenTok.Signals;

namespace CyveZo.Fuse2.OpenTokService
{
    /// <summary>
    /// Initialize passes RunTimeStringIDs to the base class's AddStrings, and error reporting later
    /// looks those IDs up with GetString.
    /// </summary>
    internal class OpenTokService : BaseViewModel, IOpenTokService
    {
        private readonly IFittingAPIHostHandler _HostHandler;
        private readonly IFittingAPISessionPropertiesHandler _SessionHandler;
        private readonly IFittingAPIConnectionHandler _ConnectionHandler;
        private readonly ICyveZoLogger _Logger;
        private readonly IAuthenticationServices _AuthenticationServices;
        private readonly IEventAggregator _EventAggregator;

        /// <summary>
        /// Reloaded by every IsSignedIn call. Its StoreId feeds the telekey lookup, the session
        /// request and status polling, so it can be null before the first sign-in check.
        /// </summary>
        private SerializableToken _SignInToken;
        /// <summary>
        /// Built only when ValidateCreateSessionRequest passes every check. CreateSession does
        /// nothing while it is null, and EndSession resets it.
        /// </summary>
        private TeleAudiologySessionRequest _TeleAudiologySessionRequest;

        //Validate patient hi devices
        private HIDataModel _RightHIDataModel;
        /// <summary>
        /// Both device models are filled lazily by ValidateHIDataModels on the first
        /// GetSessionStatus call and then reused. A side with no last-fitted device stays null.
        /// </summary>
        private HIDataModel _LeftHIDataModel;

        /// <summary>
        /// Set by ReportInitializationError to the message of the last failed check. Nothing clears
        /// it on success, so it is only meaningful after a method returned false.
        /// </summary>
        public ObjectName ErrorStatus { get; private set; }
        /// <summary>
        /// SessionID, Token and ApiKey come from the rendezvous response in CreateSession.
        /// EndSession resets the first two to null, which also stops Notify from sending.
        /// </summary>
        public string SessionID { get; private set; }
        public string Token { get; private set; }
        public int ApiKey { get; private set; }

        /// <summary>
        /// The handlers, the logger and the authentication service are all resolved from the
        /// container once here, so they must be registered before this service is built.
        /// </summary>
        public OpenTokService(IUnityContainer container,
                           IStringServiceManager stringService,
                           ICyveZoDialogService cyvezoDialogService) : base(stringService, cyvezoDialogService)
        {
            _HostHandler = container.Resolve<IFittingAPIHostHandler>();
            _SessionHandler = container.Resolve<IFittingAPISessionPropertiesHandler>();
            _ConnectionHandler = container.Resolve<IFittingAPIConnectionHandler>();
            _EventAggregator = container.Resolve<IEventAggregator>();
            
            _Logger = container.Resolve<ICyveZoLogger>();
            _AuthenticationServices = container.Resolve<IAuthenticationServices>();
        }
               

        public override void Initialize()
        {
            // The guard makes repeated calls register the string IDs only once.
            if ( !IsInitialized )
            {
                base.Initialize();

                AddStrings( typeof( RunTimeStringIDs ) );

                IsInitialized = true;
            }
        }
        /// <summary>
        /// Returns true at once when a valid sign-in token already exists. Otherwise, if the status
        /// calls for a login, it awaits the sign-in dialog and then decides only from the status
        /// afterwards.
        /// </summary>
        public async Task<bool> SignIn()
        {
            // An unavailable service fails without setting ErrorStatus.
            if ( _SessionHandler.TeleaudiologyStatus == TeleaudiologyStatus.NotAvailable )
                return false;

            // Passes false so that a missing or expired token is not reported here; the login
            // dialog below gets its chance first.
            bool isSignedIn = await IsSignedIn( false );
            if ( isSignedIn )
                return true;

            if(_SessionHandler.TeleaudiologyStatus == TeleaudiologyStatus.RequiresLogin)
            {
                DialogParameters parameters = new DialogParameters();
                parameters.Add("Title", StringService.GetString(RunTimeStringIDs.TeleaudiologySignIn));

                // When there is no dialog service, the await completes at once and the status
                // check below decides.
                await ( CyveZoDialogService?.ShowDialogAsync("SignInMainPage", parameters) ?? Task.CompletedTask );
            }

            // ReportInitializationError always returns false, so this is true only when the status
            // is On after the dialog. For example, a status still at RequiresLogin gives
            // PatientNotAuthorized and false.
            return _SessionHandler.TeleaudiologyStatus == TeleaudiologyStatus.On || ReportInitializationError( RunTimeStringIDs.PatientNotAuthorized );
        }
        /// <summary>
        /// Runs the pre-session checks in order and stops at the first failure: sign-in, a
        /// last-fitted device, the telekey from the authentication service, its status, then the
        /// account plan and its remaining time. Only when all of them pass does it store the
        /// request that CreateSession sends.
        /// </summary>
        public async Task<bool> ValidateCreateSessionRequest() 
        {
            if ( _SessionHandler.TeleaudiologyStatus == TeleaudiologyStatus.NotAvailable )
                return false;

            // Unlike SignIn, a missing or expired token is reported here as AccessExpired.
            bool isSignedIn = await IsSignedIn( true );
            if( !isSignedIn )
                return false;

            // Only the first last-fitted model is used for the telekey and the request, whatever
            // its ear side.
            HearingInstrumentDataModel hiModel = _SessionHandler.GetLastFittedHearingInstrumentDataModels().FirstOrDefault();
            if ( hiModel == null )
                return ReportInitializationError( RunTimeStringIDs.PatientNotAuthorized );

            if ( OpenTokServiceSettings.IsLogingEnabled )
                _Logger.Log( $"StoreID: {_SignInToken?.StoreId}, LastFittedId: {hiModel.LastFittedID}, Patient CloudID: {_SessionHandler?.Patient?.PatientCloudId ?? string.Empty}" );

            TeleKey telekey = null;
            try
            {
                string patientCloudId = _SessionHandler?.Patient?.PatientCloudId;
                // The patient cloud ID is passed on only when the patient allows remote
                // fine-tuning; otherwise the lookup runs with null.
                if ( !string.IsNullOrEmpty( patientCloudId ) && !_SessionHandler.Patient.AllowRemoteFineTuning ) patientCloudId = null;
                
                telekey = await _AuthenticationServices.GetTelekeyInfoAsync( _SignInToken?.StoreId, hiModel,patientCloudId ).ConfigureAwait( true );
            }
            catch ( Exception ex )
            {
                // A failed lookup is only logged. The telekey stays null, and the check below
                // turns that into PatientNotAuthorized.
                if ( OpenTokServiceSettings.IsLogingEnabled )
                    _Logger.Log( "AuthenticationServices.GetTelekeyInfoAsync failed: " + ( ex.InnerException?.Message ?? ex.Message ), Category.Exception );
            }
            // Reasons from the telekey, when present, are added to the error text through
            // _RendezvousErrors.
            if ( telekey == null || !telekey.IsPatientRegistered )
                return ReportInitializationError( RunTimeStringIDs.PatientNotAuthorized, telekey?.Reasons );

            string error = null;
            // Statuses not listed here leave error null, and the checks go on.
            switch(telekey.TelekeyStatus)
            {
                case TelekeyStatus.Undefined:
                    error = RunTimeStringIDs.AccessUndefined;
                    break;
                case TelekeyStatus.Expired:
                    error = RunTimeStringIDs.AccessExpired;
                    break;
                case TelekeyStatus.Revoked:
                    error = RunTimeStringIDs.AccessRevoked;
                    break;
            }
            if ( !string.IsNullOrEmpty( error ) )
                return ReportInitializationError( error, telekey.Reasons );

            // Plan settings are fetched for the telekey's data source and parent account; a null
            // result counts as not authorized.
            var planSettings = await RendezvousAgent.GetAccountTeleKeySettingsAsync( telekey.DataSourceID, telekey.ParentAccountNumber ).ConfigureAwait( true );
            if ( planSettings == null )
                return ReportInitializationError( RunTimeStringIDs.PatientNotAuthorized );

            // Starts at Int64.MaxValue, so a plan with no type, another type, or a missing expiry
            // date or remaining time counts as unlimited and passes.
            Int64 ticks = Int64.MaxValue;
            if(planSettings.PlanType.HasValue)
            {
                if(planSettings.PlanType.Value == TelekeyPlanType.Calender )
                {
                    if(planSettings.ExpirationDate.HasValue)
                    { 
                        // This is the time left until the calendar expiry. An expiry two hours ago
                        // gives minus two hours, negative ticks and AccessExpired.
                        TimeSpan sessionTime = planSettings.ExpirationDate.Value.Subtract(DateTimeOffset.Now);
                        ticks = sessionTime.Ticks;
                    }
                }
                else if(planSettings.PlanType.Value == TelekeyPlanType.CallTime )
                { 
                    // Call-time plans use the remaining time as it is. A remaining time of zero
                    // gives 0 ticks, which also fails as AccessExpired.
                    if(planSettings.RemainingTime.HasValue)
                    {
                        TimeSpan sessionTime = planSettings.RemainingTime.Value; 
                        ticks = sessionTime.Ticks;
                    }
                }
            }
            if( ticks <= 0 )
                return ReportInitializationError( RunTimeStringIDs.AccessExpired); 

            // _SignInToken is non-null here because IsSignedIn(true) returns true only when a
            // stored token is present.
            _TeleAudiologySessionRequest = new TeleAudiologySessionRequest
            {
                HIID = hiModel.HIID,
                BTAddress = hiModel.BTAddress,
                LastFittedID = hiModel.LastFittedID,
                StoreID = _SignInToken.StoreId,

                ParentAccountNumber = telekey.ParentAccountNumber,
                DataSourceID = telekey.DataSourceID,

                PatientID = _SessionHandler.Patient.PatientCloudId,
            };

            return true;
        }
        /// <summary>
        /// Fetches its own serialized token for the store ID instead of using _SignInToken. It then
        /// asks the authentication service for the patient's consent, passing both ear sides'
        /// HIIDs.
        /// </summary>
        public async Task<bool> ValidatePatientConsent( string countryCode )
        {
            var consentToken = await (_AuthenticationServices?.GetSerializedToken() ?? Task.FromResult<SerializableToken>(null));
            string storeID = consentToken?.StoreId;
            string patientCloudId = _SessionHandler?.Patient?.PatientCloudId;
            string leftHIID = _SessionHandler.GetSessionAuthenticationToken( EarSide.Left )?.ToHearingInstrumentDataModel()?.HIID;
            string rightHIID = _SessionHandler.GetSessionAuthenticationToken( EarSide.Right )?.ToHearingInstrumentDataModel()?.HIID;
            // A patient without extended info sends 0 as the last-fitted ID.
            UInt32 lastfittedToken = (uint)(_SessionHandler.Patient.ExtendedInfo?.LastFittedId ?? 0);
            bool isConsentAccepted = false;
            var consentInfo = await _AuthenticationServices.GetPatientConsentedInfoAsync( patientCloudId, storeID, rightHIID, leftHIID, lastfittedToken, countryCode, "", "" ).ConfigureAwait( true );
            if ( consentInfo != null )
            {
                // Acceptance needs a consent record with a defined type and a state of NotRequired
                // or Accepted. For example, state Accepted with ConsentType Undefined fails and
                // falls to the default branch, Reason4.
                isConsentAccepted = consentInfo?.Consent != null && consentInfo.Consent.ConsentType != ConsentTypes.Undefined && ( consentInfo.Status == LegalConsentState.NotRequired || LegalConsentState.Accepted == consentInfo.Status );
                if ( !isConsentAccepted )
                {
                    // The return values of ReportInitializationError are ignored here. These calls
                    // only set ErrorStatus, and the method returns isConsentAccepted, which is
                    // false on this path.
                    switch ( consentInfo.Status )
                    {
                        case LegalConsentState.UpdateRequired:
                            ReportInitializationError( RunTimeStringIDs.Reason3 );
                            break;
                        case LegalConsentState.Required:
                            ReportInitializationError( RunTimeStringIDs.Reason2 );
                            break;
                        case LegalConsentState.Rejected:
                            ReportInitializationError( RunTimeStringIDs.Reason1 );
                            break;
                        default:
                            ReportInitializationError( RunTimeStringIDs.Reason4 );
                            break;
                    }
                }
            }
            else
            {
                // Missing consent info is reported the same way as an unrecognised state.
                ReportInitializationError( RunTimeStringIDs.Reason4 );
            }
            return isConsentAccepted;
        }
        /// <summary>
        /// Needs the request stored by a successful ValidateCreateSessionRequest. Without it, or
        /// after EndSession, it returns false without calling the service.
        /// </summary>
        public async Task<bool> CreateSession() 
        {
            bool isCreated = false;
            if ( _TeleAudiologySessionRequest != null )
            {
                try
                {
                    TeleAudiologySessionResponse response = await RendezvousAgent.GetTeleAudiologySessionAsync( _TeleAudiologySessionRequest ).ConfigureAwait( true );
                    // The three values are assigned only after the call has returned, so a call
                    // that throws leaves the earlier values in place.
                    Token = response.Token;
                    SessionID = response.SessionID;
                    ApiKey = response.ApiKey;

                    isCreated = true;
                }
                catch ( ServiceException serviceException )
                {
                    // Service errors are logged through the exception itself, and other errors go
                    // to the logger when logging is on. In both cases the method returns false
                    // instead of throwing.
                    serviceException?.LogException();
                }
                catch ( Exception ex )
                {
                    if ( OpenTokServiceSettings.IsLogingEnabled )
                        _Logger.Log( "AuthenticationServices.GetTelekeyInfoAsync failed: " + ( ex.InnerException?.Message ?? ex.Message ), Category.Exception );
                }
            }
            return isCreated;
        }
        /// <summary>
        /// Sends the error to the rendezvous service only while a session ID and token are set.
        /// Errors raised before CreateSession succeeds are therefore not sent.
        /// </summary>
        public async Task Notify( string connectionId, string error, string errorCode = null )
        {
            if ( !string.IsNullOrEmpty( SessionID ) && !string.IsNullOrEmpty( Token ) )
            {
                // The error code falls back to "JALLERIX" when the caller gives none.
                TeleAudiologyConnectionError errorMessage = new TeleAudiologyConnectionError()
                {
                    SessionID = SessionID,
                    ConnectionID = connectionId,
                    ErrorCode = string.IsNullOrEmpty( errorCode ) ? "JALLERIX" : errorCode,
                    ErrorDescription = error
                };
                await RendezvousAgent.NotifyTeleAudiologyConnectionErrorsAsync( errorMessage ).ConfigureAwait( false );
            }
        }
        #region Fitting Software Wraper
        /// <summary>
        /// Writes the patient's extended info only the first time: it returns a completed task when
        /// there is no patient or when the extended info already exists.
        /// </summary>
        public Task SaveFirstLiveAssistSession()
        {
            if ( _SessionHandler?.Patient == null || _SessionHandler.Patient.ExtendedInfo != null ) return Task.CompletedTask;

            string leftHiid = null; string leftBt = null;
            string rightHiid = null; string rightBt = null;
            UInt32 lastfittedId = 0;

            EarSide activeSide = _SessionHandler.GetActiveProductSide();
            // Each ear side in the active side is read. A missing device model leaves that side's
            // HIID and Bluetooth address null.
            if ( activeSide.ContainsSide( EarSide.Left ) )
            {
                var activeModel = _SessionHandler.GetHearingInstrumentDataModel( EarSide.Left );
                if ( activeModel != null )
                {
                    leftHiid = activeModel.HIID;
                    leftBt = activeModel.BTAddress;
                }
                lastfittedId = _SessionHandler.GetLastFittedId( EarSide.Left );
            }

            if ( activeSide.ContainsSide( EarSide.Right ) )
            {
                var activeModel = _SessionHandler.GetHearingInstrumentDataModel( EarSide.Right );
                if ( activeModel != null )
                {
                    rightHiid = activeModel.HIID;
                    rightBt = activeModel.BTAddress;
                }
                // The left ear's last-fitted ID takes precedence, and the right one is used only
                // when the left gave 0. For example, left 0 and right 42 stores 42.
                if ( lastfittedId == 0 ) lastfittedId = _SessionHandler.GetLastFittedId( EarSide.Right );
            }

            var patientInfo = _SessionHandler.Patient.CreateExtendedInfo();
            patientInfo.LastFittedId = lastfittedId;
            patientInfo.LeftHIID = leftHiid;
            patientInfo.RightHIID = rightHiid;
            patientInfo.LeftBtAddress = leftBt;
            patientInfo.RightBtAddress = rightBt;

            // Returns the host handler's task so the caller can await the save.
            return _HostHandler.SetPatientExtendedInfo( patientInfo );
        }
        /// <summary>
        /// Only the request, session ID and token are cleared; ApiKey and the cached device models
        /// keep their values. CreateSession then needs a fresh ValidateCreateSessionRequest.
        /// </summary>
        public void EndSession()
        {
            _TeleAudiologySessionRequest = null;
            SessionID = null;
            Token = null;
        }
        /// <summary>
        /// Polls the patient's connection state and maps it to LiveAssistCallPatientStatus. It
        /// reads _SignInToken.StoreId directly, so an earlier sign-in check must have set the
        /// token.
        /// </summary>
        public async Task<LiveAssistCallPatientStatus> GetSessionStatus()
        {
            ValidateHIDataModels();
            var response = await RendezvousAgent.GetLiveAssistanceSessionStatusAsync( SessionID, _SignInToken.StoreId, _RightHIDataModel, _LeftHIDataModel ).ConfigureAwait( true );
            // Calling is kept for any connection status that is not listed below (the patient notified, the call received).
            LiveAssistCallPatientStatus status = LiveAssistCallPatientStatus.Calling;
            switch ( response.PatientConnectionStatus)
            {
                case TAAppConnectionStatus.CallAccepted:
                    status = LiveAssistCallPatientStatus.Accepted;
                    break;
                case TAAppConnectionStatus.Connected:
                    status = LiveAssistCallPatientStatus.Connected;
                    break;
                case TAAppConnectionStatus.Disconnected:
                    status = LiveAssistCallPatientStatus.Disconnected;
                    break;
                case TAAppConnectionStatus.Cancelled:
                    status = LiveAssistCallPatientStatus.Cancelled;
                    break;
                case TAAppConnectionStatus.CallRejected:
                    // RejectedReason is a flag set and the checks run in this order, so the first
                    // match wins. For example, UserDeclined | Timedout maps to Declined. A set with
                    // none of these flags maps to Unknown.
                    if ( response.RejectedReason.HasFlag( TAAppRejectedReasonCode.UserDeclined ) )
                        status = LiveAssistCallPatientStatus.Declined;
                    else if ( response.RejectedReason.HasFlag( TAAppRejectedReasonCode.Timedout ) )
                        status = LiveAssistCallPatientStatus.Timedout;
                    else if ( response.RejectedReason.HasFlag( TAAppRejectedReasonCode.PermissionsDenied ) )
                        status = LiveAssistCallPatientStatus.PermissionsDenied;
                    else if ( response.RejectedReason.HasFlag( TAAppRejectedReasonCode.IsInActiveCall ) )
                        status = LiveAssistCallPatientStatus.IsInActiveCall;
                    else if ( response.RejectedReason.HasFlag( TAAppRejectedReasonCode.DoNotDisturb ) )
                        status = LiveAssistCallPatientStatus.DoNotDisturb;
                    else if ( response.RejectedReason.HasFlag( TAAppRejectedReasonCode.Error ) )
                        status = LiveAssistCallPatientStatus.Error;
                    else
                        status = LiveAssistCallPatientStatus.Unknown;
                    break;
                case TAAppConnectionStatus.UnKnown:
                    status = LiveAssistCallPatientStatus.Unknown;
                    break;
            }
            if ( OpenTokServiceSettings.IsLogingEnabled )
                _Logger.Log( $"JALLERIX={response.JALLERIXConnectionStatus.ToString()}, App={response.PatientConnectionStatus.ToString()}, Reasons={response.RejectedReason.ToString()}, Result:{status.ToString()}" );
            return status;
        }

        /// <summary>
        /// Fills both models only when neither is set, so the pair is built once from the
        /// last-fitted list and then reused. A null or empty list leaves both null.
        /// </summary>
        private void ValidateHIDataModels()
        {
            if ( _LeftHIDataModel == null && _RightHIDataModel == null )
            {
                var hiModels = _SessionHandler.GetLastFittedHearingInstrumentDataModels();
                if ( hiModels != null && hiModels.Any() )
                {
                    _LeftHIDataModel = GetHIDataModel( hiModels, EarSide.Left );
                    _RightHIDataModel = GetHIDataModel( hiModels, EarSide.Right );
                }
            }
        }
        /// <summary>
        /// Takes the first model on the given ear side and copies its Bluetooth address, HIID and
        /// serial number. No match gives null.
        /// </summary>
        private HIDataModel GetHIDataModel( List<HearingInstrumentDataModel> hiModels, EarSide side )
        {
            HIDataModel result = null;
            var hiModel = hiModels.FirstOrDefault( h => h.EarSide == side );
            if ( hiModel != null )
            {
                result = new HIDataModel
                {
                    BTAddress = hiModel.BTAddress,
                    HIID = hiModel.HIID,
                    SerialNumber = hiModel.SerialNumber,
                };
            }
            return result;
        }
        #endregion

        #region Private
        /// <summary>
        /// String IDs registered in Initialize and resolved with GetString. The Reason IDs are
        /// reached from consent states and through _RendezvousErrors.
        /// </summary>
        static class RunTimeStringIDs
        {
            public const string TeleaudiologySignIn = "10396";

            public const string PatientNotAuthorized = "10397";
            public const string AccessExpired = "10398";
            public const string AccessUndefined = "10399";
            public const string AccessRevoked = "10400";

            public const string UserConsent = "9387";
            public const string Reason1 = "10496";
            public const string Reason2 = "10497";
            public const string Reason3 = "10498";
            public const string Reason4 = "10499";
            public const string ReasonTK_2800 = "10500";
            public const string ReasonTK_2801 = "10501";
            public const string ReasonTK_2803 = "10502";
            public const string AdditionalDetails = "10503";
        }
        /// <summary>
        /// Maps reason keys from the telekey's Reasons to string IDs. Keys not listed are logged
        /// but left out of the message.
        /// </summary>
        readonly Dictionary<string, string> _RendezvousErrors = new Dictionary<string, string>
        {
            { "1", RunTimeStringIDs.Reason1},
            { "2", RunTimeStringIDs.Reason2 },
            { "3", RunTimeStringIDs.Reason3 },
            { "4", RunTimeStringIDs.Reason4 },

            { "TK_2800", RunTimeStringIDs.ReasonTK_2800 },
            { "TK_2801", RunTimeStringIDs.ReasonTK_2801 },
            { "TK_2803", RunTimeStringIDs.ReasonTK_2803 },
        };
        /// <summary>
        /// Always returns false, so callers can return its result directly. With reasons,
        /// ErrorStatus becomes one combined message: the main error, two blank lines, the
        /// additional-details heading, a blank line, then each known reason followed by a blank
        /// line. For example, keys TK_2800 and 9 add only one reason line.
        /// </summary>
        private bool ReportInitializationError( string id, Dictionary<string, string> reasons = null)
        {
            ErrorStatus = GetString( id );
            if( OpenTokServiceSettings.IsLogingEnabled )
                _Logger.Log( $"OpenTok Initialization Error: PatientID:{_SessionHandler?.Patient?.PatientCloudId ?? "invalid"}, Error:{ErrorStatus.StringValue}" );

            if ( (reasons?.Count ?? 0) > 0 )
            {
                // A newline wrapped as an ObjectName serves as the blank line between parts.
                ObjectName emptyLine = new ObjectName( 0, Environment.NewLine ?? "" );
                List<ObjectName> errors = new List<ObjectName>
                {
                    ErrorStatus, emptyLine, emptyLine, GetString( RunTimeStringIDs.AdditionalDetails ), emptyLine
                };
                foreach( var reason in reasons )
                {
                    if(OpenTokServiceSettings.IsLogingEnabled)
                        _Logger.Log( "Reason: "+reason.Value );
                    if ( _RendezvousErrors.TryGetValue( reason.Key, out string err))
                    {
                        errors.Add( GetString( err ) );
                        errors.Add( emptyLine );
                    }
                }
                ErrorStatus = GetString( errors.ToArray() );
            }
            // The notification runs on the thread pool without being awaited, so the caller gets
            // false at once. Notify itself sends nothing unless a session ID and token are set.
            Task.Run( () => Notify("jallerix", ErrorStatus.StringValue) ).ConfigureAwait( false );
            return false;
        }

        /// <summary>
        /// Reloads _SignInToken on every call. A missing authentication service, token or stored
        /// token, or an expired stored token, gives false; AccessExpired is reported only when
        /// reportError is true.
        /// </summary>
        private async Task<bool> IsSignedIn(bool reportError)
        {
            _SignInToken = await ( _AuthenticationServices?.GetSerializedToken() ?? Task.FromResult<SerializableToken>( null ) );
            if ( _SignInToken?.StoredToken == null || _SignInToken.StoredToken.IsExpired )
            {
                if(reportError)
                    ReportInitializationError( RunTimeStringIDs.AccessExpired );

                return false;
            }
            return true;
        }
        #endregion
    }
}

/*
 * Relative paths for the main cloud service, grouped by feature under one shared prefix.
 */
namespace CyveZo.XPlatform.CloudAgentDesktop
{
    class RestEndPoints
    {
        /// <summary>
        /// Path used to obtain the access token.
        /// </summary>
        internal const string Token = "ixdetor/api/jallerix/token";
        internal const string RemoteServiceRequest = "ixdetor/api/rsr";
        /// <summary>
        /// RemoteServiceRequest, ADL and RFT each come with a variant that inserts hi/ into the
        /// path.
        /// </summary>
        internal const string RemoteServiceRequestBasedOnHIs = "ixdetor/api/hi/rsr";
        internal const string ADL = "ixdetor/api/adl";
        internal const string ADLBasedonHIs = "ixdetor/api/hi/adl";

        internal const string RemoteOptimizationService = "ixdetor/api/ros";

        internal const string RFUFeatureService = "ixdetor/api/rfu/feature";

        /// <summary>
        /// RFTSecuritySession and HIDetails share the token path's second segment rather than the
        /// plain api prefix.
        /// </summary>
        internal const string RFTSecuritySession = "ixdetor/api/jallerix/rft/session";
        internal const string HIDetails = "ixdetor/api/jallerix/hi";

        internal const string RFT = "ixdetor/api/rft";
        internal const string RFTWithHIs = "ixdetor/api/hi/rft";

        internal const string Store = "ixdetor/api/store";
        internal const string consent = "ixdetor/api/consent";

        internal const string Patient = "ixdetor/api/patient";
        internal const string PatientDetails = "ixdetor/api/patient/details";
        
        internal const string RFUReleaseNotes = "ixdetor/api/rfu";
        internal const string RFUPackage = "ixdetor/api/rfu/package";
        /// <summary>
        /// RFUStatus sits under hi/rfu, while the other RFU paths sit under rfu.
        /// </summary>
        internal const string RFUStatus = "ixdetor/api/hi/rfu";
        internal const string RFUFirmwareList = "ixdetor/api/rfu/list";

        internal const string Firmware = "ixdetor/api/firmware";

        internal const string SysDate = "ixdetor/api/dtsvc";
        internal const string CohlearPairing = "ixdetor/api/hi/callanopairing";
        internal const string JALLERIXInfos = "ixdetor/api/fswapplications";


        internal const string RFTRatings = "ixdetor/api/rft/ratings";

        /// <summary>
        /// This Telekey path differs from RDVEndPoints.Telekey, which uses the rdv prefix.
        /// </summary>
        internal const string Telekey = "ixdetor/api/telekey";
        /// <summary>
        /// These three paths end in an action name appended to an existing resource path.
        /// </summary>
        internal const string GetLastDeviceFittingMode = "ixdetor/api/rft/GetLastDeviceFittingMode";
        internal const string GetPatientConsentStatus = "ixdetor/api/patient/GetPatientConsentStatus";
        internal const string GetPreConsent = "ixdetor/api/consent/GetPreConsent";
    }
}

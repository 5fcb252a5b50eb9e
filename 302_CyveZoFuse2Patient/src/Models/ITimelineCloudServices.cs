/*
 * Contract for a service that holds a collection of timeline items with a load status and
 * notification count, manages a session, and performs asynchronous cloud operations such as
 * closing requests, changing statuses, fetching details, checking status and signing in.
 */
using CyveZo.Fuse2.Patient.Support;
using CyveZo.Fuse2.RemoteFineTuning;
using CyveZo.Fuse3.Shared.Common;
using CyveZo.XPlatform.CloudCommonData;
using CyveZo.XPlatform.CloudCommonData.Models;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.Curves;
using System.Threading.Tasks;

namespace CyveZo.Fuse2.Patient.Models
{
    public interface ITimelineCloudServices
    {
        public bool CanReLoad { get; }
        public ROSItemsCollection ROSItems { get; }
        public CloudResponseStatus Status { get; set; }
        public int NotificationCount { get; set; }

        void InitializeSession();
        void ClearSession();
        void ReLoad();
        void ChangeItemReadStatus(IExpanderViewOptimizationViewModel item);
        Task<bool> CloseRSR(RemoteServiceRequestViewModel rsr, string dispenserFirstName, string dispenserlastName);
        Task<SecureToken> GetToken();
        Task<bool> ChangeRFTStatus(string rftId, string notes, RFTStatus status, string dispenserFirstName, string dispenserlastName);
        Task<RemoteServiceRequestDataModel> GetRSRDetail(string rsrId);
        RemoteServiceRequestModel DeserializePackage(string package);
        /// <summary>
        /// Callers through this interface get hideException true when they omit it, since C# takes
        /// default values from the declared method; CheckRfuCloudStatus follows the same rule.
        /// </summary>
        Task<CloudStatus> CheckCloudStatus(bool hideException = true);
        Task CheckTeleaudiologyStatusAsync();
        Task<bool> IsUserSignedIn();
        Task<CloudStatus> CheckRfuCloudStatus(bool hideException = true);

        Task<bool> TrySignInSilently();
    }
}

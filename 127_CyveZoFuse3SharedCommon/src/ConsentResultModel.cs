/*
 * Holds a patient, a legal consent state, a cloud status and a consent record, and keeps Status in
 * step with that record. Assigning a non-null Consent overwrites Status with the mapped state.
 */
using CyveZo.XPlatform.CloudAgentDesktop.Models;
using CyveZo.XPlatform.CloudCommonData;
using CyveZo.XPlatform.CloudCommonData.Models;
namespace CyveZo.Fuse3.Shared.Common
{
    public class ConsentResultModel
    {
        private ConsentModel _Consent;    
        public PatientModel PatientModel { get; set; }
        public LegalConsentState Status { get; set; }
        public ConsentCloudStatus CloudStatus { get; set; }
        public ConsentModel Consent
        {
            get => _Consent;
            // Assigning null clears the record but leaves Status as it was, and Status can still
            // be set directly afterwards, so the two may disagree.
            set
            {
                _Consent = value;
                if (value != null)
                {
                    Status = MapConsentStatus(_Consent.Status);
                }
            }
        }
        /// <summary>
        /// Most values keep their name, but Denied becomes Rejected; anything unlisted becomes
        /// Required.
        /// </summary>
        private LegalConsentState MapConsentStatus(ConsentStatus status)
        {
            switch (status)
            {
                case ConsentStatus.Accepted:
                    return LegalConsentState.Accepted;
                case ConsentStatus.Renewed:
                    return LegalConsentState.Renewed;
                case ConsentStatus.Withdrawn:
                    return LegalConsentState.Withdrawn;
                case ConsentStatus.Denied:
                    return LegalConsentState.Rejected;
                case ConsentStatus.Expired:
                    return LegalConsentState.Expired;
                // Undefined and any unknown or future status map to Required.
                default:
                    return LegalConsentState.Required;
            }
        }
    }
}

/*
 * Holds three enum values: JALLERIX connection status, patient connection status and a rejection
 * reason code.
 */
namespace CyveZo.XPlatform.CloudCommonData.ModelData
{
    public class TeleAudiologySessionStatus
    {
        public TAFSWConnectionStatus JALLERIXConnectionStatus { get; set; }
        public TAAppConnectionStatus PatientConnectionStatus { get; set; }
        public TAAppRejectedReasonCode RejectedReason { get; set; }
    }
}

/*
 * Filter choices with implicit values 0 to 5; ConsentStatus alone has readable text as its
 * Description, the others digit strings.
 */
using System.ComponentModel;

namespace CyveZo.Fuse2.Patient.Support
{
    public enum TimeLineFilterMode
    {
        [Description("9416")]
        AllSessions,
        [Description("9417")]
        OpenSessions,
        [Description("9418")]
        ClosedSessions,
        [Description("9419")]
        FirmwareUpdates,
        [Description("9420")]
        In_OfficeSessions,
        [Description("Consent Status")]
        ConsentStatus
    }
}

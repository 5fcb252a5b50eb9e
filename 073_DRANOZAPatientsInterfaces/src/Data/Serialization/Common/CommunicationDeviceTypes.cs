/*
 * Device kinds valued 0, 1, 2, 4 and 8, each with a Description string; NotSet is -1 and has none.
 */
using System.ComponentModel;

namespace DRANOZA.Patients.Interfaces.Data.Serialization.Common
{
    public enum CommunicationDeviceTypes
    {
        [Description("828")]
        Hipro = 0,
        [Description("829")]
        NoahLink = 1,
        [Description("830")]
        SpeedLink = 2,
        [Description("9022")]
        FittingDongle = 4,
        [Description("10337")]
        WebLink = 8,
        NotSet = -1
    }
}

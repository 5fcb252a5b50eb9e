/*
 * Extends HearingInstrumentDataModel with two network address strings and a numeric
 * PlatformVersion.
 */
namespace CyveZo.XPlatform.CloudCommonData
{
    public class HearingInstrumentDataModelFitted : HearingInstrumentDataModel
    {
        public string NetworkAddress { get; set; }
        public string OtherNetworkAddress { get; set; }
        public uint PlatformVersion { get; set; }
    }
}

using CyveZo.Ratatosk.Product;

namespace CyveZo.Algorithm.Dooku2
{
    /// <summary>
    /// テレコイルモデリング設定
    /// </summary>
    [Property("LFCosineWindowFMinTeleCoil", typeof(BandwidthSettings[]), UseEqualForComparison = true, FromConfiguration = true,
        CustomSerializerType = typeof(BandwidthSettingsSerializer), IsShared = true, DefaultValue = "{6kHz:64,7kHz:64,8kHz:64,9kHz:64,10kHz:64}")]
    [Property("LFCosineWindowFMaxTeleCoil", typeof(BandwidthSettings[]), UseEqualForComparison = true, FromConfiguration = true,
        CustomSerializerType = typeof(BandwidthSettingsSerializer), IsShared = true, DefaultValue = "{6kHz:400,7kHz:400,8kHz:400,9kHz:400,10kHz:400}")]
    [Property("HFCosineWindowFMinTeleCoil", typeof(BandwidthSettings[]), UseEqualForComparison = true, FromConfiguration = true,
        CustomSerializerType = typeof(BandwidthSettingsSerializer), IsShared = true, DefaultValue = "{6kHz:7400,7kHz:7812, 8kHz:8600, 9kHz:9600, 10kHz:9800}")]
    [Property("HFCosineWindowFMaxTeleCoil", typeof(BandwidthSettings[]), UseEqualForComparison = true, FromConfiguration = true,
        CustomSerializerType = typeof(BandwidthSettingsSerializer), IsShared = true, DefaultValue = "{6kHz:9000,7kHz:10417, 8kHz:10417, 9kHz:10417, 10kHz:10417}")]
    public class TeleCoilModellerSettings : BlackboardComponent
    {
    }
}

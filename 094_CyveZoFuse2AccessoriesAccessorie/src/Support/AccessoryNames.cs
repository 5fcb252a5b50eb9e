/*
 * String constants give the accessory pages, bars, strips and category views one shared spelling.
 * Code that compares at runtime sees the values, and for AccessoriesCenter and BTBStreamers the
 * value differs from the constant's name.
 */
namespace CyveZo.Fuse2.Accessories.Accessories.Support
{
    public class AccessoryNames
    {
        public const string AccessoriesPage = "AccessoriesPage";
        public const string AccessoryPairingBar = "AccessoryPairingBar";
        public const string AccessoryToolBar = "AccessoryToolBar";
        public const string AccessoryFeaturesStrip = "AccessoryFeaturesStrip";
        public const string AccessoriesCenter ="AccessoryCenter";
        public const string AccessoryFeatures = "AccessoryFeatures";
        public const string TVStreamers = "TVStreamers";
        public const string MultiMiniMicroMics = "MultiMiniMicroMics";
        public const string MobileDevices = "MobileDevices";
        public const string BTBStreamers = "BTBStreaming";
        public const string LegacyAccessoryPairing = "LegacyAccessoryPairing";
    }
}

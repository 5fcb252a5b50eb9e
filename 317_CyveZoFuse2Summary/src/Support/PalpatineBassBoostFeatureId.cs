namespace CyveZo.Fuse2.Summary.Support;

/// <summary>
/// Feature ids for bass boost on streaming.
/// </summary>
public static class PalpatineBassBoostFeatureId
{
    /// <summary>
    /// Full bass boost for streaming accessories
    /// One of the options of HA.StreamingPhoneAdjustment
    /// </summary>
    public const string CodecBassBoostStreamingAccessories = "CodecBassBoostStreamingAccessories";

    /// <summary>
    /// Full bass boost for phone
    /// One of the options of HA.StreamingPhoneAdjustment
    /// </summary>
    public const string CodecBassBoostPhoneAccessories = "CodecBassBoostPhoneAccessories";
}

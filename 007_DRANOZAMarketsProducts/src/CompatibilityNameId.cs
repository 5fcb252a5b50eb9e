/*
 * Holds binaural compatibility outcomes as numeric identifiers stored in const strings, so each
 * referencing assembly embeds these literals when it compiles.
 */
namespace DRANOZA.Markets.Products;

public static class CompatibilityNameId
{
    public const string BinauralCompatible = "2197";
    public const string BinauralIncompatibleWireless = "3512";
    /// <summary>
    /// Shares its value with BinauralIncompatibleFamilyGroup, so comparing a string to either
    /// constant matches both.
    /// </summary>
    public const string BinauralIncompatibleAlgo = "10460";
    public const string BinauralIncompatibleAccessories = "6125";
    public const string BinauralIncompatibleMFI = "7519";
    public const string BinauralIncompatibleCICWireless = "10326";
    public const string BinauralIncompatibleReceiverType = "10902";
    public const string BinauralIncompatibleFamilyGroup = "10460";
    public const string BinauralIncompatibleCROSTransmitters = "11144";
    public const string BinauralIncompatibleTooltip = "9355";
    public const string BinauralIncompatibleBimodal = "11403";
}

namespace CyveZo.Ratatosk.Communication.Accessories.Ble
{
    /// <summary>
    /// Whether an update package can update a given accessory, and if not, why.
    /// </summary>
    public enum AccessoryUpdatePackageValidationResult
    {
        ValidUpdate,
        OlderOrEqualVersion,
        IncompatibleAlgoPackage,
        IncompatibleHardwarePlatform
    }
}

namespace CyveZo.Ratatosk.Communication.Advertisement.ModelParsers.Accessory
{
    /// <summary>
    /// The role an accessory states in the low two bits of its service data.
    /// </summary>
    public enum AccessoryRole : byte
    {
        Unknown = 0
    }
}

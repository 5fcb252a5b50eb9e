namespace CyveZo.Ratatosk
{
    /// <summary>
    /// Byte-sized; only 1 is named, so 0 has no name.
    /// </summary>
    public enum DfuTypes : byte
    {
        FullFirmwareUpdate = 1
    }
}

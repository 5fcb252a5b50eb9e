namespace CyveZo.Ratatosk
{
    /// <summary>
    /// Byte-sized; 0 has no name.
    /// </summary>
    public enum DfuTypes : byte
    {
        FullFirmwareUpdate = 1,

        Enhanced = 2
    }
}

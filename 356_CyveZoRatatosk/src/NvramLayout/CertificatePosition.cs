namespace CyveZo.Ratatosk.NvramLayout
{
    /// <summary>
    /// Where a certified firmware item keeps its certificate: before or after the firmware.
    /// </summary>
    public enum CertificatePosition
    {
        Prepend,
        Append,
    }
}

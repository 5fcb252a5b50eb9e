namespace CyveZo.Fuse3.Shared.Common
{
    /// <summary>
    /// NothingConnected is 0, so it is the value of an unset field.
    /// </summary>
    public enum AccessoryUpdateState
    {
        NothingConnected,
        UpToDate,
        UpdateAvailable,
        Downgrade,              // HI firmware downgrade
        Corrupted,              // HI firmware corrupted 
        TooNew
    }
}

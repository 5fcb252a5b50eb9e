namespace CyveZo.Fuse.DeviceManager.UI.Common
{
    /// <summary>
    /// Marks a setting as coming from the source or the target device in a settings transfer.
    /// </summary>
    public enum SettingOrigin { Source,Target }
}

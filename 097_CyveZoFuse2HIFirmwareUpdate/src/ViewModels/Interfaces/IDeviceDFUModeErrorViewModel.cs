namespace CyveZo.Fuse2.HIFirmwareUpdate.ViewModels.Interfaces
{
    /// <summary>
    /// View model of the DeviceDFUModeErrorView; the view takes it as its data context.
    /// </summary>
    public interface IDeviceDFUModeErrorViewModel
    {
    }
}

namespace CyveZo.Fuse2.HIFirmwareUpdate.ViewModels.Interfaces
{
    /// <summary>
    /// View model of the HIFirmwareUpdateView; the view takes it as its data context.
    /// </summary>
    public interface IHIFirmwareUpdateViewModel
    {
    }
}

namespace CyveZo.Fuse2.Reconfiguration.ViewModels.Interfaces
{
    /// <summary>
    /// View model of the DFSCalibrationView; the view takes it as its data context.
    /// </summary>
    public interface IDFSCalibrationViewModel
    {
    }
}

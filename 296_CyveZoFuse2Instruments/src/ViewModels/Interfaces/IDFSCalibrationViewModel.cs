namespace CyveZo.Fuse2.Instruments.ViewModels.Interfaces
{
    /// <summary>
    /// View model of the instruments' DFSCalibrationView; the view takes it as its data context.
    /// </summary>
    public interface IDFSCalibrationViewModel
    {
    }
}

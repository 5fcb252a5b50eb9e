namespace CyveZo.Fuse2.Reconfiguration.ViewModels.Interfaces
{
    /// <summary>
    /// View model of the ReconfigureSelectionView; the view takes it as its data context.
    /// </summary>
    public interface IReconfigureSelectionViewModel
    {
    }
}

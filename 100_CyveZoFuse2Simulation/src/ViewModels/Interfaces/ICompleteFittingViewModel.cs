namespace CyveZo.Fuse2.Simulation.ViewModels.Interfaces
{
    /// <summary>
    /// View model of the CompleteFittingView; the view takes it as its data context.
    /// </summary>
    public interface ICompleteFittingViewModel
    {
    }
}

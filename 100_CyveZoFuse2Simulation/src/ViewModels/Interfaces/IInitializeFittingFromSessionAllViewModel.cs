namespace CyveZo.Fuse2.Simulation.ViewModels.Interfaces
{
    /// <summary>
    /// View model of the InitializeFittingFromSessionAllView; the view takes it as its data context.
    /// </summary>
    public interface IInitializeFittingFromSessionAllViewModel
    {
    }
}

namespace CyveZo.Fuse2.Simulation.ViewModels.Interfaces
{
    /// <summary>
    /// View model of the SimulationCompletedView; the view takes it as its data context.
    /// </summary>
    public interface ISimulationCompletedViewModel
    {
    }
}

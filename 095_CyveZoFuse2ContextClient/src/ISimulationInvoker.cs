namespace CyveZo.Fuse2.ContextClient;

/// <summary>
/// Contract for simulation and for changing the fitting type.
/// </summary>
public interface ISimulationInvoker
{
    /// <summary>
    /// Activates the simulation screen with the given products
    /// </summary>
    /// <param name="leftProduct">Product for the left side</param>
    /// <param name="rightProduct">Product for the right side</param>
    Task BeginSimulation<TProduct>(TProduct leftProduct, TProduct rightProduct);

    /// <summary>
    /// Request change of fitting type.
    ///
    /// Behavior based on fitting type of session:
    ///
    /// New instruments -> new fitting
    /// Selected from NF -> replacement
    /// Selected from R+ -> replacement/simulation
    /// Synchrone/ASync -> existing instruments fitting
    /// Simulation/Insitu -> from NF -> default replacement Continue / cancel, from R+ -> replacement/simulation
    ///
    /// In all cases, isRequestedFromMenu = true.
    /// </summary>
    /// <param name="isRequestedFromMenu">
    /// Determines if the change fit type option has been selected from the pipeline menu.
    /// Used by the legacy to emulate some legacy behaviors.
    /// </param>
    Task BeginChangeFittingType(bool isRequestedFromMenu);
}

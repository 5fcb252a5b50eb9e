using CyveZo.Fuse.Common;

namespace CyveZo.Fuse.Domain
{
    /// <summary>
    /// Interface to provide host level control of REM.
    /// </summary>
    public interface IRemHost
    {
        /// <summary>
        /// Indicates whether VPTA is available on the target machine (regardless of driver).
        /// 
        /// Useful when you want to know whether to offer remote speechmap as an option in the client.
        /// </summary>
        /// <returns>true if REM is available, false otherwise.</returns>
        bool IsRemAvailable();

        /// <summary>
        /// Indicates whether the VA driver is available for VPTA.
        /// </summary>
        /// <param name="driver">The driver requested.</param>
        /// <returns>True if the driver is available.</returns>
        bool IsRemAvailable(RemDriverType driver);

        /// <summary>
        /// Starts the VPTA module.
        /// </summary>
        /// <param name="DriverId">The driver id to use (from POCs).</param>
        /// <returns>True on success.</returns>
        bool StartRemModule(RemDriverType DriverId, EarSide side, int left, int top, int right, int bottom);

        /// <summary>
        /// Stops the VPTA Module.
        /// </summary>
        /// <returns></returns>
        bool StopRemModule();

        /// <summary>
        /// Saves the latest measured rem curves for the given side.
        /// </summary>
        /// <param name="REMCurves">The curves to save.</param>
        /// <param name="Side">The ear side these curves belong to.</param>
        /// <param name="ModuleId">The module ID where the rem curve was taken from</param>
        /// <returns>True on success.</returns>
        bool SaveRemAction(CurveCollection REMCurves, EarSide Side, int ModuleId);

        /// <summary>
        /// Saves all REM curve data
        /// in the VPTA module.
        /// </summary>
        /// <returns>True on success.</returns>
        bool SaveRemData();

        /// <summary>
        /// Gets the generic client control object from Ratatosk.
        /// 
        /// Casting must be done by caller.
        /// </summary>
        /// <typeparam name="T">The interface type to retrieve.</typeparam>
        /// <returns>The control, or null on fail.</returns>
        T GetClientControl<T>() where T : class;

        /// <summary>
        /// Get a RemDriverType from a client-supplied driver id string.
        ///
        /// Most REM APIs predicate on RemDriverType, but clients in general ask for their appropriate REM interface object per driver using string ids.
        ///
        /// The reason for this subtlety is that well established clients relied on t-gui ids being available for casting client interfaces at a time when Fuse was not typing drivers.
        /// </summary>
        /// <param name="driverId"></param>
        /// <returns></returns>
        RemDriverType GetRemDriver(string driverId);
    }
}

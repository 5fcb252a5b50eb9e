using CyveZo.Fuse.Common;

namespace CyveZo.Fuse.FrameWorkController.Interfaces
{
    /// <summary>
    /// Deals with business logic tasks for initial fit, simulation and deal breaker handling.
    /// </summary>
    public interface IFrameWorkController
    {
        /// <summary>
        /// Simulates the specified right product.
        /// </summary>
        /// <param name="rightProduct">The right product.</param>
        /// <param name="leftProduct">The left product.</param>
        /// <param name="forcedSide">To force a different side, use this otherwise keep the default value</param>
        void Simulate(CyveZo.Fuse.DomainSupport.Product rightProduct, CyveZo.Fuse.DomainSupport.Product leftProduct, EarSide forcedSide = EarSide.NONE);

        /// <summary>
        /// Simulates the specified right device.
        /// </summary>
        /// <param name="rightDevice">The right device.</param>
        /// <param name="leftDevice">The left device.</param>
        /// <param name="forcedSide">To force a different side, use this otherwise keep the default value</param>
        void Simulate(DetectedDeviceInformation? rightDevice, DetectedDeviceInformation? leftDevice, EarSide forcedSide = EarSide.NONE);

        /// <summary>
        /// Does the ignore device update.
        /// </summary>
        void PerformIgnoreDeviceUpdate();

        /// <summary>
        /// Does the initial fit.
        /// </summary>
        /// <param name="side">The side.</param>
        void PerformInitialFit(EarSide side);

        /// <summary>
        /// Does the adjust programs to client fitting mode changes.
        /// </summary>
        void DoAdjustProgramsforClientFittingModeChanges();

        /// <summary>
        /// Does the adjust programs to environment changes.
        /// </summary>
        void DoAdjustProgramsforFrequentEnvironmentChanges();

        /// <summary>
        /// Replaces the active product on one side and fits it, reporting progress from 5 to 100;
        /// progressMsg, when given, replaces the default text.
        /// </summary>
        void SetActiveProductsInSession(EarSide side, CyveZo.Fuse.DomainSupport.Product product, string progressMsg = null);

        /// <summary>
        /// Occurs when simulate is completed.
        /// </summary>
        event FuseWorkerCompletedEventHandler SimulateCompletedHandler;

        /// <summary>
        /// Occurs when initial fit is completed.
        /// </summary>
        event FuseWorkerCompletedEventHandler InitialFitCompletedHandler;

        /// <summary>
        /// Occurs when ignore device update is completed.
        /// </summary>
        event FuseWorkerCompletedEventHandler IgnoreDeviceUpdateCompletedHandler;

    }
}

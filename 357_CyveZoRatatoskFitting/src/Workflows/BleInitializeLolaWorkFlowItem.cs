/*
 * Initializes the Lola service for each side whose network node exists and is not offline, in one
 * pass through ExecuteActions. The BLE device must implement ILolaEnabledDeviceExtension, or the
 * cast throws InvalidCastException.
 */
using CyveZo.Ratatosk.Communication;
using CyveZo.Ratatosk.Fitting.Workflows;
using CyveZo.Ratatosk.Fittingt.Workflows;
using CyveZo.XPlatform.Ble.Contracts;

namespace CyveZo.Ratatosk.Fitting.Workflows
{
    /// <summary>
    /// The BLE InitializeLolaWorkFlowItem calls LolaInit on the hearing-instrument 
    /// after the connection has been established.
    /// </summary>
    internal class BleInitializeLolaWorkFlowItem : BleConnectWorkFlowItemBase
    {
        public BleInitializeLolaWorkFlowItem(FittingSession session) : base(session)
        {
            ExecutionType = WorkFlowExecutionTypes.Sequential | WorkFlowExecutionTypes.Synchronous | WorkFlowExecutionTypes.Binaural;
        }

        protected override void InnerExecute()
        {
            ExecuteActions(GetActions(ShouldInitializeLolaService, InitializeLolaService), true);
        }

        private bool ShouldInitializeLolaService(Side side)
        {
            var node = FittingSession.GetFittingNetworkNode(side);
            return node != null && !node.IsOffline;
        }
         
        private void InitializeLolaService(Side side)
        {
            var node = FittingSession.GetFittingNetworkNode(side);
            // Repeats the ShouldInitializeLolaService check, so a direct call for a missing or
            // offline side does nothing.
            if (node != null && !node.IsOffline)
            {
                ((ILolaEnabledDeviceExtension)BleDevice).InitializeLola(side);
            }
        }
    
    }
}

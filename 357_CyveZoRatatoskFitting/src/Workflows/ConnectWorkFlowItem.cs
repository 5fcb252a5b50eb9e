using CyveZo.Ratatosk.Communication;
using CyveZo.Ratatosk.Product;

namespace CyveZo.Ratatosk.Fitting.Workflows
{
    /// <summary>
    /// The ConnectFittingModeWorkFlow prepares the fitting session for fitting. The inheriting workflow item <see cref="BleFittingModeWorkFlowItem"/> handles the BLE equivalent.
    /// </summary>
    public abstract class ConnectWorkFlowItem : WorkFlowItem
    {
        protected FittingSessionOptions Options => FittingSession.Options;
        
        protected ConnectWorkFlowItem(FittingSession session) : base(session)
        {
        }

        /// <summary>
        /// A creator method in Options fully replaces the default creation, including the mode
        /// assignment below.
        /// </summary>
        protected HearingInstrument CreateInstrument(FittingNetworkNode node)
        {
            if (Options.CreatorMethod != null)
                return Options.CreatorMethod(node);
            var hi = HearingInstrument.CreateHearingInstrument(node);
            hi.Mode = node.IsOffline ? HearingInstrumentMode.Offline : HearingInstrumentMode.Online;
            return hi;
        }


        /// <summary>
        /// Does nothing when the instrument or the node is null, or when the layout has no
        /// MiniIdentification item.
        /// </summary>
        protected void UpdateHIPairingInfo(HearingInstrument hi, FittingNetworkNode node)
        {
            if (hi == null || node == null)
                return;

            // Update for personal/other pairing status
            if (hi.StorageLayout.MiniIdentificationItem != null)
                hi.StorageLayout.MiniIdentificationItem.UpdateFrom(node);
        }

    }
}

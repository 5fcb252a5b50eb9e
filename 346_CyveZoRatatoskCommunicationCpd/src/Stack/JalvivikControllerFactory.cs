/*
 * Customises the controller factory for the Jalvivik device. It hands all five dependencies
 * unchanged to ControllerFactory and overrides only how GATT entity factories are produced,
 * returning JalvivikGattEntityFactory for them. Everything else is inherited from the base
 * factory.
 */
using CyveZo.Nibelung.ATT;
using CyveZo.Nibelung.Communication;
using CyveZo.Nibelung.Communication.Base;
using CyveZo.Nibelung.Communication.Base.ATT;
using CyveZo.Nibelung.Communication.Base.L2CAP;
using CyveZo.Nibelung.Core.Domain;
using CyveZo.Nibelung.GATT;
using CyveZo.Nibelung.L2CAP.Signalling;
using CyveZo.Nibelung.SMP;
using CyveZo.Ratatosk.Communication.Cpd.Stack.GATT;

namespace CyveZo.Ratatosk.Communication.Cpd.Stack
{
    /// <summary>
    /// Declared internal, so only code in this assembly can create it.
    /// </summary>
    internal class JalvivikControllerFactory : ControllerFactory
    {
        /// <summary>
        /// Stores nothing itself, because every argument goes straight to the base constructor.
        /// </summary>
        public JalvivikControllerFactory(
            IConnectionList connectionList, 
            ISecurityManager securityManager, 
            IDynamicChannelDispatcher dynamicChannelDispatcher, 
            IL2CapLayer l2CapLayer, 
            IAttLayer attLayer) : 
            base(connectionList, securityManager, dynamicChannelDispatcher, l2CapLayer, attLayer)
        {
        }

        /// <summary>
        /// A new JalvivikGattEntityFactory is built for each call over the given ATT controller, so
        /// entities use the device-specific model.
        /// </summary>
        protected override IGattEntityFactory GetEntityFactory(ConnectionHandle connectionHandle, IAttController attController) =>
            new JalvivikGattEntityFactory(attController);
    }
}

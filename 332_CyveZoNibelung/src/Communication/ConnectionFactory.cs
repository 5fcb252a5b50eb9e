/*
 * Builds Connection objects, handing each one the controller factory given at construction and the
 * HCI layer stored by SetHciLayer. SetHciLayer must be called before CreateConnection, because
 * Connection's constructor throws ArgumentNullException for a null HCI layer.
 */
using NLog;
using System;
using CyveZo.Nibelung.Communication.Base;
using CyveZo.Nibelung.Core.Domain;
using CyveZo.Nibelung.HCI;

namespace CyveZo.Nibelung.Communication
{
    public class ConnectionFactory : IConnectionFactory
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        protected IControllerFactory ControllerFactory { get; }

        protected IHciLayer HciLayer { get; private set; }


        public ConnectionFactory(IControllerFactory controllerFactory)
        {
            ControllerFactory = controllerFactory ?? throw new ArgumentNullException(nameof(controllerFactory));

            Logger.Debug("Instantiating {0}()", GetType().Name);
        }

        //
        // IConnectionFactory interface
        //

        public virtual IConnection CreateConnection(ConnectionHandle connectionHandle, global::Nibelung.Domain.Address address, bool isHighPriority)
        {
            // Each call returns a new instance; this factory keeps no reference to the connections
            // it creates.
            return new Connection(connectionHandle, address, isHighPriority, HciLayer, ControllerFactory);
        }


        internal void SetHciLayer(IHciLayer hciLayer)
        {
            HciLayer = hciLayer ?? throw new ArgumentNullException(nameof(hciLayer));
        }
    }
}

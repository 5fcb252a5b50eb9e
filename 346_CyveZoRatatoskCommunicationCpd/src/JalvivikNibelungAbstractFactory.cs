/*
 * Builds a dependency container for one device, in which the Jalvivik ATT layer, HCI layer, host
 * controller, event manager and controller factory take the place of the defaults. The constructor
 * is protected, so the static Create overloads are the entry point. The base constructor creates
 * Container, then this constructor registers the factory itself and the replacement types. The
 * typed properties resolve from that container on each access, so they return whatever the
 * registrations give, not a cached value.
 */
using System;
using CyveZo.Nibelung;
using CyveZo.Nibelung.Communication;
using CyveZo.Nibelung.Communication.Base;
using CyveZo.Nibelung.Core;
using CyveZo.Nibelung.HCI.Manager.Event;
using CyveZo.Ratatosk.Communication.Cpd.Stack;

namespace CyveZo.Ratatosk.Communication.Cpd
{
    /// <summary>
    /// Abstract factory that swaps the default ATT, HCI, host controller, event manager and
    /// controller factory for the Jalvivik versions through the base container.
    /// </summary>
    public class JalvivikNibelungAbstractFactory : NibelungAbstractFactory, IJalvivikNibelungAbstractFactory, INibelungAbstractFactory, IDisposable
    {
        private static readonly NLog.Logger Logger = NLog.LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Virtual so a subclass can supply the controller another way. The default resolves
        /// IJalvivikBleHostController from the container on every read.
        /// </summary>
        public virtual IJalvivikBleHostController Controller
        {
            [System.Diagnostics.DebuggerStepThrough]
            get
            {
                return base.Container.Get<IJalvivikBleHostController>();
            }
        }
        public IJalvivikAttLayer AttLayer
        {
            get
            {
                return base.Container.Get<IJalvivikAttLayer>();
            }
        }
        public IJalvivikHciLayer HciLayer
        {
            [System.Diagnostics.DebuggerStepThrough]
            get
            {
                return base.Container.Get<IJalvivikHciLayer>();
            }
        }

        /// <summary>
        /// Registration only happens after the base constructor has finished. So Container already
        /// exists here, and these registrations are made on top of whatever the base set up.
        /// </summary>
        protected JalvivikNibelungAbstractFactory(CyveZo.Nibelung.Core.Device.IDevice device, bool disposeDevice, NibelungOptions options)
            : base(device, disposeDevice, options)
        {
            ApiLoggingHelpers.LogLifetimeApiCall(Logger, "JalvivikNibelungAbstractFactory()");
            // The factory is registered as an existing instance, so anything resolving
            // INibelungAbstractFactory or the concrete type gets this same object.
            base.Container.RegisterInstances(this, false, false, typeof(INibelungAbstractFactory), typeof(JalvivikNibelungAbstractFactory));
            // Each concrete layer is registered under the base interface and the Jalvivik interface
            // together, so base code asking for IAttLayer and Jalvivik code asking for IJalvivikAttLayer get
            // the same registration.
            base.Container.RegisterTypes<JalvivikAttLayer>(true, typeof(CyveZo.Nibelung.ATT.IAttLayer), typeof(IJalvivikAttLayer));
            base.Container.RegisterTypes<JalvivikHciLayer>(true, typeof(CyveZo.Nibelung.HCI.IHciLayer), typeof(IJalvivikHciLayer));
            base.Container.RegisterTypes<JalvivikBleHostController>(true, typeof(CyveZo.Nibelung.Communication.IBleHostController), typeof(IJalvivikBleHostController));
            // These three are registered under a single interface each. ConnectionFactory is
            // registered here even though it is not a Jalvivik type.
            base.Container.RegisterType<IEventManager, JalvivikEventManager>(true);
            base.Container.RegisterType<IConnectionFactory, ConnectionFactory>(true);
            base.Container.RegisterType<IControllerFactory, JalvivikControllerFactory>(true);
        }

        /// <summary>
        /// Passes null options. Unlike GNCPDNibelungFactory.GetNibelungFactory, this path does not
        /// require options.
        /// </summary>
        public static IJalvivikNibelungAbstractFactory Create(CyveZo.Nibelung.Core.Device.IDevice device, bool disposeDevice)
        {
            return Create(device, disposeDevice, null);
        }

        public static IJalvivikNibelungAbstractFactory Create(CyveZo.Nibelung.Core.Device.IDevice device, bool disposeDevice, NibelungOptions options)
        {
            return new JalvivikNibelungAbstractFactory(device, disposeDevice, options);
        }

        /// <summary>
        /// Adds no cleanup of its own and only forwards to the base disposal.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }
    }
}

using System;
using CyveZo.Nibelung.ATT;
using CyveZo.Nibelung.Communication;
using CyveZo.Nibelung.Communication.AFH;
using CyveZo.Nibelung.Communication.Base;
using CyveZo.Nibelung.Communication.Base.GATT;
using CyveZo.Nibelung.Communication.Base.L2CAP;
using CyveZo.Nibelung.Communication.IoC;
using CyveZo.Nibelung.Core;
using CyveZo.Nibelung.Core.Device;
using CyveZo.Nibelung.GAP;
using CyveZo.Nibelung.HCI;
using CyveZo.Nibelung.HCI.Manager.Event;
using CyveZo.Nibelung.HCI.Manager.LoadBalancer;
using CyveZo.Nibelung.L2CAP.Signalling;
using CyveZo.Nibelung.NoahLink;
using CyveZo.Nibelung.SMP;

namespace CyveZo.Nibelung
{
    /// <summary>
    /// Gives access to the layers, managers and settings of one device connection, and starts the
    /// service.
    /// </summary>
    public interface INibelungAbstractFactory : IDisposable
    {
        /// <summary>
        /// Gets the current NibelungOptions instance.
        /// </summary>
        NibelungOptions Options { get; }

        /// <summary>
        /// Gets the current IoC container.
        /// </summary>
        IContainer Container { get; }

        /// <summary>
        /// Gets the device this instance communicates with.
        /// </summary>
        IDevice Device { get; }

        /// <summary>
        /// Gets the BleHostController implementation.
        /// </summary>
        IBleHostController Controller { get; }

        /// <summary>
        /// Gets the SecurityManager implementation instance.
        /// </summary>
        ISecurityManager SecurityManager { get; }

        /// <summary>
        /// Type is fully qualified with its namespace.
        /// </summary>
        L2CAP.Signalling.IL2CapSignalling L2CapSignalling { get; }

        /// <summary>
        /// Gets the IGapLayer implementation instance.
        /// </summary>
        IGapLayer GapLayer { get; }

        /// <summary>
        /// Gets the IHciLayer implementation instance.
        /// </summary>
        IHciLayer HciLayer { get; }

        /// <summary>
        /// Gets the IAttLayer implementation instance.
        /// </summary>
        IAttLayer AttLayer { get; }
        IL2CapLayer L2CapLayer { get; }
        /// <summary>
        /// Receives channel-quality reports and updates the controller's channel map.
        /// </summary>
        IAdaptiveFrequencyHoppingManager AdaptiveFrequencyHoppingManager { get; }
        IConnectionList ConnectionList { get; }

        /// <summary>
        /// Gets the PerfCounterHelper implementation.
        /// </summary>
        IPerfCounterHelper PerfCounterHelper { get;}

        /// <summary>
        /// Gets the IAirLinkBusManager implementation instance.
        /// </summary>
        IAirLinkBusManager AirLinkBusManager { get; }

        /// <summary>
        /// Gets the EventManager implementation instance.
        /// </summary>
        IEventManager EventManager { get; }

        /// <summary>
        /// Gets the IGattServer implementation instance.
        /// </summary>
        IGattServer GattServer { get; }

        /// <summary>
        /// Starts PerformanceCounters.
        /// </summary>
        /// <returns>True if PerformanceCounters could be started, false otherwise.</returns>
        bool StartPerformanceCounters();

        /// <summary>
        /// Sets the algorithm the LoadBalancer(s) should use to allocate buffers.
        /// </summary>
        /// <param name="bufferAllocationStrategy">An IBufferAllocationStrategy instance.</param>
        void SetBufferAllocationStrategy(IBufferAllocationStrategy bufferAllocationStrategy);

        /// <summary>
        /// Starts the Nibelung service. The method returns when the service has started.
        /// </summary>
        void Start();
    }
}

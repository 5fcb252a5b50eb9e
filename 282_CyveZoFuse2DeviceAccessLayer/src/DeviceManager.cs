using CyveZo.Fuse2.DeviceAccessLayer.Interfaces;
using CyveZo.Fuse3.Configuration.Interfaces;
using CyveZo.Ratatosk;
using CyveZo.Ratatosk.Communication;
using CyveZo.Ratatosk.Fitting;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;

namespace CyveZo.Fuse2.DeviceAccessLayer
{
    /// <summary>
    /// Owns the device fitting session and one instance of each device handler. A handler is
    /// created, and initialized, the first time it is asked for, by its contract or its class.
    /// </summary>
    public class DeviceManager : IDeviceManager
    {
        private readonly Dictionary<Type, IDeviceHandler> _Handlers = new Dictionary<Type, IDeviceHandler>();
        private readonly object _HandlersLock = new object();

        public DeviceManager(IConfigMan configMan)
        {
            ConfigMan = configMan;
            DeviceFittingSession = new DeviceFittingSession();
        }

        internal IConfigMan ConfigMan { get; }

        internal DeviceFittingSession DeviceFittingSession { get; private set; }

        internal FittingSession FittingSession => DeviceFittingSession?.FittingSession;

        internal string TelririaPeerId { get; private set; }

        internal bool IsTelririaPeerIdGenerated { get; private set; }

        public DeviceInterfaceType Get<DeviceInterfaceType>() where DeviceInterfaceType : IDeviceHandler
        {
            Type handlerType = typeof(DeviceManager).Assembly.GetTypes()
                .FirstOrDefault(t => t.IsClass && !t.IsAbstract && typeof(DeviceInterfaceType).IsAssignableFrom(t));
            return handlerType == null ? default : (DeviceInterfaceType)GetHandler(handlerType);
        }

        /// <summary>
        /// Creates every device handler of this layer.
        /// </summary>
        public void Initialize()
        {
            foreach (Type handlerType in typeof(DeviceManager).Assembly.GetTypes().Where(t => t.IsClass && !t.IsAbstract && typeof(IDeviceHandler).IsAssignableFrom(t)))
                GetHandler(handlerType);
        }

        public void ResetAll()
        {
            List<IDeviceHandler> handlers;
            lock (_HandlersLock)
            {
                handlers = _Handlers.Values.ToList();
                _Handlers.Clear();
            }

            foreach (IDeviceHandler handler in handlers)
                (handler as IDisposable)?.Dispose();
        }

        public void SetTelririaValues(string peerId, bool isGenerated)
        {
            TelririaPeerId = peerId;
            IsTelririaPeerIdGenerated = isGenerated;
        }

        /// <summary>
        /// Takes the communicator chosen outside this layer and the instruments' nodes into the
        /// fitting session.
        /// </summary>
        public async Task SetDeviceAccessValues(object deviceCommunicator, object leftNode, object rightNode)
        {
            await DeviceFittingSession.SetDeviceCommunicatorValues(deviceCommunicator).ConfigureAwait(false);
            if (leftNode is FittingNetworkNode left)
                FittingSession.LeftNode = left;
            if (rightNode is FittingNetworkNode right)
                FittingSession.RightNode = right;
        }

        public void SetFittingSession(object fittingSession)
        {
            if (fittingSession is FittingSession session)
            {
                DeviceFittingSession.FittingSession = session;
                DeviceTask.SetFittingSession(session);
            }
        }

        public void Dispose()
        {
            ResetAll();
            DeviceFittingSession?.Dispose();
            DeviceFittingSession = null;
        }

        private IDeviceHandler GetHandler(Type handlerType)
        {
            IDeviceHandler handler;
            lock (_HandlersLock)
            {
                if (_Handlers.TryGetValue(handlerType, out handler))
                    return handler;

                // Handlers take this manager, and some the configuration, in their constructor.
                ConstructorInfo constructor = handlerType.GetConstructors(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                    .OrderByDescending(c => c.GetParameters().Length)
                    .First(c => c.GetParameters().All(p => p.ParameterType.IsInstanceOfType(this) || p.ParameterType == typeof(IConfigMan)));
                object[] arguments = constructor.GetParameters().Select(p => p.ParameterType == typeof(IConfigMan) ? ConfigMan : (object)this).ToArray();
                handler = (IDeviceHandler)constructor.Invoke(arguments);
                _Handlers[handlerType] = handler;
            }

            handler.Initialize();
            return handler;
        }
    }
}

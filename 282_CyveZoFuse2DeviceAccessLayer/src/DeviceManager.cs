using CyveZo.Fuse2.DeviceAccessLayer.Interfaces;
using CyveZo.Fuse3.Configuration.Interfaces;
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
    public partial class DeviceManager : IDeviceManager
    {
        // The handler classes of this layer, found once.
        private static readonly Type[] HandlerTypes = typeof(DeviceManager).Assembly.GetTypes()
            .Where(t => t.IsClass && !t.IsAbstract && typeof(IDeviceHandler).IsAssignableFrom(t)).ToArray();
        private readonly Dictionary<Type, IDeviceHandler> _Handlers = new Dictionary<Type, IDeviceHandler>();
        private readonly object _HandlersLock = new object();

        public DeviceManager(IConfigMan configMan)
        {
            ConfigMan = configMan;
            CreateFittingSession();
        }

        internal IConfigMan ConfigMan { get; }

        internal string TelririaPeerId { get; private set; }

        internal bool IsTelririaPeerIdGenerated { get; private set; }

        public DeviceInterfaceType Get<DeviceInterfaceType>() where DeviceInterfaceType : IDeviceHandler
        {
            Type handlerType = HandlerTypes.FirstOrDefault(t => typeof(DeviceInterfaceType).IsAssignableFrom(t));
            return handlerType == null ? default : (DeviceInterfaceType)GetHandler(handlerType);
        }

        /// <summary>
        /// Creates every device handler of this layer.
        /// </summary>
        public void Initialize()
        {
            foreach (Type handlerType in HandlerTypes)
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
        public Task SetDeviceAccessValues(object deviceCommunicator, object leftNode, object rightNode)
        {
            Task setting = Task.CompletedTask;
            SetDeviceAccess(deviceCommunicator, leftNode, rightNode, ref setting);
            return setting;
        }

        public void SetFittingSession(object fittingSession)
        {
            UseFittingSession(fittingSession);
        }

        public void Dispose()
        {
            ResetAll();
            DisposeFittingSession();
        }

        // DeviceManager.FittingSession.cs implements these with DeviceFittingSession and its
        // communicators.
        partial void CreateFittingSession();

        partial void SetDeviceAccess(object deviceCommunicator, object leftNode, object rightNode, ref Task setting);

        partial void UseFittingSession(object fittingSession);

        partial void DisposeFittingSession();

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

/*
 * Builds and caches protocol controllers for each connection. Entries are keyed by interface name
 * and connection handle and guarded by a single lock. Some controllers are built from others: SMP
 * takes the HCI controller, GATT takes ATT, and GAP takes both ATT and GATT, so the dependencies
 * come from the same cache. SetHciLayer must be called before any lookup. It also subscribes to
 * the HCI layer's connection-removed event, which removes and disposes every controller of that
 * handle. Dispose detaches from that event and disposes all cached controllers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CyveZo.Nibelung.ATT;
using CyveZo.Nibelung.Communication.Base;
using CyveZo.Nibelung.Communication.Base.ATT;
using CyveZo.Nibelung.Communication.Base.GAP;
using CyveZo.Nibelung.Communication.Base.GATT;
using CyveZo.Nibelung.Communication.Base.HCI;
using CyveZo.Nibelung.Communication.Base.L2CAP;
using CyveZo.Nibelung.Communication.Base.SMP;
using CyveZo.Nibelung.Core.Domain;
using CyveZo.Nibelung.GATT;
using CyveZo.Nibelung.HCI;
using CyveZo.Nibelung.L2CAP.Signalling;
using CyveZo.Nibelung.SMP;
using NLog;

namespace CyveZo.Nibelung.Communication
{
    /// <summary>
    /// This class constructs Instances that implement the interface <see cref="IController"/>.
    /// <para>
    /// A single controller class can implement one or more controller interfaces.
    /// </para>
    /// <para>
    /// Controllers are instantiated when needed and are cached. Cached controllers are automatically disposed when a
    /// connection is removed.
    /// </para>
    /// </summary>
    public class ControllerFactory : IControllerFactory
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Used to look up the connection for a handle before a controller is built.
        /// </summary>
        private readonly IConnectionList _connectionList;
        private readonly ISecurityManager _securityManager;
        private readonly IL2CapLayer _l2CapLayer;
        private readonly IAttLayer _attLayer;
        private readonly IDynamicChannelDispatcher _dynamicChannelDispatcher;

        /// <summary>
        /// Cache of built controllers, keyed as "TypeName@handle|" by GetControllerKey.
        /// </summary>
        private readonly Dictionary<string, IController> _controllers;
        /// <summary>
        /// Guards only the dictionary; controllers are disposed after the lock is released.
        /// </summary>
        private readonly object _controllersLock;

        private IHciLayer _hciLayer;
        /// <summary>
        /// Set by SetL2Cap and passed to each new L2CAP signalling controller.
        /// </summary>
        private IL2CapSignalling _l2CapSignalling;
        

        protected IHciLayer HciLayer
        {
            get => _hciLayer;
            private set
            {
                // The old layer is detached before the new one is attached, so a replaced layer's
                // removals no longer reach this factory.
                if (_hciLayer != null)
                {
                    _hciLayer.OnConnectionRemoved -= HciLayer_OnConnectionRemoved;
                }

                _hciLayer = value;
                _hciLayer.OnConnectionRemoved += HciLayer_OnConnectionRemoved;
            }
        }


        public ControllerFactory(IConnectionList connectionList, ISecurityManager securityManager, IDynamicChannelDispatcher dynamicChannelDispatcher,
            IL2CapLayer l2CapLayer, IAttLayer attLayer)
        {
            _connectionList = connectionList ?? throw new ArgumentNullException(nameof(connectionList));
            _securityManager = securityManager ?? throw new ArgumentNullException(nameof(securityManager));
            _dynamicChannelDispatcher = dynamicChannelDispatcher ?? throw new ArgumentNullException(nameof(dynamicChannelDispatcher));
            _l2CapLayer = l2CapLayer ?? throw new ArgumentNullException(nameof(l2CapLayer));
            _attLayer = attLayer ?? throw new ArgumentNullException(nameof(attLayer));

            _controllersLock = new object();
            _controllers = new Dictionary<string, IController>();

            Logger.Debug("Instantiating {0}()", GetType().Name);
        }


        internal void SetHciLayer(IHciLayer hciLayer)
        {
            HciLayer = hciLayer ?? throw new ArgumentNullException(nameof(hciLayer));
        }


        internal void SetL2Cap(IL2CapSignalling l2CapSignalling)
        {
            _l2CapSignalling = l2CapSignalling ?? throw new ArgumentNullException(nameof(l2CapSignalling));
        }


        /// <summary>
        /// This method constructs or retrieves an Instance that implements the specified Controller type.
        /// </summary>
        /// <typeparam name="T">The type of Controller Instance to retrieve or construct</typeparam>
        /// <param name="connectionHandle">A Connection Handle that identifies the remote device</param>
        /// <returns></returns>
        public virtual T GetController<T>(ConnectionHandle connectionHandle) where T : class, IController
        {
            if (_hciLayer == null)
            {
                throw new InvalidOperationException("Need to set HciLayer first");
            }

            string controllerKey = GetControllerKey<T>(connectionHandle);

            IController controller;
            lock (_controllersLock)
            {
                if (_controllers.TryGetValue(controllerKey, out controller))
                {
                    // The cached object is cast with as, so this returns null if the entry is not
                    // of type T.
                    return controller as T;
                }

                IConnection connection = GetConnection(connectionHandle);

                controller = CreateController<T>(connection);

                _controllers[controllerKey] = controller;
            }

            return (T)controller;
        }

        //
        // IControllerFactory interface
        //

        /// <summary>
        /// This method tries to construct or retrieve an Instance that implements the specified Controller type.
        /// </summary>
        /// <typeparam name="T">The type of Controller Instance to retrieve or construct</typeparam>
        /// <param name="connectionHandle">A Connection Handle that identifies the remote device</param>
        /// <returns>When the specified Controller can be identified and the Connection Handle in question is "valid".
        /// Otherwise, <c>null</c> is returned.
        /// Note that there is no guarantee that the connection is still established, but this is a good indicator.</returns>
        public virtual T GetControllerNoThrow<T>(ConnectionHandle connectionHandle) where T : class, IController
        {
            if (_hciLayer == null)
            {
                throw new InvalidOperationException("Need to set HciLayer first");
            }

            string controllerKey = GetControllerKey<T>(connectionHandle);

            IController controller;
            lock (_controllersLock)
            {
                if (_controllers.TryGetValue(controllerKey, out controller))
                {
                    return controller as T;
                }

                IConnection connection = GetConnectionNoThrow(connectionHandle);

                if (connection == null)
                {
                    // Nothing is cached for an unknown handle, so a later call tries the lookup
                    // again.
                    return default(T);
                }

                controller = CreateController<T>(connection);

                _controllers[controllerKey] = controller;
            }

            return (T)controller;
        }


        /// <summary>
        /// This method removes any constructed controllers for the specified Connection Handle.
        /// </summary>
        /// <param name="connectionHandle"></param>
        public void RemoveControllersByHandle(ConnectionHandle connectionHandle)
        {
            string connectionHandleWildcardKey = GetControllerSuffix(connectionHandle);

            List<IController> controllersToDispose = new List<IController>();
            lock (_controllersLock)
            {
                // Collect all keys that contain the Connection Handle suffix
                List<string> keys = _controllers.Keys.Where(k => k.IndexOf(connectionHandleWildcardKey, StringComparison.Ordinal) != -1).ToList();
                if (keys.Any())
                {
                    // The collect all controllers associated with these keys
                    foreach (string key in keys)
                    {
                        IController controller = _controllers[key];
                        controllersToDispose.Add(controller);
                        _controllers.Remove(key);
                    }
                }
                else
                {
                    Logger.Debug("No keys to remove for Connection Handle {0}", connectionHandle);
                }
            }

            // Dispose all controllers associated
            foreach (IController controller in controllersToDispose)
            {
                DisposeController(controller);
            }
        }


        /// <summary>
        /// This method clears all references to Controllers.
        /// </summary>
        public void RemoveAll()
        {
            List<IController> controllersToDispose;
            lock (_controllersLock)
            {
                controllersToDispose = _controllers.Values.ToList();
                _controllers.Clear();
            }

            // Dispose all controllers
            foreach (IController controller in controllersToDispose)
            {
                DisposeController(controller);
            }
        }


       
        /// <summary>
        /// This is where the actual project-specific work if performed for instantiating the controllers.
        /// </summary>
        /// <typeparam name="T">The type of Controller to instantiate</typeparam>
        /// <param name="connection">The associated <see cref="IConnection"/> instance</param>
        /// <returns>An instance of the requested type</returns>
        protected virtual T CreateController<T>(IConnection connection) where T : class, IController
        {
            if (connection == null)
            {
                throw new ArgumentNullException(nameof(connection));
            }

            if (typeof(T) == typeof(IAttController))
            {
                return new CyveZo.Nibelung.ATT.AttController(connection, _attLayer) as T;
            }

            if (typeof(T) == typeof(IHciController))
            {
                return new CyveZo.Nibelung.HCI.HciController(connection, _hciLayer) as T;
            }

            if (typeof(T) == typeof(IL2CapSignallingController))
            {
                // Receives whatever SetL2Cap stored, which is still null if SetL2Cap has not been
                // called.
                return new CyveZo.Nibelung.L2CAP.Signalling.L2CapSignallingController(connection, _l2CapLayer, _l2CapSignalling, _dynamicChannelDispatcher) as T;
            }

            if (typeof(T) == typeof(ISmpController))
            {
                IHciController hciController = GetController<IHciController>(connection.ConnectionHandle);
                return new CyveZo.Nibelung.SMP.SmpController(connection, hciController, _securityManager) as T;
            }

            if (typeof(T) == typeof(IGattController))
            {
                IAttController attController = GetController<IAttController>(connection.ConnectionHandle);
                IGattEntityFactory entityFactory = GetEntityFactory(connection.ConnectionHandle, attController);
                return new CyveZo.Nibelung.GATT.GattController(connection, attController, entityFactory) as T;
            }

            if (typeof(T) == typeof(IGapController))
            {
                IAttController attController = GetController<IAttController>(connection.ConnectionHandle);
                IGattController gattController = GetController<IGattController>(connection.ConnectionHandle);
                return new CyveZo.Nibelung.GAP.GapController(connection, attController, gattController) as T;
            }

            throw new InvalidOperationException("Unknown controller type: " + typeof(T).Name);
        }


        /// <summary>
        /// Override point for the GATT entity factory; the base version ignores the handle.
        /// </summary>
        protected virtual IGattEntityFactory GetEntityFactory(ConnectionHandle connectionHandle, IAttController attController)
        {
            return new CyveZo.Nibelung.GATT.GattEntityFactory(attController);
        }


       


        /// <summary>
        /// Used by the throwing lookup; logs the failure before throwing InvalidOperationException.
        /// </summary>
        private IConnection GetConnection(ConnectionHandle connectionHandle)
        {
            IConnection connection = _connectionList.TryGetConnection(connectionHandle);
            if (connection == null)
            {
                string errMessage = $"Factory: Cannot find Connection for Connection Handle: {connectionHandle}";
                Logger.Error(errMessage);
                throw new InvalidOperationException(errMessage);
            }
            return connection;
        }


        private IConnection GetConnectionNoThrow(ConnectionHandle connectionHandle)
        {
            return _connectionList.TryGetConnection(connectionHandle);
        }


        /// <summary>
        /// Catches and logs exceptions, so one failing controller does not stop the loops that
        /// dispose the rest.
        /// </summary>
        private static void DisposeController(IController controller)
        {
            try
            {
                controller.Dispose();
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Error disposing controller of type {0} : {1}", controller.GetType().Name, ex.Message);
            }
        }

        

        

        #region Controller Key Names

        //
        // Key format: <TypeName>@<ConnectionHandle>|
        //

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        static string GetControllerKey<T>(ConnectionHandle connectionHandle)
        {
            // For example, IAttController for a handle gives "IAttController@" followed by the
            // handle's string form and "|".
            return typeof(T).Name + GetControllerSuffix(connectionHandle);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        static string GetControllerSuffix(ConnectionHandle connectionHandle)
        {
            return "@" + connectionHandle + "|";
        }

        #endregion

        private void HciLayer_OnConnectionRemoved(object sender, ConnectionRemovedEventArgs e)
        {
            Logger.Debug("OnConnectionRemoved: Removing cached Controller for Connection Handle: {0}", e.ConnectionHandle);
            // The removal event leads straight to disposing the cached controllers for that
            // handle.
            RemoveControllersByHandle(e.ConnectionHandle);
        }


        #region Dispose

        /// <summary>
        /// Detaches from the HCI layer first, so no removal event arrives during cleanup, then
        /// disposes every cached controller. A second call finds the cache empty; Dispose(false)
        /// does nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (_hciLayer != null)
                {
                    _hciLayer.OnConnectionRemoved -= HciLayer_OnConnectionRemoved;
                }

                RemoveAll();
            }
        }


        public void Dispose()
        {
            Dispose(true);
        }

        #endregion
    }
}

/*
 * Represents one link to a remote device, identified by its connection handle. The first request
 * for each controller type goes to the controller factory, and the result is kept in a field.
 * Three controller events are hooked lazily: the first subscription made while connected attaches
 * a throttled forwarder to the matching controller. Every event goes to its subscribers through a
 * per-connection event throttler. State drives IsConnected, which guards controller access and
 * Disconnect. Delivering OnDisconnect disposes the connection afterwards, which clears the other
 * handlers and marks it disconnected so that later controller requests throw.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using CyveZo.Nibelung.Communication.Base;
using CyveZo.Nibelung.Communication.Base.ATT;
using CyveZo.Nibelung.Communication.Base.GAP;
using CyveZo.Nibelung.Communication.Base.GATT;
using CyveZo.Nibelung.Communication.Base.HCI;
using CyveZo.Nibelung.Communication.Base.HCI.Response;
using CyveZo.Nibelung.Communication.Base.L2CAP;
using CyveZo.Nibelung.Communication.Base.SMP;
using CyveZo.Nibelung.Core;
using CyveZo.Nibelung.Core.Domain;
using CyveZo.Nibelung.HCI;
using CyveZo.Nibelung.HCI.Exceptions;
using NLog;

namespace CyveZo.Nibelung.Communication
{
    /// <summary>
    /// This class represents the connection to a remote device.
    /// This class always implements the <see cref="IConnection"/> interface and implements special
    /// so-called internal members that corresponds to members of the interface <see cref="IConnectionEx"/>
    /// that should not be publicly visible.
    /// </summary>
    public class Connection : IConnectionEx
    {
        /// <summary>
        /// Shared by all instances; used for debug traces, handler errors and warnings about use
        /// after disconnect.
        /// </summary>
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Source of the controllers cached in the fields below; each request passes this
        /// connection's handle.
        /// </summary>
        private readonly IControllerFactory _controllerFactory;
        /// <summary>
        /// Created and owned by this connection and disposed in Dispose; every outgoing event is
        /// routed through it.
        /// </summary>
        private readonly IEventThrottler _eventThrottler;

        /// <summary>
        /// Lazily filled caches, one per controller interface, populated by GetController on first
        /// use and never reset here.
        /// </summary>
        private IHciController _hciController;
        private IAttController _attController;
        private IGapController _gapController;
        private IGattController _gattController;
        private ISmpController _smpController;
        private IL2CapSignallingController _il2CapSignallingController;

        /// <summary>
        /// Each flag records that the forwarder for that controller event is attached, so a later
        /// subscriber does not attach it a second time.
        /// </summary>
        bool _interceptConnectionParametersUpdated;
        bool _interceptOnMtuSizeChange;
        bool _interceptOnSecurityRequest;
        bool _disposed;

        /// <summary>
        /// Backing delegates for the custom-accessor events below; Dispose sets them to null.
        /// </summary>
        private event EventHandler<ConnectionUpdatedEventArgs> _onConnectionParametersUpdated;
        private event EventHandler<MtuSizeChangedEventArgs> _onMtuSizeChange;
        private event EventHandler<SecurityRequestEventArgs> _onSecurityRequest;



        /// <summary>
        /// Used by Disconnect to send the disconnect request for this handle.
        /// </summary>
        protected IHciLayer HciLayer { get; }

        /// <summary>
        /// Also changed by Disconnect, FireOnDisconnect, Dispose and
        /// IConnectionEx.SetConnectionState.
        /// </summary>
        public ConnectionState State { get; internal set; }

        // Implements the method in interface IConnectionEx with the same signature
        [EditorBrowsable(EditorBrowsableState.Never)]
        ConnectionState IConnectionEx.SetConnectionState(ConnectionState state)
        {
            // The previous state is returned so the caller can see the transition it caused.
            ConnectionState oldState = State;
            State = state;
            return oldState;
        }




        #region Events



        // Is publically visible because it is part of IConnectionEx
        public event EventHandler<OnL2CapSignallingEventArgs> OnL2CapSignalling;


        /// <summary>
        /// Delivered by Throttle_OnDisconnect, which disposes the connection once the subscribers
        /// have run.
        /// </summary>
        public event EventHandler<OnDisconnectEventArgs> OnDisconnect;


        public event EventHandler<ConnectionUpdatedEventArgs> OnConnectionParametersUpdated
        {
            add
            {
                // The hook is made only while connected, because GetController throws when
                // disconnected; while not connected the handler is stored and the flag stays
                // false, so a later subscription made while connected attaches the forwarder.
                if (!_interceptConnectionParametersUpdated && IsConnected)
                {
                    GetController<IHciController>().OnConnectionParametersUpdated += Throttle_OnConnectionParametersUpdated;
                    _interceptConnectionParametersUpdated = true;
                }

                // The subscriber is stored whether or not the controller hook was made.
                _onConnectionParametersUpdated += value;
            }
            remove
            {
                _onConnectionParametersUpdated -= value;
            }
        }


        public event EventHandler<MtuSizeChangedEventArgs> OnMtuSizeChange
        {
            add
            {
                if (!_interceptOnMtuSizeChange && IsConnected)
                {
                    // Same lazy one-time hook as for connection parameter updates, here on the ATT
                    // controller.
                    GetController<IAttController>().OnMtuSizeChange += Throttle_OnMtuSizeChange;
                    _interceptOnMtuSizeChange = true;
                }

                _onMtuSizeChange += value;
            }
            remove
            {
                _onMtuSizeChange -= value;
            }
        }


        public event EventHandler<SecurityRequestEventArgs> OnSecurityRequest
        {
            add
            {
                if (!_interceptOnSecurityRequest && IsConnected)
                {
                    // Same lazy one-time hook, on the SMP controller; its forwarder passes block:
                    // true to the throttler.
                    GetController<ISmpController>().OnSecurityRequest += Throttle_OnSecurityRequest;
                    _interceptOnSecurityRequest = true;
                }

                _onSecurityRequest += value;
            }
            remove
            {
                _onSecurityRequest -= value;
            }
        }


        #endregion

        public ConnectionHandle ConnectionHandle { get; }

        public global::Nibelung.Domain.Address Address { get; }

        public ConnectionParameters Parameters { get; }

        /// <summary>
        /// Reads and writes the throttler's own setting; this property keeps no state of its own.
        /// </summary>
        public bool ThrottleEvents
        {
            get => _eventThrottler.ThrottleEvents;
            set
            {
                Logger.Debug("Connection Event Throttling {0}", value ? "enabled" : "disabled");

                _eventThrottler.ThrottleEvents = value;
            }
        }

        /// <summary>
        /// Throws HciDisconnectedException when not connected, because GetController checks
        /// validity first.
        /// </summary>
        public IGattController Gatt => GetController<IGattController>();

        public bool IsHighPriority {get;}

        /// <summary>
        /// Any state whose numeric value is non-zero counts as connected.
        /// </summary>
        public bool IsConnected => State != 0;

        public Connection(ConnectionHandle connectionHandle, global::Nibelung.Domain.Address address, bool ishighPriority, IHciLayer hciLayer, IControllerFactory controllerFactory)
        {
            ConnectionHandle = connectionHandle;
            // Address, hciLayer and controllerFactory are required; the handle is a value that is
            // taken as given.
            Address = address ?? throw new ArgumentNullException(nameof(address));
            IsHighPriority = ishighPriority;
            HciLayer = hciLayer ?? throw new ArgumentNullException(nameof(hciLayer));

            _controllerFactory = controllerFactory ?? throw new ArgumentNullException(nameof(controllerFactory));
            _eventThrottler = new EventThrottler(true);

            Parameters = new ConnectionParameters();
            // The new connection starts in Starting until a caller moves it on through
            // SetConnectionState.
            State = ConnectionState.Starting;

            Logger.Debug("Instantiating {0}(Connection Handle: {1}, High-Priority: {2})",
                typeof(Connection).Name,
                connectionHandle,
                ishighPriority);
        }


        /// <summary>
        /// Checks that the connection is still valid, then compares T exactly against six
        /// interfaces. On the first request for a type it asks the factory for that type with this
        /// handle and keeps the result; later requests return the kept instance. A type derived
        /// from one of these interfaces does not match any of the checks, and any unmatched T
        /// throws ArgumentException.
        /// </summary>
        public T GetController<T>() where T : IController
        {
            MustBeValid();

            if (typeof(T) == typeof(IHciController))
            {
                return (T)(_hciController ?? (_hciController = _controllerFactory.GetController<IHciController>(ConnectionHandle)));
            }
            
            if (typeof(T) == typeof(IAttController))
            {
                return (T)(_attController ?? (_attController = _controllerFactory.GetController<IAttController>(ConnectionHandle)));
            }
            
            if (typeof(T) == typeof(IGapController))
            {
                return (T)(_gapController ?? (_gapController = _controllerFactory.GetController<IGapController>(ConnectionHandle)));
            }
            
            if (typeof(T) == typeof(IGattController))
            {
                return (T)(_gattController ?? (_gattController = _controllerFactory.GetController<IGattController>(ConnectionHandle)));
            }
            
            if (typeof(T) == typeof(ISmpController))
            {
                return (T)(_smpController ?? (_smpController = _controllerFactory.GetController<ISmpController>(ConnectionHandle)));
            }

            if (typeof(T) == typeof(IL2CapSignallingController))
            {
                return (T)(_il2CapSignallingController ?? (_il2CapSignallingController = _controllerFactory.GetController<IL2CapSignallingController>(ConnectionHandle)));
            }

            throw new ArgumentException("Unknown controller type: " + typeof(T).Name);
        }


        /// <summary>
        /// Only when connected is the request sent to the HCI layer, and the state becomes
        /// Disconnected only if the response reports success.
        /// </summary>
        public DisconnectionResponse Disconnect(HciErrorCode reason, bool waitForDisconnect)
        {
            ApiLoggingHelpers.LogApiCall(Logger, "Disconnect(Connection Handle: {0}, reason: 0x{1:X}, waitForDisconnect: {2})", ConnectionHandle, reason, waitForDisconnect);

            if (!IsConnected)
            {
                // No HCI call is made here; a success response is built from the handle, with the
                // reason narrowed to a byte.
                return new DisconnectionResponse(HciErrorCode.Success, ConnectionHandle, (byte)reason);
            }

            MustBeValid();
            DisconnectionResponse response = HciLayer.Disconnect(ConnectionHandle, reason, waitForDisconnect);
            if (response.IsSuccess)
            {
                State = ConnectionState.Disconnected;
            }

            return response;
        }


        /// <summary>
        /// The state is set before dispatch, so subscribers already see the connection as
        /// disconnected and any controller request they make throws.
        /// </summary>
        public virtual void FireOnDisconnect(HciErrorCode reason, string reasonText)
        {
            Logger.Debug("FireOnDisconnect({0}, '{1}', Connection Handle: {2})", reason, reasonText, ConnectionHandle);

            State = ConnectionState.Disconnected;
            Throttle_OnDisconnect(new OnDisconnectEventArgs(this, reason, reasonText));
        }


        /// <summary>
        /// Returns the same instance that was passed in, so the caller can read Cancel after
        /// Throttle_OnL2CapSignalling has merged the subscribers' votes into it.
        /// </summary>
        public virtual OnL2CapSignallingEventArgs FireOnL2CapSignallingUpdateConnection(OnL2CapSignallingEventArgs eventArgs)
        {
            Logger.Debug("FireOnL2CapSignallingUpdateConnection() : {0}", eventArgs);
            Throttle_OnL2CapSignalling(eventArgs);
            return eventArgs;
        }


        public void ClearOnDisconnect()
        {
            // Drops every OnDisconnect subscriber at once; Dispose does not clear this event.
            OnDisconnect = null;
        }


        void Throttle_OnConnectionParametersUpdated(object sender, ConnectionUpdatedEventArgs e)
        {
            // The lambda reads the backing delegate when the throttler runs the action, so it
            // picks up the subscribers present at that moment.
            InvokeThrottledEvent("OnConnectionParametersUpdated", () => _onConnectionParametersUpdated, sender, e, block: false);
        }


        void Throttle_OnMtuSizeChange(object sender, MtuSizeChangedEventArgs e)
        {
            InvokeThrottledEvent("OnMtuSizeChange", () => _onMtuSizeChange, sender, e, block: false);
        }


        void Throttle_OnDisconnect(OnDisconnectEventArgs e)
        {
            // The wrapper is the only handler that InvokeThrottledEvent iterates. If a subscriber
            // throws, the remaining OnDisconnect subscribers are skipped and the exception is
            // logged by the caller, but the finally block still disposes the connection.
            InvokeThrottledEvent("OnDisconnect", () =>
            {
                return
                    (eventSender, eventException) =>
                    {
                        try
                        {
                            OnDisconnect?.Invoke(eventSender, eventException);
                        }
                        finally
                        {
                            // We need to clean this up IFF at least the first OnDisconnect callback is called
                            Dispose();
                        }
                    };
            }, this, e, block: false);
        }


        void Throttle_OnL2CapSignalling(OnL2CapSignallingEventArgs e)
        {
            // Captured by the predicate. For example, if handler A sets Cancel and handler B does
            // not, B still sees Cancel as false, cancelSet ends as true, and e.Cancel is true when
            // this method returns.
            bool cancelSet = false;

            InvokeThrottledEvent("OnL2CapSignalling", () => OnL2CapSignalling, this, e, block: true, eventArgs =>
            {
                // While going through the list of handlers to call,
                // keep track of any that set 'Cancel' to true, and reset it
                // to false in case a later subscriber wants to handle the 
                // same signalling command.
                cancelSet |= eventArgs.Cancel;
                eventArgs.Cancel = false;

                // This filter function always returns false because we want to call
                // all subscribers, including those that subscribe this class.
                return false;
            });

            // If any subscriber cancelled this event, set it back to true here.
            e.Cancel |= cancelSet;
        }


        void Throttle_OnSecurityRequest(object sender, SecurityRequestEventArgs e)
        {
            InvokeThrottledEvent("OnSecurityRequest", () => _onSecurityRequest, sender, e, block: true);
        }



        /// <summary>
        /// Hands one action to the throttler, passing block through unchanged. The action calls
        /// each handler in the invocation list one at a time, so an exception in one handler is
        /// logged and the next handler still runs. After each call stopNow, if given, is asked
        /// whether to end the loop early.
        /// </summary>
        void InvokeThrottledEvent<T>(string eventType, Func<EventHandler<T>> GetHandler, object sender, T eventArgs,
            bool block, Predicate<T> stopNow = null) where T : EventArgs
        {
            _eventThrottler.InvokeEvent(eventType, () =>
            {
                // The handler is read inside the action instead of at call time, so subscribers
                // added or removed before the throttler runs the action are taken into account.
                EventHandler<T> handler = GetHandler();
                if (handler != null)
                {
                    foreach (EventHandler<T> eventHandler in handler.GetInvocationList().Cast<EventHandler<T>>())
                    {
                        try
                        {
                            eventHandler(sender, eventArgs);
                        }
                        catch (Exception ex)
                        {
                            // Ensure that all subscribers are called
                            Logger.Error(ex, "Exception in {0} handler ({1})", eventType, ex.Message);
                        }

                        // Should we stop calling all the rest of the registered handlers?
                        if (stopNow != null && stopNow(eventArgs))
                        {
                            return;
                        }
                    }
                }
            }, block);
        }


        /// <summary>
        /// Used internally check if teh connection is valid.
        /// </summary>
        void MustBeValid()
        {
            if (!IsConnected)
            {
                // Frame 1 is the method that called MustBeValid; it is looked up only to name the
                // caller in the warning.
                StackFrame sf = new StackFrame(1);
                var method = sf.GetMethod();
                var fullname = method == null ? "<unknown>" : method.DeclaringType == null ? method.Name : method.DeclaringType.FullName + "." + method.Name;

                Logger.Warn("Trying to use invalidated Connection Handle: {0} (caller: {1})", 
                    ConnectionHandle,
                    fullname);

                // Callers such as GetController and the Gatt property pass this exception on to
                // the code that used the connection after it was disconnected.
                throw new HciDisconnectedException($"No longer connected to device (Connection Handle: {ConnectionHandle})");
            }
        }


        [ExcludeFromCodeCoverage]
        public override string ToString()
        {
            return
                $"Connection: [Address: {Address.AddressBytesAsString()}, ConnectionHandle: {ConnectionHandle}, IsHighPriority: {IsHighPriority}, State: {State}, ThrottleEvents: {_eventThrottler.ThrottleEvents}]";
        }



        #region Dispose

        /// <summary>
        /// The _disposed flag makes a second call do nothing, and Dispose(false) does nothing at
        /// all. Cached controllers are not disposed here; ControllerFactory disposes them when the
        /// HCI layer reports the connection removed.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing && !_disposed)
            {
                _disposed = true;

                // Clear any delegates to this Connection
                if (OnL2CapSignalling != null)
                {
                    OnL2CapSignalling = null;
                }

                // To prevent hanging references
                _onConnectionParametersUpdated = null;
                _onMtuSizeChange = null;
                _onSecurityRequest = null;

                // To ensure that no more API calls can be made from this time in
                State = ConnectionState.Disconnected;

                // Disposed last, after every handler source has been cleared.
                _eventThrottler.Dispose();
            }
        }


        public void Dispose()
        {
            Dispose(true);
        }

        #endregion
    }
}

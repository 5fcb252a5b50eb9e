/*
 * Wraps the shared ModuleApiLib instance, routes its EventReceived notifications to registered
 * async callbacks, and turns proxy exceptions into a NoahExceptionType and a readable report. The
 * instance and the five handler tables are created together on the first read of ModuleAPI.
 * RegisterAction attaches to EventReceived once, and UnregisterAction or Dispose detaches again.
 * Each notification is dispatched by its NotificationType to one table, whose callbacks are all
 * started and then awaited together.
 */
using CyveZo.Fuse2.Hosts.Interfaces;
using CyveZo.XPlatform.Logging.Interfaces;
using System.Text;
using System.Reflection;
using ModuleApiProxyLib;
using CyveZo.Fuse3.DomainSupport;
using SharedLib.Models;
namespace CyveZo.Fuse2.Noah4Host
{
    public class ModuleApiWrapperBase : IModuleApiWrapperBase
    {
        #region Fields

        /// <summary>
        /// May be null when no logger is passed, hence the null-conditional call when logging.
        /// </summary>
        readonly ILogger _Logger;

        /// <summary>
        /// Handler tables keyed by the caller's Guid. _NotifyActions takes every notification
        /// outside the four IMC types, as well as registrations made with no type or with any
        /// non-IMC type; each of the other four takes exactly one IMC type.
        /// </summary>
        Dictionary<Guid, Func<NotifyEventArgs, Task>> _NotifyActions;
        Dictionary<Guid, Func<NotifyEventArgs, Task>> _IMCDataReadyActions;
        Dictionary<Guid, Func<NotifyEventArgs, Task>> _IMCServerReadyActions;
        Dictionary<Guid, Func<NotifyEventArgs, Task>> _IMCCommandReceivedActions;
        Dictionary<Guid, Func<NotifyEventArgs, Task>> _IMCStopActions;
        /// <summary>
        /// Set while ModuleAPI_EventReceived is attached to EventReceived, so the handler is
        /// attached only once however many callbacks are registered.
        /// </summary>
        bool _IsSubscribed;
        /// <summary>
        /// Filled on the first non-null call to GetNoahExceptionType and reused afterwards, in the
        /// order Enum.GetValues returns, which is sorted by underlying value.
        /// </summary>
        NoahExceptionType[] _NoahExceptionTypes;
        ModuleApiLib _ModuleAPI;
        public ModuleApiLib ModuleAPI
        {
            get
            {
                // Instantiate on demand. If you instantiate in constructor, and the module launch Noah through _remoteObject.LaunchWithAction(_ModuleId,
                // new SharedLib.Models.Action(actionId, ActionDataType.ADT_ffo, argBytes)); - See IC450 that Noah can never be disconnected again
                if (_ModuleAPI == null)
                {
                    // The handler tables are created only here, so RegisterAction reads ModuleAPI
                    // before touching them, and UnregisterAction treats a null _NotifyActions as
                    // nothing registered yet.
                    _ModuleAPI = ModuleApiLib.Instance;
                    _NotifyActions = new Dictionary<Guid, Func<NotifyEventArgs, Task>>();
                    _IMCDataReadyActions = new Dictionary<Guid, Func<NotifyEventArgs, Task>>();
                    _IMCServerReadyActions = new Dictionary<Guid, Func<NotifyEventArgs, Task>>();
                    _IMCCommandReceivedActions = new Dictionary<Guid, Func<NotifyEventArgs, Task>>();
                    _IMCStopActions = new Dictionary<Guid, Func<NotifyEventArgs, Task>>();
                }

                return _ModuleAPI;
            }

            set
            {
                _ModuleAPI = value;
            }
        }

#endregion //  Fields

        #region Constructor

        /// <summary>
        /// Creates a new instance of the <see cref="ModuleApiWrapperBase"/> class
        /// </summary>
        public ModuleApiWrapperBase(ILogger logger = null)
        {
            _Logger = logger;
        }

        #endregion

        #region Methods

        #region Async

        /// <summary>
        /// Gets the Noah exception type from a exception thrown by Proxy
        /// </summary>
        /// <param name="moduleApiException">The exception to process</param>
        public Task<NoahExceptionType?> GetNoahExceptionType(ModuleApiException moduleApiException)
        {
            // Used when the exception is null or no member matches: the enum's zero value, so the
            // returned nullable always holds a value.
            var noahExceptionType = default(NoahExceptionType);

            if (moduleApiException != null)
            {
                _NoahExceptionTypes ??= Enum.GetValues(typeof(NoahExceptionType)).Cast<NoahExceptionType>().ToArray();

                for (int i = 0; i < _NoahExceptionTypes.Length; i++)
                {
                    var type = _NoahExceptionTypes[i];

                    // A member matches when NoahError equals it or when ErrorMessage contains its
                    // number in parentheses; e.g. a member with value 5 matches a message
                    // containing "(5)". A null ErrorMessage yields null, which is not true, so
                    // only NoahError can match then. The first match in value order wins.
                    if (moduleApiException.NoahError != type && (moduleApiException.ErrorMessage?.Contains($"({ (int)type })", StringComparison.OrdinalIgnoreCase) != true)) continue;

                    // Found
                    noahExceptionType = type;
                    break;
                }
            }

            return Task.FromResult<NoahExceptionType?>(noahExceptionType);
        }

        /// <summary>
        /// Gets the Noah exception message from a exception thrown by Proxy
        /// </summary>
        /// <param name="moduleApiException">The exception to process</param>
        public async Task<string> GetNoahExceptionMesage(ModuleApiException moduleApiException)
        {
            // A null exception gives an empty string; otherwise the exception's own text comes
            // first, then one name=value line per property, ending with the type found by
            // GetNoahExceptionType.
            var builder = new StringBuilder();

            if (moduleApiException != null)
            {
                builder.AppendLine($"{ moduleApiException }");
                builder.AppendLine($"{ nameof(moduleApiException.StatusCode) }={ moduleApiException.StatusCode }");
                builder.AppendLine($"{ nameof(moduleApiException.StatusCodeName) }={ moduleApiException.StatusCodeName }");
                builder.AppendLine($"{ nameof(moduleApiException.Content) }={ moduleApiException.Content }");
                builder.AppendLine($"{ nameof(moduleApiException.ContentLength) }={ moduleApiException.ContentLength }");
                builder.AppendLine($"{ nameof(moduleApiException.ContentType) }={ moduleApiException.ContentType }");
                builder.AppendLine($"{ nameof(moduleApiException.ErrorMessage) }={ moduleApiException.ErrorMessage }");
                builder.AppendLine($"{ nameof(moduleApiException.NoahError) }={ moduleApiException.NoahError }");
                builder.AppendLine($"{ nameof(NoahExceptionType) }={ await GetNoahExceptionType(moduleApiException) }");
            }

            return builder.ToString();
        }

        /// <summary>
        /// Register callback action for the module active call to Noah
        /// </summary>
        /// <param name="identifier">The identifier of the callback action to be used when un-registering the action</param>
        /// <param name="action">The action to execute.</param>
        /// <param name="type">The notification type. If this value is set only notifications of this type will call the action</param>
        /// <remarks>See NotificationType for details about the SharedLib.Models.NotifyEventArgs parameter</remarks>
        public Task RegisterAction(Guid identifier, Func<NotifyEventArgs, Task> action, NotificationType? type = null)
        {
            // Attaching happens before the null check on action, so even a call with a null action
            // attaches the event handler.
            if (!_IsSubscribed)
            {
                ModuleAPI.EventReceived += ModuleAPI_EventReceived;

                _IsSubscribed = true;
            }

            if (action != null)
            {
                // A null type and any type other than the four IMC ones land in _NotifyActions, so
                // such a callback runs for every non-IMC notification, not only the requested
                // type. An identifier already present in the chosen table keeps its first callback
                // and the new one is ignored; the same Guid may sit in several tables.
                switch (type)
                {
                    case null:
                        if (!_NotifyActions.ContainsKey(identifier)) _NotifyActions.Add(identifier, action);
                        break;

                    case NotificationType.IMCDataReady:
                        if (!_IMCDataReadyActions.ContainsKey(identifier)) _IMCDataReadyActions.Add(identifier, action);
                        break;

                    case NotificationType.IMCServerReady:
                        if (!_IMCServerReadyActions.ContainsKey(identifier)) _IMCServerReadyActions.Add(identifier, action);
                        break;

                    case NotificationType.IMCCommandReceived:
                        if (!_IMCCommandReceivedActions.ContainsKey(identifier)) _IMCCommandReceivedActions.Add(identifier, action);
                        break;

                    case NotificationType.IMCStop:
                        if (!_IMCStopActions.ContainsKey(identifier)) _IMCStopActions.Add(identifier, action);
                        break;

                    default:
                        if (!_NotifyActions.ContainsKey(identifier)) _NotifyActions.Add(identifier, action);
                        break;
                }
            }

            return Task.CompletedTask;
        }

        /// <summary>
        /// Unregister callback action for the module active call to Noah
        /// </summary>
        /// <param name="identifier">The identifier of the callback action to be removed</param>
        /// <param name="type">The notification type to un-register</param>
        public Task UnregisterAction(Guid identifier, NotificationType? type = null)
        {
            // Before ModuleAPI has been read the tables do not exist, so there is nothing to
            // remove.
            if (_NotifyActions == null) return Task.CompletedTask;

            // Each type maps to its own table, so removal must use the same IMC type as
            // registration; a callback registered under null or a non-IMC type can be removed with
            // null or any non-IMC type.
            switch (type)
            {
                case null:
                    if (_NotifyActions.ContainsKey(identifier)) _NotifyActions.Remove(identifier);
                    break;

                case NotificationType.IMCDataReady:
                    if (_IMCDataReadyActions.ContainsKey(identifier)) _IMCDataReadyActions.Remove(identifier);
                    break;

                case NotificationType.IMCServerReady:
                    if (_IMCServerReadyActions.ContainsKey(identifier)) _IMCServerReadyActions.Remove(identifier);
                    break;

                case NotificationType.IMCCommandReceived:
                    if (_IMCCommandReceivedActions.ContainsKey(identifier)) _IMCCommandReceivedActions.Remove(identifier);
                    break;

                case NotificationType.IMCStop:
                    if (_IMCStopActions.ContainsKey(identifier)) _IMCStopActions.Remove(identifier);
                    break;

                default:
                    if (_NotifyActions.ContainsKey(identifier)) _NotifyActions.Remove(identifier);
                    break;
            }

            // The event subscription is dropped when no handler is left, or when Guid.Empty is
            // given, as Dispose does.
            if (_IsSubscribed && (identifier == Guid.Empty || (_NotifyActions.Count == 0 && _IMCDataReadyActions.Count == 0 && _IMCServerReadyActions.Count == 0 && _IMCCommandReceivedActions.Count == 0 && _IMCStopActions.Count == 0)))
            {
                // Detaching leaves the tables untouched, so a later RegisterAction attaches again
                // and every callback still stored, including ones from before Dispose, is invoked
                // again.
                _ModuleAPI.EventReceived -= ModuleAPI_EventReceived;

                _IsSubscribed = false;
            }

            return Task.CompletedTask;
        }

        /// <summary>
        /// Dispose correctly
        /// </summary>
        public Task Dispose()
        {
            // Guid.Empty forces the event handler off whatever remains registered; it also removes
            // a callback stored under Guid.Empty in _NotifyActions, if there is one.
            return UnregisterAction(Guid.Empty);
        }

        /// <summary>
        /// Dispose Noah Proxy illegally
        /// </summary>
        public Task DisposeIllegally()
        {
            try
            {
                // Reading ModuleAPI here creates the instance if needed; the non-public instance
                // method is looked up on its runtime type, and when it is absent GetMethod returns
                // null and nothing is invoked.
                MethodInfo stopMethod = ModuleAPI.GetType().GetMethod("StopModuleApiProxy", BindingFlags.NonPublic | BindingFlags.Instance)!;

                stopMethod?.Invoke(ModuleAPI, null);
            }
            catch (Exception ex)
            {
                // Lookup or invocation failures, including an exception from the invoked method
                // wrapped in TargetInvocationException, are logged at Error level and not
                // rethrown.
                _Logger?.Log($"{ ex }", Category.Error);
            }

            return Task.CompletedTask;
        }

        /// <summary>
        /// Being async void, the code raising EventReceived does not wait for the callbacks, and a
        /// faulted callback does not surface to it.
        /// </summary>
        async void ModuleAPI_EventReceived(object sender, NotifyEventArgs e)
        {
            // Dispatch mirrors RegisterAction: the four IMC notifications go to their own tables,
            // everything else goes to _NotifyActions.
            switch (e.Notification)
            {
                case NotificationType.IMCDataReady:
                    await (InvokeActions(_IMCDataReadyActions, e) ?? Task.CompletedTask);
                    break;

                case NotificationType.IMCServerReady:
                    await (InvokeActions(_IMCServerReadyActions, e) ?? Task.CompletedTask);
                    break;

                case NotificationType.IMCCommandReceived:
                    await (InvokeActions(_IMCCommandReceivedActions, e) ?? Task.CompletedTask);
                    break;

                case NotificationType.IMCStop:
                    await (InvokeActions(_IMCStopActions, e) ?? Task.CompletedTask);
                    break;

                default:
                    await (InvokeActions(_NotifyActions, e) ?? Task.CompletedTask);
                    break;
            }
        }

        /// <summary>
        /// Starts every callback in dictionary enumeration order before awaiting any, so they run
        /// concurrently; an empty table yields a completed task, and Task.WhenAll faults if any
        /// callback's task faults.
        /// </summary>
        Task InvokeActions(Dictionary<Guid, Func<NotifyEventArgs, Task>> actions, NotifyEventArgs e)
        {
            var tasks = new List<Task>();

            foreach (var item in actions)
            {
                tasks.Add(item.Value(e));
            }

            if (tasks.Count > 0) return Task.WhenAll(tasks);

            return Task.CompletedTask;
        }

        #endregion

        #endregion
    }
}

using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using CyveZo.Ratatosk.Product.Properties;
using NLog;
using System.Runtime.CompilerServices;
using System.Collections.ObjectModel;
using System.Threading.Tasks;

[assembly: InternalsVisibleTo("Test.Ratatosk.Product")]

namespace CyveZo.Ratatosk.Product
{
    /// <summary>
    /// The command change event raised by the BlackboardComponents.
    /// Can be considered a type of signal.
    /// </summary>
    public class BlackboardCommand
    {
        #region Public fields

        /// <summary>
        /// The name of this command.
        /// </summary>
        public String Name { get { return owner.GetType().Name + "." + method.Name; } }

        /// <summary>
        /// Gets a boolean indicating if this is a cloned command - returns false if it is the original.
        /// </summary>
        internal Boolean IsClone { get; private set; }

        /// <summary>
        /// Names of commands this one must run before, read from RunBefore markers; null when the
        /// method has none.
        /// </summary>
        internal String[] MustRunBefore { get; set; }
        internal String[] MustRunAfter { get; set; }
        /// <summary>
        /// Names of commands this command overrides, read from Override markers; null when the
        /// method has none.
        /// </summary>
        internal String[] MustOverride { get; set; }

        /// <summary>
        /// Gets the command's extra parameters. If this command is online it will return its parameters exluding channel, if it is offline it will return all parameters.
        /// </summary>
        public ReadOnlyCollection<ParameterInfo> ExtraInputParameters
        {
            get
            {
                List<ParameterInfo> parameters = new List<ParameterInfo>();
                // An online command's first parameter is the Channel, so it is skipped; for a
                // method (Channel, int, string) this returns the int and string parameters.
                int skipOnlineParameters = IsOffline ? 0 : 1;

                ParameterInfo[] methodParameters = method.GetParameters();
                for (int i = 0; i < methodParameters.Length - (skipOnlineParameters); i++)
                {
                    parameters.Add(methodParameters[i + skipOnlineParameters]);
                }

                return new ReadOnlyCollection<ParameterInfo>(parameters);
            }
        }

        /// <summary>
        /// Gets the return type of the command. This will be void for commands not returning anything.
        /// </summary>
        public Type ReturnType { get { return method.ReturnType; } }

        /// <summary>
        /// Gets a boolean indicating whether this command is visible in multiple Channels. This fields defaults to false.
        /// </summary>
        public Boolean IsShared { get; internal set; }

        /// <summary>
        /// Indicates whether this command runs without a Channel.
        /// </summary>
        public Boolean IsOffline { get; internal set; }

        public Boolean IsHidden { get; internal set; }

        public Boolean IsTrigger { get; internal set; }
        public String TriggerPropertyName { get; internal set; }

        public Boolean IsAdapter { get; internal set; }
        public String AdapterPropertyName { get; internal set; }

        /// <summary>
        /// Gets the supported protocols.
        /// </summary>
        /// <value>The supported protocols.</value>
        public Protocols SupportedProtocols { get; private set; }


        #endregion

        #region internals

        BlackboardCommand() { }

        internal BlackboardCommand(BlackboardComponent blackboardComponent, MethodInfo method)
        {
            this.method = method;
            owner = blackboardComponent;
        }

        internal void AttachRunBefore(BlackboardCommand command)
        {
            runBefores.Add(command);
        }

        internal void AttachRunAfter(BlackboardCommand command)
        {
            runAfters.Add(command);
        }

        /// <summary>
        /// An override replaces this command's method, so it must accept exactly the same parameter
        /// types, Channel included, and return the same type.
        /// </summary>
        internal void AttachOverride(BlackboardCommand command)
        {
            // verify return-type
            if ((ReturnType != command.ReturnType) ||
                !method.GetParameters().Select(p => p.ParameterType)
                        .SequenceEqual(command.method.GetParameters().Select(p => p.ParameterType)))
                throw new BlackboardException("Command {0} can not be overriden by command {1} because they do not have the same signature or return type.", Name, command.Name);

            overrides.Add(command);
        }

        internal readonly List<BlackboardCommand> runBefores = new List<BlackboardCommand>();
        internal readonly List<BlackboardCommand> runAfters = new List<BlackboardCommand>();
        internal readonly List<BlackboardCommand> overrides = new List<BlackboardCommand>();

        internal static Boolean IsCommand(MethodInfo method)
        {
            // Command options
            if (!method.IsPublic) return false;
            if (method.IsStatic) return false;
            // They can't have out-params
            var ps = method.GetParameters();

            if (ps.Any(p => p.IsOut)) return false; // out-params no supported

            //commands must have one Channel as the first parameter in online mode, and no other parameter of type Channel or nothing at all in off-line mode
            for (int i = 1; i < ps.Length; i++) // Note: 1 till length
            {
                if (ps[i].ParameterType == typeof(Channel))
                    return false;
            }
            // Triggers and adapters take exactly one non-Channel parameter, so they are always
            // offline.
            if (method.GetCustomAttributes(typeof(TriggerAttribute), false).Any())
                return ps.Length == 1 && ps[0].ParameterType != typeof(Channel);
            else if (method.GetCustomAttributes(typeof(AdapterAttribute), false).Any())
                return ps.Length == 1 && ps[0].ParameterType != typeof(Channel);
            else
                return !PropertyDecoder.IsDecoder(method) && !PropertyEncoder.IsEncoder(method);
        }

        internal static BlackboardCommand CreateCommand(BlackboardComponent component, MethodInfo method)
        {
            var command = new BlackboardCommand(component, method);

            command.IsShared = Attribute.IsDefined(method, typeof(SharedCommandAttribute), false);
            // Because a Channel is only accepted first, a command with no Channel parameter at all
            // is offline, and so is one with no parameters.
            command.IsOffline = method.GetParameters().All(p => p.ParameterType != typeof(Channel));
            command.IsHidden = Attribute.IsDefined(method, typeof(HiddenAttribute), inherit: true);

            if (Attribute.IsDefined(method, typeof(RunAfterAttribute)))
            {
                // Ordered commands are invoked only for their side effects and their results are
                // discarded, so a return value is rejected.
                if (method.ReturnType.Name != (typeof(void)).Name)
                {
                    throw new BlackboardException("A command marked as 'RunAfter/RunBefore' must not have a return value. Command was '{0}' in '{1}'.",
                                            command.Name, component.Name);
                }
                // Several RunAfter markers may be stacked; every name is collected.
                command.MustRunAfter = method.GetCustomAttributes(typeof(RunAfterAttribute), true)
                                             .Cast<RunAfterAttribute>().Select(attribute => attribute.RunAfterName).ToArray();
            }

            if (Attribute.IsDefined(method, typeof(RunBeforeAttribute)))
            {
                if (method.ReturnType.Name != (typeof(void)).Name)
                {
                    throw new BlackboardException("A command marked as 'RunAfter/RunBefore' must not have a return value. Command was '{0}' in '{1}'.",
                                            command.Name, component.Name);
                }
                command.MustRunBefore = method.GetCustomAttributes(typeof(RunBeforeAttribute), true)
                                              .Cast<RunBeforeAttribute>().Select(attribute => attribute.RunBeforeName).ToArray();
            }

            if (Attribute.IsDefined(method, typeof(OverrideAttribute)))
            {
                command.MustOverride = method.GetCustomAttributes(typeof(OverrideAttribute), true)
                                             .Cast<OverrideAttribute>().Select(attribute => attribute.OverriddenName).ToArray();
            }

            if (Attribute.IsDefined(method, typeof(TriggerAttribute)))
            {
                if (method.ReturnType != typeof(void))
                {
                    throw new BlackboardException("A command marked as a 'Trigger' must not have any return value. Command was '{0}' in '{1}'",
                                        command.Name, component.Name);
                }
                // The marker is read including inherited ones, matching the IsDefined check above.
                var triggerAttribute = method.GetCustomAttribute<TriggerAttribute>(inherit: true);
                command.IsTrigger = true;
                command.TriggerPropertyName = triggerAttribute.PropertyName;
            }
            else if (Attribute.IsDefined(method, typeof(AdapterAttribute)))
            {
                if (method.GetParameters().Length == 0)
                {
                    throw new BlackboardException("A command marked as an 'Adapter' must have an input parameter. Command was '{0}' in '{1}'",
                                        command.Name, component.Name);
                }
                var parameterType = method.GetParameters().ElementAt(0).ParameterType;
                // The adapter passes a value of the same type through, so its return type must
                // equal its first parameter type.
                if (method.ReturnType != parameterType)
                {
                    throw new BlackboardException("A command marked as an 'Adapter' the return type({0}) must equal to the parameter type({1}). Command was '{2}' in '{3}'",
                                        method.ReturnType, parameterType, command.Name, component.Name);
                }
                var adapterAttribute = method.GetCustomAttribute<AdapterAttribute>(inherit: true);
                command.IsAdapter = true;
                command.AdapterPropertyName = adapterAttribute.PropertyName;
            }

            if (Attribute.IsDefined(method, typeof(ProtocolsAttribute)))
                command.SupportedProtocols = method.GetCustomAttribute<ProtocolsAttribute>(inherit: false).Protocols;

            return command;
        }

        /// <summary>
        /// The clone shares owner and method, but its runBefores, runAfters and overrides lists
        /// start empty and the trigger and adapter settings are not copied.
        /// </summary>
        internal static BlackboardCommand Clone(BlackboardCommand me)
        {
            var command =
            new BlackboardCommand()
            {
                owner = me.owner,
                method = me.method,
                IsOffline = me.IsOffline,
                IsShared = me.IsShared,
                MustRunAfter = me.MustRunAfter,
                MustRunBefore = me.MustRunBefore,
                MustOverride = me.MustOverride,
                IsHidden = me.IsHidden,
                SupportedProtocols = me.SupportedProtocols,
                IsClone = true,
            };
            return command;
        }

        #endregion

        #region officials

        /// <summary>
        /// Invokes the Command but without use of the dynamic signal/data pipelue based on the channel parameter. 
        /// This enables the each command to be called directly and without a specific Channel.
        /// </summary>
        /// <param name="parameters">The parameters, excluding the Channel.</param>
        /// <returns>The return value.</returns>
        public object Invoke(params object[] parameters)
        {
            Logger.Trace("BlackboardCommand.Invoke " + ToShortString() + ":> parameters: " + parameters.ToArrayString());

            var numberOfParameters = method.GetParameters().Length;
            var args = new List<object>();
            if (IsOffline)
            {
                args.AddRange(new List<object>(parameters)); // may have zero parameters
            }
            else
            {
                // Online commands get a null in place of the Channel, followed by the caller's
                // parameters, which exclude the Channel.
                args.Add(null); //simulating a channel parameter. - No mock needed for invoking offline properties
                for (int i = 1; i < numberOfParameters; i++) args.Add(parameters[i - 1]);
            }

            var invokeParameters = args.ToArray();

            foreach (BlackboardCommand command in runBefores)
            {
                if (command.IsOffline)
                {
                    // Offline dependents take no arguments; this call throws if the dependent's
                    // method expects any.
                    command.Invoke(); // Task is unneeded here on purpose / make top-level callers handle any exception
                }
                else
                {
                    // An online dependent receives only the first argument (the null Channel
                    // placeholder, as this branch is offline-aware) through the channel-less
                    // overload.
                    command.Invoke(invokeParameters[0]);// Task is unneeded here on purpose / make top-level callers handle any exception
                }
            }

            var result = method.Invoke(owner, invokeParameters);

            foreach (BlackboardCommand command in runAfters)
            {
                if (command.IsOffline)
                {
                    command.Invoke(); // Task is unneeded here on purpose / make top-level callers handle any exception
                }
                else
                {
                    command.Invoke(invokeParameters[0]);// Task is unneeded here on purpose / make top-level callers handle any exception
                }
            }

            Logger.Trace("BlackboardCommand.Invoke " + ToShortString() + ":< result=" + (result != null ? result.ToString() : "<null>"));
            return result;
        }

        /// <summary>
        /// Invokes the command using the current Channel and protocol.
        /// </summary>
        /// <param name="channel">The current Channel.</param>
        /// <param name="parameters">The parameters, excluding the Channel.</param>
        /// <returns>The return value.</returns>
        /// <exception cref="System.ArgumentNullException">channel</exception>
        /// <exception cref="System.ArgumentException">
        /// Command is off-line
        /// or
        /// Wrong number of parameters
        /// </exception>
        /// <exception cref="CommunicationException"></exception>
        public object Invoke(Channel channel, params object[] parameters)
        {
            Logger.Trace("BlackboardCommand.Invoke " + ToShortString() + ":> channel: " + channel + ", parameters: " + parameters.ToArrayString());
            if (channel == null) throw new ArgumentNullException("channel");
            if (IsOffline) throw new ArgumentException(Resources.CommandIsOffline);

            var numberOfParameters = method.GetParameters().Length - 1;
            // A null params array counts as zero parameters and is accepted only when the method
            // expects none beyond the Channel.
            if ((parameters == null && numberOfParameters > 0) ||
                (parameters != null && parameters.Length != numberOfParameters)) throw new ArgumentException(Resources.WrongNumberOfParameters);

            // Dependents run before the override check, so they run even when an override replaces
            // this method.
            InvokeDependentCommands(runBefores, channel, parameters);

            object[] args = new object[numberOfParameters + 1];
            args[0] = channel;
            for (int i = 0; i < numberOfParameters; i++) args[i + 1] = parameters[i];

            object result;
            try
            {
                // Check if there is a matching override
                var overriden = overrides.FirstOrDefault(c => (c.SupportedProtocols & channel.CurrentProtocol) != 0);
                if (overriden != null)
                    result = overriden.Invoke(channel, parameters);
                else
                    result = method.Invoke(owner, args);
            }
            catch (TargetInvocationException ex)
            {
                Logger.Error(ex, Resources.InvocationFailed, Name);
                // A StopProgramFailedException from the command surfaces as a
                // CommunicationException; every other failure becomes a BlackboardException.
                if (ex.InnerException is StopProgramFailedException)
                    throw new CommunicationException(ex.InnerException.Message, ex);
                else
                    throw new BlackboardException(ex.InnerException, Resources.InvocationFailed, Name);
            }

            // After-dependents are skipped when the command throws.
            InvokeDependentCommands(runAfters, channel, parameters);

            Logger.Trace("BlackboardCommand.Invoke " + ToShortString() + ":< result = {0}", result != null ? result.ToString() : "<null>");
            return result;
        }

        private static void InvokeDependentCommands(IEnumerable<BlackboardCommand> commands, Channel channel, params object[] parameters)
        {
            foreach (BlackboardCommand command in commands)
            {
                if (command.IsOffline)
                {
                    command.Invoke(); // Task is unneeded here on purpose / make top-level callers handle any exception
                }
                else if (command.SupportedProtocols == 0 || (command.SupportedProtocols & channel.CurrentProtocol) != 0)
                {
                    // A dependent with extra parameters receives this command's own parameters, so
                    // their count must match its own.
                    if (command.ExtraInputParameters.Any())
                        command.Invoke(channel, parameters);
                    else
                        command.Invoke(channel);
                }
            }
        }

        internal virtual String ToShortString()
        {
            return "[" + Name + "]";
        }

        public override string ToString()
        {
            var flags = new List<String>();
            if (IsShared) flags.Add("Shared");
            if (IsHidden) flags.Add("Hidden");
            if (IsOffline) flags.Add("Offline");
            if (IsClone) flags.Add("IsClone");
            if (IsTrigger) flags.Add("Trigger");
            if (IsAdapter) flags.Add("Adapter");
            String flagString = flags.Any() ? String.Join(",", flags) : "None";
            return "BlackboardCommand: Name=" + Name + " | ReturnType=" + ReturnType?.Name + " | SupportedProtocols=" + SupportedProtocols.ToString() + " | Flags=" + flagString;
        }

        #endregion Officials

        private static Logger Logger = LogManager.GetLogger("Ratatosk.Blackboard");

        private MethodInfo method;
        internal BlackboardComponent owner;
    }
}

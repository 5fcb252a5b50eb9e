using System;
using System.Collections.ObjectModel;
using System.Reflection;

namespace CyveZo.Ratatosk.Product {
	/// <summary>
	/// Simple wrapper of BlackboardCommand to instantiate and keep track of specific 
	/// commands and their return parameters.
	/// </summary>
	public class HearingInstrumentCommand {
        /// <summary>
        /// A shared static logger; tracing is logged only when trace is enabled.
        /// </summary>
        internal static NLog.Logger Logger = NLog.LogManager.GetLogger("Ratatosk.Product");

		internal BlackboardCommand BlackboardCommand {
			get;
			private set;
		}

        /// <summary>
        /// Ctor
        /// </summary>
        /// <param name="name">command name</param>
        /// <param name="command">binded command</param>
        internal HearingInstrumentCommand(string name, BlackboardCommand command) {
            Name = name;
            BlackboardCommand = command;
        }

    /// <summary>
    /// Gets the name of the command
    /// </summary>
    [ConfigurationProperty]
    public string Name {
			get;
            internal set;
		}

		/// <summary>
		/// Gets the return type of the command
		/// </summary>
		public Type ReturnType {
            get { return BlackboardCommand.ReturnType; }
		}

		/// <summary>
		/// Gets the input parameters that must be provided when invoking the 
		/// command
		/// </summary>
		public ReadOnlyCollection<ParameterInfo> Parameters {
            get { return BlackboardCommand.ExtraInputParameters; }
		}

        /// <summary>
        /// Executes a command
        /// </summary>
        /// <param name="channel"></param>
        /// <param name="parameters"></param>
        /// <returns></returns>
        public object Execute(Channel channel, params object[] parameters) {
            // Parameters are formatted only when tracing is on, which avoids the cost otherwise.
            if (Logger != null && Logger.IsTraceEnabled)
                Logger.Trace($"{nameof(HearingInstrumentCommand)}.{nameof(Execute)} {ToShortString()}:> channel: {channel}, parameters: {ExArray.ToArrayString(parameters)}");

            // Exceptions from the invoke propagate and no return trace is logged.
            var retv = BlackboardCommand.Invoke(channel, parameters);

            if (Logger != null && Logger.IsTraceEnabled)
                Logger.Trace($"{nameof(HearingInstrumentCommand)}.{nameof(Execute)} {ToShortString()}:< return={retv}");
                
            return retv;
        }

        /// <summary>
		/// Executes a command
		/// </summary>
		/// <param name="parameters">method parameters required by the block command</param>
		public object Execute(params object[] parameters) {
            if (Logger != null && Logger.IsTraceEnabled)
                Logger.Trace($"{nameof(HearingInstrumentCommand)}.{nameof(Execute)} {ToShortString()}:> parameters: {ExArray.ToArrayString(parameters)}");

            // This overload passes no channel; Invoke decides what that means.
            var retv = BlackboardCommand.Invoke(parameters);

            if (Logger != null && Logger.IsTraceEnabled)
                Logger.Trace($"{nameof(HearingInstrumentCommand)}.{nameof(Execute)} {ToShortString()}:< return={retv}");
                
            return retv;
        }

        /// <summary>
        /// Override default dotnet <c>ToString</c> method
        /// </summary>
        /// <returns></returns>
        public override string ToString() {
            return ToShortString();
        }

        internal string ToShortString() {
            // Name in brackets, used in trace lines and by ToString.
            return $"[{Name}]";
        }
    }
}

using System;
using CyveZo.Nibelung.Communication.Base;
using CyveZo.Nibelung.Communication.Base.HCI;
using System.Collections.Generic;
using L2CapSignallingMode = CyveZo.Nibelung.Communication.Base.L2CAP.L2CapSignallingMode;

namespace CyveZo.Nibelung
{
    /// <summary>
    /// Class used to configure how Nibelung should run.
    /// </summary>
    public class NibelungOptionsBuilder
    {
        /// <summary>
        /// Every field starts from a NibelungOptions instance and is changed through the fluent
        /// With/Set methods.
        /// </summary>
        private FeatureFlags _featureFlags;

        private bool _bypassReboot;

        private bool _useAsynchronousIo;

        private L2CapSignallingMode _l2CapSignallingMode;

        private TimeSpan _hciCommandResponseTimeout;

        private TimeSpan _attCommandResponseTimeout;

        private TimeSpan _smpCommandResponseTimeout;

        private TimeSpan _coCSendTimeout;

        private TimeSpan _coCDisconnectTimeout;

        /// <summary>
        /// These maps are filled only through the SetHci*Timeout methods. A later call for the same
        /// opcode overwrites the earlier value.
        /// </summary>
        private readonly Dictionary<CommandOpcode, TimeSpan> _specificCommandStatusTimeOut;

        private readonly Dictionary<CommandOpcode, TimeSpan> _specificCommandCompletedTimeOut;

        /// <summary>
        /// Initializes a new instance of the NibelungOptionsBuilder class.
        /// Options are set to their default values. See the static class Default
        /// for the specific values
        /// </summary>
        public NibelungOptionsBuilder()
            : this(new NibelungOptions())
        {
        }

        /// <summary>
        /// Initializes a new instance of the NibelungOptionsBuilder class.
        /// Options are initialized to the passed in options.
        /// </summary>
        public NibelungOptionsBuilder(NibelungOptions options)
        {
            if (options == null)
            {
                throw new ArgumentNullException(nameof(options));
            }

            _featureFlags = options.EnabledFeatures;
            _bypassReboot = options.BypassReboot;
            _useAsynchronousIo = options.UseAsynchronousIo;
            _l2CapSignallingMode = options.L2CapSignallingMode;

            _hciCommandResponseTimeout = options.HciCommandResponseTimeout;
            _attCommandResponseTimeout = options.AttCommandResponseTimeout;
            _smpCommandResponseTimeout = options.SmpCommandResponseTimeout;

            _coCSendTimeout = options.CoCSendTimeout;
            _coCDisconnectTimeout = options.CoCDisconnectTimeout;

            // The maps always start empty, even when the options passed in already have
            // per-command timeouts, so those are not carried over.
            _specificCommandStatusTimeOut = new Dictionary<CommandOpcode, TimeSpan>();
            _specificCommandCompletedTimeOut = new Dictionary<CommandOpcode, TimeSpan>();
        }

        /// <summary>
        /// Same as the defaults, except that L2CAP signalling is switched off.
        /// </summary>
        public static NibelungOptionsBuilder MinimumOptions()
        {
            NibelungOptionsBuilder optionsBuilder = new NibelungOptionsBuilder().
                WithL2CapSignallingMode(L2CapSignallingMode.Off);

            return optionsBuilder;
        }

        /// <summary>
        /// Builds a new NibelungOptions object based on the values in the builder.
        /// </summary>
        /// <returns></returns>
        public NibelungOptions Build()
        {
            // The builder's own dictionaries are handed over directly, so a call to Build followed
            // by further Set calls may affect options that were already built.
            return new NibelungOptions(_featureFlags,
                _bypassReboot,
                _useAsynchronousIo,
                _l2CapSignallingMode,
                _hciCommandResponseTimeout,
                _attCommandResponseTimeout,
                _smpCommandResponseTimeout,
                _coCSendTimeout,
                _coCDisconnectTimeout,
                _specificCommandStatusTimeOut,
                _specificCommandCompletedTimeOut);
        }

        /// <summary>
        /// Specifies the the flags representing the enabled features of Nibelung.
        /// It will <em>overwrite</em> the currently set value with the one given, 
        /// so if you want to keep some of the values, while adding others you need to use
        /// The WithFeatures and WithoutFeatures methods.
        /// </summary>
        /// <param name="featureFlags">The feature flag.</param>
        /// <returns>The builder</returns>
        public NibelungOptionsBuilder WithFeatureFlags(FeatureFlags featureFlags)
        {
            _featureFlags = featureFlags;
            return this;
        }

        /// <summary>
        /// Combines the current feature flag state with the provided flags.
        /// </summary>
        /// <param name="featureFlags">The flag(s) to add</param>
        /// <returns>The builder</returns>
        public NibelungOptionsBuilder WithFeatures(FeatureFlags featureFlags)
        {
            _featureFlags |= featureFlags;
            return this;
        }

        /// <summary>
        /// Removes the provided feature flags from the current status.
        /// </summary>
        /// <param name="featureFlags">The flag(s) to remove</param>
        /// <returns>The builder</returns>
        public NibelungOptionsBuilder WithoutFeatures(FeatureFlags featureFlags)
        {
            // Clears only the given bits. Flags that were not set stay unset.
            _featureFlags = _featureFlags & ~featureFlags;
            return this;
        }

        /// <summary>
        /// Not really used anymore, since all boot commands are private CCE commands that are 
        /// accepted in both ROM and RAM applications of the firmware.
        /// </summary>
        /// <param name="bypassReboot"></param>
        /// <returns></returns>
        public NibelungOptionsBuilder WithBypassReboot(bool bypassReboot)
        {
            _bypassReboot = bypassReboot;
            return this;
        }

        /// <summary>
        /// Negative effect on quality of use with BlueGigga, but if you
        /// are using a DK, this can improve performance or at least the CPU load in OSx and Linux.
        /// </summary>
        /// <param name="useAsynchronousIo">If set to true it will make the infrastructure use asynchronous access rather than synchronous to the transport layer.</param>
        /// <returns></returns>
        public NibelungOptionsBuilder WithAsynchronousIo(bool useAsynchronousIo)
        {
            _useAsynchronousIo = useAsynchronousIo;
            return this;
        }

        /// <summary>
        /// Enable or disable signalling mode for L2Cap.
        /// </summary>
        /// <param name="l2CapSignallingMode"></param>
        /// <returns></returns>
        public NibelungOptionsBuilder WithL2CapSignallingMode(L2CapSignallingMode l2CapSignallingMode)
        {
            _l2CapSignallingMode = l2CapSignallingMode;
            return this;
        }

        /// <summary>
        /// Sets the global HCI timeout. 
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public NibelungOptionsBuilder WithHciCommandResponseTimeout(TimeSpan value)
        {
            // The millisecond value is truncated to long, so a negative span smaller than 1 ms
            // passes the check.
            if ((long)value.TotalMilliseconds < 0)
            {
                throw new ArgumentOutOfRangeException(nameof(value), "Must be positive");
            }

            _hciCommandResponseTimeout = value;
            return this;
        }

        /// <summary>
        /// Sets the global ATT timeout
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public NibelungOptionsBuilder WithAttCommandResponseTimeout(TimeSpan value)
        {
            if ((long)value.TotalMilliseconds < 0)
            {
                throw new ArgumentOutOfRangeException(nameof(value), "Must be positive");
            }

            _attCommandResponseTimeout = value;
            return this;
        }

        /// <summary>
        /// Sets the global SMP timeout
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public NibelungOptionsBuilder WithSmpCommandResponseTimeout(TimeSpan value)
        {
            if ((long)value.TotalMilliseconds < 0)
            {
                throw new ArgumentOutOfRangeException(nameof(value), "Must be positive");
            }

            _smpCommandResponseTimeout = value;
            return this;
        }

        /// <summary>
        /// Sets the timeout for sending data over a COC. 
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public NibelungOptionsBuilder WithCoCSendTimeout(TimeSpan value)
        {
            if ((long)value.TotalMilliseconds < 0)
            {
                throw new ArgumentOutOfRangeException(nameof(value), "Must be positive");
            }

            _coCSendTimeout = value;
            return this;
        }

        /// <summary>
        /// Set the timeout for disconnecting a COC.
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public NibelungOptionsBuilder WithCoCDisconnectTimeout(TimeSpan value)
        {
            if ((long)value.TotalMilliseconds < 0)
            {
                throw new ArgumentOutOfRangeException(nameof(value), "Must be positive");
            }

            _coCDisconnectTimeout = value;
            return this;
        }

        /// <summary>
        /// Set a a unique timeout for waiting for a command complete response from the controller. 
        /// </summary>
        /// <param name="commandTimeout">New timeout for the command</param>
        /// <param name="commands">The command that timeouts should be configured for</param>
        /// <exception cref="System.ArgumentOutOfRangeException">commandTimeout - Negative or infinite timeout is not supported.</exception>
        /// <returns></returns>
        public NibelungOptionsBuilder SetHciCommandTimeout(TimeSpan commandTimeout, params CommandOpcode[] commands)
        {
            // Use the ValidateHciTimeout function to throw argument exception if timeout is invalid
            commandTimeout = ValidateHciTimeout(commandTimeout);

            if (commands == null)
            {
                // A null array is treated as an empty one, so only the timeout is validated and
                // nothing is stored.
                commands = Array.Empty<CommandOpcode>();
            }

            foreach (var command in commands)
            {
                // Entries stored before a null entry are kept, so the update can be applied only
                // in part.
                if (command == null)
                {
                    throw new ArgumentNullException(nameof(commands), "Command cannot be null");
                }

                _specificCommandCompletedTimeOut[command] = commandTimeout;
            }

            return this;
        }

        /// <summary>
        /// Set specific timeouts for command complete and command status responses from the controller.
        /// </summary>
        /// <param name="commandStatusTimeout">The timeout for receiving a command status, The Timeout must be positive, or null for the default timeout</param>
        /// <param name="commandCompleteTimeout">The timeout for receiving a command complete, The Timeout must be positive, or null for the default timeout</param>
        /// <param name="commands">The commands to configure</param>
        /// <exception cref="System.ArgumentOutOfRangeException">
        /// commandStatusTimeout - Negative or infinite timeout is not supported.
        /// or
        /// commandCompleteTimeout - Negative or infinite timeout is not supported.
        /// </exception>
        /// <returns>The builder</returns>
        public NibelungOptionsBuilder SetHciCommandTimeout(TimeSpan? commandStatusTimeout, TimeSpan? commandCompleteTimeout, params CommandOpcode[] commands)
        {
            // Use the ValidateHciTimeout function to throw argument exception if timeout is invalid, or use default timeout if set to null.
            commandStatusTimeout = ValidateHciTimeout(commandStatusTimeout);
            // A null timeout falls back to the global HCI timeout current at this call; setting
            // the global timeout later does not change values already stored.
            commandCompleteTimeout = ValidateHciTimeout(commandCompleteTimeout);

            if (commands == null)
            {
                commands = Array.Empty<CommandOpcode>();
            }

            foreach (var command in commands) 
            {
                if (command == null)
                {
                    throw new ArgumentNullException(nameof(commands), "Command cannot be null");
                }

                // Both maps are written for each command, so the status timeout and complete
                // timeout stay paired.
                _specificCommandStatusTimeOut[command] = commandStatusTimeout.Value;
                _specificCommandCompletedTimeOut[command] = commandCompleteTimeout.Value;
            }


            return this;
        }

        /// <summary>
        /// Set a new timeout for waiting for the command to finish e.g. time between the command is sent 
        /// and a command status is received from the controller. 
        /// </summary>
        /// <param name="timeout">New timeout for the command</param>
        /// <param name="commands">The command that timeouts should be configured for</param>
        /// <exception cref="System.ArgumentOutOfRangeException">commandStatusTimeout - Negative or infinite timeout is not supported.</exception>
        /// <returns></returns>
        public NibelungOptionsBuilder SetHciCommandStatusTimeout(TimeSpan? timeout, params CommandOpcode[] commands)
        {
            // Use the ValidateHciTimeout function to throw argument exception if timeout is invalid, or use default timeout if set to null.
            timeout = ValidateHciTimeout(timeout);

            if (commands == null)
            {
                commands = Array.Empty<CommandOpcode>();
            }

            foreach (var command in commands)
            {
                if (command == null)
                {
                    throw new ArgumentNullException(nameof(commands), "Command cannot be null");
                }

                _specificCommandStatusTimeOut[command] = timeout.Value;
            }

            return this;
        }

        /// <summary>
        /// Set a new timeout for waiting for a command complete. This is the time between the command have been sent,
        /// and a command complete is received from the controller. 
        /// </summary>
        /// <param name="timeout">New timeout for the command</param>
        /// <param name="commands">The command that timeouts should be configured for</param>
        /// <exception cref="System.ArgumentOutOfRangeException">commandCompleteCommandTimeout - Negative or infinite timeout is not supported.</exception>
        /// <returns></returns>
        public NibelungOptionsBuilder SetHciCommandCompleteTimeout(TimeSpan? timeout, params CommandOpcode[] commands)
        {
            // Use the ValidateHciTimeout function to throw argument exception if timeout is invalid, or use default timeout if set to null.
            timeout = ValidateHciTimeout(timeout);

            if (commands == null)
            {
                commands = Array.Empty<CommandOpcode>();
            }

            foreach (var command in commands)
            {
                if (command == null)
                {
                    throw new ArgumentNullException(nameof(commands), "Command cannot be null");
                }

                _specificCommandCompletedTimeOut[command] = timeout.Value;
            }

            return this;
        }

        /// <summary>
        /// Turns a null timeout into the global HCI timeout, and rejects negative values using the
        /// same truncation as the With methods.
        /// </summary>
        private TimeSpan ValidateHciTimeout(TimeSpan? timeout)
        {
            if (!timeout.HasValue)
            {
                timeout = _hciCommandResponseTimeout;
            }
            else if ((long)timeout.Value.TotalMilliseconds < 0)
            {
                throw new ArgumentOutOfRangeException("timeout", "Must be positive");
            }

            return timeout.Value;
        }

        ///  <summary>
        /// Returns a string that represents the current object.
        ///  </summary>
        ///  <returns>
        /// A string that represents the current object.
        ///  </returns>
        public override string ToString()
        {
            // Builds a fresh options object on each call just to format it.
            return Build().ToString();
        }
    }
}

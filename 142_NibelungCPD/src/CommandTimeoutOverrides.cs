/*
 * Holds per-opcode HCI command timeouts in a lookup keyed by CommandOpcode. Each entry is a
 * TimeoutOverride that carries either one timeout or a separate status/complete pair.
 * IsSingleTimeout tells a reader of an entry which form it holds.
 */
using System;
using System.Collections.Generic;
using CyveZo.Nibelung.Communication.Base.HCI;

namespace Nibelung.CPD
{
    internal static class CommandTimeoutOverrides
    {
        /// <summary>
        /// Of the nine entries, LeConnectionUpdate and ReadRemoteVersionInfo get a status/complete
        /// pair; the other seven use the one-argument constructor and carry a single timeout.
        /// </summary>
        public static readonly IDictionary<CommandOpcode, TimeoutOverride> Overrides =
            new Dictionary<CommandOpcode, TimeoutOverride>
            {
                [CommandOpcode.LeConnectionUpdate] = new TimeoutOverride(
                    CpdInternalConsts.HciCommands.DefaultLeConnectionUpdateCommandStatusTimeout,
                    CpdInternalConsts.HciCommands.DefaultLeConnectionUpdateCommandCompleteTimeout),

                [CommandOpcode.LeSetScanEnable] = new TimeoutOverride(
                    CpdInternalConsts.HciCommands.DefaultLeSetScanEnableTimeout),

                [CommandOpcode.JalvivikSetScanEnable] = new TimeoutOverride(
                    CpdInternalConsts.HciCommands.DefaultGnSetScanEnableTimeout),

                [CommandOpcode.LeSetScanParameters] = new TimeoutOverride(
                    CpdInternalConsts.HciCommands.DefaultLeSetScanParametersTimeout),

                [CommandOpcode.ReadRemoteVersionInfo] = new TimeoutOverride(
                    CpdInternalConsts.HciCommands.DefaultReadRemoteVersionInfoCommandStatusTimeout,
                    CpdInternalConsts.HciCommands.DefaultReadRemoteVersionInfoCommandCompleteTimeout),

                [CommandOpcode.ReadRSSI] = new TimeoutOverride(
                    CpdInternalConsts.HciCommands.DefaultReadRSSICommandTimeout),

                [CommandOpcode.LeSetDataLength] = new TimeoutOverride(
                    CpdInternalConsts.HciCommands.DefaultSetDataLengthCommandTimeout),

                [CommandOpcode.ReadBluetoothControllerAddress] = new TimeoutOverride(
                    CpdInternalConsts.HciCommands.DefaultReadBluetoothControllerAddressTimeout),

                [CommandOpcode.LeStartEncryption] = new TimeoutOverride(
                    CpdInternalConsts.HciCommands.DefaultLeStartEncryptionTimeout),
            };

        /// <summary>
        /// Two shapes share one type: a single timeout lives in StatusTimeout with CompleteTimeout
        /// null, and a pair fills both fields.
        /// </summary>
        public class TimeoutOverride
        {
            public readonly TimeSpan StatusTimeout;
            public readonly TimeSpan? CompleteTimeout;

            /// <summary>
            /// True whenever CompleteTimeout is null. That happens with the one-argument
            /// constructor, and also when null is passed to the two-argument one.
            /// </summary>
            public bool IsSingleTimeout => !this.CompleteTimeout.HasValue;

            public TimeoutOverride(TimeSpan statusTimeout, TimeSpan? completeTimeout)
            {
                this.StatusTimeout = statusTimeout;
                this.CompleteTimeout = completeTimeout;
            }

            /// <summary>
            /// Leaves CompleteTimeout null, so IsSingleTimeout is true for overrides built here.
            /// </summary>
            public TimeoutOverride(TimeSpan timeout)
            {
                this.StatusTimeout = timeout;
                this.CompleteTimeout = null;
            }
        }
    }
}

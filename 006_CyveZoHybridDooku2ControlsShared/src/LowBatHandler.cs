/*
 * Reads a hearing instrument's battery state over a channel, mostly from named firmware variables,
 * or over Bluetooth GATT through OsEventHandlerShared for rechargeability and level. Every public
 * method rejects a null channel. The variable path is taken when the channel uses the Firmware
 * protocol or has direct memory access granted; any other protocol either goes to GATT or throws
 * NotSupportedException. Health reads turn a failure into a minimum value, while the voltage reads
 * let read errors reach the caller.
 */
using System;
using CyveZo.Ratatosk;
using CyveZo.Ratatosk.Communication;
using CyveZo.Ratatosk.Product;


namespace CyveZo.Hybrid.Dooku2.Controls.Shared
{
    /// <summary>
    /// Reads battery state information from the hearing instrument
    /// </summary>
    public class LowBatHandler : BlackboardComponent
    {
        /// <summary>
        /// Values compared against the battery type read from the device; only LithiumIon is used,
        /// as the rechargeable case.
        /// </summary>
        private enum BatteryType
        {
            Default = 0,
            ZincAir = 1,
            LithiumIon = 2,
        }

        /// <summary>
        /// Names looked up in Blackboard.Firmware.Variables. osBatteryHealth serves both the health
        /// check and the battery level.
        /// </summary>
        private const string OsBatteryHealthName = "osBatteryHealth";
		private const string OsBatteryRechargeAbilityName = "osBatteryType";
        private const string OsBatteryRawLevel = "osBatteryRawLevel";
        private const string OsBatteryRawLevelMax = "osBatteryRawLevelMax";
        private const string OsBatteryRawLevelMin = "osBatteryRawLevelMin";

        public bool IsBatteryOk(Channel channel)
        {
            // Keeps only the ok flag, which is also false when the read failed.
            return this.IsBatteryOkWithAnswer(channel).First;
        }

		public bool IsHiRechargable(Channel channel)
        {
			if (channel == null)
            {
                throw new ArgumentNullException("channel");
            }

            // Firmware or direct memory access is checked first, so a GATT channel with direct
            // memory access granted still reads the variable.
            if ((channel.CurrentProtocol == Protocols.Firmware) || channel.IsDirectMemoryAccessGranted)
            {
				var rechargeAbilityVariable = Blackboard.Firmware.Variables[OsBatteryRechargeAbilityName];
				rechargeAbilityVariable.Read(channel);
                // The battery type is 2 when rechargeable 
				return ((short)rechargeAbilityVariable.Value == (short)BatteryType.LithiumIon);
            }
            else if (channel.CurrentProtocol == Protocols.BluetoothGatt)
            {
                // Discover service mode attribute
                short attribute = 2;

                // Request the battery type via Service Control GATT Characteristic.
                short executedCommand = (short)OsEventHandlerShared.DfuCommands.BatteryType;

                // Nothing here catches errors from the service-mode read, so they reach the
                // caller.
                short result = (short)OsEventHandlerShared.ReadGattCharateristicInServiceMode(channel, attribute, (OsEventHandlerShared.DfuCommands)executedCommand);

                // The battery type is 2 when rechargeable 
                return (result == (short)BatteryType.LithiumIon);
            }
            else
            {
                throw new NotSupportedException("Unsupported protocol: " + channel.CurrentProtocol.ToString());
            }
        }

        public Pair<bool, int> IsBatteryOkWithAnswer(Channel channel)
        {
            if (channel == null)
            {
                throw new ArgumentNullException("channel");
            }

            // Unlike IsHiRechargable, there is no GATT path here; only Firmware or
            // direct-memory-access channels are served.
            if ((channel.CurrentProtocol != Protocols.Firmware) && !channel.IsDirectMemoryAccessGranted)
            {
                throw new NotSupportedException("Unsupported protocol: " + channel.CurrentProtocol.ToString() + " since Direct memoryaccess is not granted");
            }
            VariableSymbol osBatteryHealthSymbol = Blackboard.Firmware.Variables[OsBatteryHealthName];
            try
            {
                osBatteryHealthSymbol.Read(channel);
                short batteryHealth = (short)osBatteryHealthSymbol.Value;
                // Health above 1 counts as ok: 2 gives (true, 2) and 1 gives (false, 1).
                return new Pair<bool, int>(batteryHealth > 1, (int)batteryHealth);
            }
            catch
            {
                // Any failure of the read or the cast yields (false, Int32.MinValue), so callers
                // can tell a failed read from a low reading by the second value.
                return new Pair<bool, int>(false, Int32.MinValue);
            }
        }

        public short ReadBatteryLevel(Channel channel)
        {
            if (channel == null)
            {
                throw new ArgumentNullException("channel");
            }

            short batteryHealth;

            if ((channel.CurrentProtocol == Protocols.Firmware) || channel.IsDirectMemoryAccessGranted)
            {
                VariableSymbol osBatteryHealthSymbol = Blackboard.Firmware.Variables[OsBatteryHealthName];

                try
                {
                    osBatteryHealthSymbol.Read(channel);
                    batteryHealth = (short)osBatteryHealthSymbol.Value;
                }
                catch
                {
                    // Int16.MinValue (-32768) marks a failed read in the returned level.
                    batteryHealth = Int16.MinValue;
                }
            }
            else if (channel.CurrentProtocol == Protocols.BluetoothGatt)
            {
                // Discover service mode attribute
                short attribute = 2;

                // Request the battery level via Service Control GATT Characteristic.
                short executedCommand = (short)OsEventHandlerShared.DfuCommands.BatteryLevel;

                // The GATT result is returned directly, outside the catch used for the variable
                // path.
                return (short)OsEventHandlerShared.ReadGattCharateristicInServiceMode(channel, attribute, (OsEventHandlerShared.DfuCommands)executedCommand);
            }
            else
            {
                throw new NotSupportedException("Unsupported protocol: " + channel.CurrentProtocol.ToString());
            }

            return batteryHealth;
        }

        public short ReadBatteryVoltage(Channel channel)
        {
            if (channel == null)
            {
                throw new ArgumentNullException("channel");
            }

            // The voltage reads have no GATT path and no catch, so errors from reading the
            // variable propagate.
            if ((channel.CurrentProtocol != Protocols.Firmware) && !channel.IsDirectMemoryAccessGranted)
            {
                throw new NotSupportedException("Unsupported protocol: " + channel.CurrentProtocol.ToString() + " since Direct memoryaccess is not granted");
            }

            VariableSymbol osVoltageSymbol = Blackboard.Firmware.Variables[OsBatteryRawLevel];
            osVoltageSymbol.Read(channel);
            return (short)osVoltageSymbol.Value;
        }

        public short ReadMinimumBatteryVoltage(Channel channel)
        {
            if (channel == null)
            {
                throw new ArgumentNullException("channel");
            }

            if ((channel.CurrentProtocol != Protocols.Firmware) && !channel.IsDirectMemoryAccessGranted)
            {
                throw new NotSupportedException("Unsupported protocol: " + channel.CurrentProtocol.ToString() + " since Direct memoryaccess is not granted");
            }

            VariableSymbol osVoltageMinimumSymbol = Blackboard.Firmware.Variables[OsBatteryRawLevelMin];
            osVoltageMinimumSymbol.Read(channel);
            return (short)osVoltageMinimumSymbol.Value;
        }

        public short ReadMaximumBatteryVoltage(Channel channel)
        {
            if (channel == null)
            {
                throw new ArgumentNullException("channel");
            }

            if ((channel.CurrentProtocol != Protocols.Firmware) && !channel.IsDirectMemoryAccessGranted)
            {
                throw new NotSupportedException("Unsupported protocol: " + channel.CurrentProtocol.ToString() + " since Direct memoryaccess is not granted");
            }

            VariableSymbol osVoltageMaximumSymbol = Blackboard.Firmware.Variables[OsBatteryRawLevelMax];
            osVoltageMaximumSymbol.Read(channel);
            return (short)osVoltageMaximumSymbol.Value;
        }
    }
}

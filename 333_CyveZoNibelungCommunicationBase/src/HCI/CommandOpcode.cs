using System;
using System.Collections.Generic;
using System.Linq;

namespace CyveZo.Nibelung.Communication.Base.HCI
{
    /// <summary>
    /// An HCI command opcode: the group (OGF) and command (OCF) fields and the command's name.
    /// Standard groups take the upper 6 bits (OGF &lt;&lt; 10); the proprietary groups of the dongle
    /// (0xFC, 0xFD, 0xFE) are the opcode's high byte. Every opcode created is registered by value.
    /// </summary>
    public class CommandOpcode : IEquatable<CommandOpcode>
    {
        private static readonly object RegistryLock = new object();
        private static readonly Dictionary<ushort, CommandOpcode> Registry = new Dictionary<ushort, CommandOpcode>();

        /// <summary>
        /// No command: the controller's own Command Complete that reports free command buffers.
        /// </summary>
        public static readonly CommandOpcode NOP = new CommandOpcode(OpcodeGroupField.None, 0x0000, "NOP");

        // Link control
        public static readonly CommandOpcode Disconnect = new CommandOpcode(OpcodeGroupField.LinkControl, 0x0006, "Disconnect");
        public static readonly CommandOpcode ReadRemoteVersionInfo = new CommandOpcode(OpcodeGroupField.LinkControl, 0x001D, "ReadRemoteVersionInfo");

        // Controller and baseband
        public static readonly CommandOpcode SetEventMask = new CommandOpcode(OpcodeGroupField.HCIControlAndBaseband, 0x0001, "SetEventMask");
        public static readonly CommandOpcode Reset = new CommandOpcode(OpcodeGroupField.HCIControlAndBaseband, 0x0003, "Reset");
        public static readonly CommandOpcode ReadTransmitPowerLevel = new CommandOpcode(OpcodeGroupField.HCIControlAndBaseband, 0x002D, "ReadTransmitPowerLevel");

        // Informational parameters
        public static readonly CommandOpcode ReadLocalVersionInfo = new CommandOpcode(OpcodeGroupField.InfoParameters, 0x0001, "ReadLocalVersionInfo");
        public static readonly CommandOpcode ReadLocalSupportedCommands = new CommandOpcode(OpcodeGroupField.InfoParameters, 0x0002, "ReadLocalSupportedCommands");
        public static readonly CommandOpcode ReadLocalSupportedFeatures = new CommandOpcode(OpcodeGroupField.InfoParameters, 0x0003, "ReadLocalSupportedFeatures");
        public static readonly CommandOpcode ReadBufferSize = new CommandOpcode(OpcodeGroupField.InfoParameters, 0x0005, "ReadBufferSize");
        public static readonly CommandOpcode ReadBluetoothControllerAddress = new CommandOpcode(OpcodeGroupField.InfoParameters, 0x0009, "ReadBluetoothControllerAddress");

        // Status parameters
        public static readonly CommandOpcode ReadRSSI = new CommandOpcode(OpcodeGroupField.StatusParameters, 0x0005, "ReadRSSI");

        // LE controller
        public static readonly CommandOpcode LeSetEventMask = new CommandOpcode(OpcodeGroupField.LeController, 0x0001, "LeSetEventMask");
        public static readonly CommandOpcode LeReadBufferSize = new CommandOpcode(OpcodeGroupField.LeController, 0x0002, "LeReadBufferSize");
        public static readonly CommandOpcode LeReadLocalSupportedFeatures = new CommandOpcode(OpcodeGroupField.LeController, 0x0003, "LeReadLocalSupportedFeatures");
        public static readonly CommandOpcode LeSetRandomAddress = new CommandOpcode(OpcodeGroupField.LeController, 0x0005, "LeSetRandomAddress");
        public static readonly CommandOpcode LeSetAdvertisingParameters = new CommandOpcode(OpcodeGroupField.LeController, 0x0006, "LeSetAdvertisingParameters");
        public static readonly CommandOpcode LeSetAdvertisingData = new CommandOpcode(OpcodeGroupField.LeController, 0x0008, "LeSetAdvertisingData");
        public static readonly CommandOpcode LeSetScanResponseData = new CommandOpcode(OpcodeGroupField.LeController, 0x0009, "LeSetScanResponseData");
        public static readonly CommandOpcode LeSetAdvertiseEnable = new CommandOpcode(OpcodeGroupField.LeController, 0x000A, "LeSetAdvertiseEnable");
        public static readonly CommandOpcode LeSetScanParameters = new CommandOpcode(OpcodeGroupField.LeController, 0x000B, "LeSetScanParameters");
        public static readonly CommandOpcode LeSetScanEnable = new CommandOpcode(OpcodeGroupField.LeController, 0x000C, "LeSetScanEnable");
        public static readonly CommandOpcode LeCreateConnection = new CommandOpcode(OpcodeGroupField.LeController, 0x000D, "LeCreateConnection");
        public static readonly CommandOpcode LeCreateConnectionCancel = new CommandOpcode(OpcodeGroupField.LeController, 0x000E, "LeCreateConnectionCancel");
        public static readonly CommandOpcode LeReadWhiteListSize = new CommandOpcode(OpcodeGroupField.LeController, 0x000F, "LeReadWhiteListSize");
        public static readonly CommandOpcode LeClearWhiteList = new CommandOpcode(OpcodeGroupField.LeController, 0x0010, "LeClearWhiteList");
        public static readonly CommandOpcode LeAddDeviceToWhiteList = new CommandOpcode(OpcodeGroupField.LeController, 0x0011, "LeAddDeviceToWhiteList");
        public static readonly CommandOpcode LeRemoveDeviceFromWhiteList = new CommandOpcode(OpcodeGroupField.LeController, 0x0012, "LeRemoveDeviceFromWhiteList");
        public static readonly CommandOpcode LeConnectionUpdate = new CommandOpcode(OpcodeGroupField.LeController, 0x0013, "LeConnectionUpdate");
        public static readonly CommandOpcode LeSetHostChannelClassification = new CommandOpcode(OpcodeGroupField.LeController, 0x0014, "LeSetHostChannelClassification");
        public static readonly CommandOpcode LeReadChannelMap = new CommandOpcode(OpcodeGroupField.LeController, 0x0015, "LeReadChannelMap");
        public static readonly CommandOpcode LeReadRemoteUsedFeatures = new CommandOpcode(OpcodeGroupField.LeController, 0x0016, "LeReadRemoteUsedFeatures");
        public static readonly CommandOpcode LeStartEncryption = new CommandOpcode(OpcodeGroupField.LeController, 0x0019, "LeStartEncryption");
        public static readonly CommandOpcode LeReadSupportedStates = new CommandOpcode(OpcodeGroupField.LeController, 0x001C, "LeReadSupportedStates");
        public static readonly CommandOpcode LeReceiverTest = new CommandOpcode(OpcodeGroupField.LeController, 0x001D, "LeReceiverTest");
        public static readonly CommandOpcode LeTransmitterTest = new CommandOpcode(OpcodeGroupField.LeController, 0x001E, "LeTransmitterTest");
        public static readonly CommandOpcode LeSetDataLength = new CommandOpcode(OpcodeGroupField.LeController, 0x0022, "LeSetDataLength");
        public static readonly CommandOpcode LeReadDefaultDataLength = new CommandOpcode(OpcodeGroupField.LeController, 0x0023, "LeReadDefaultDataLength");
        public static readonly CommandOpcode LeWriteDefaultDataLength = new CommandOpcode(OpcodeGroupField.LeController, 0x0024, "LeWriteDefaultDataLength");
        public static readonly CommandOpcode LeAddDeviceToResolvingList = new CommandOpcode(OpcodeGroupField.LeController, 0x0027, "LeAddDeviceToResolvingList");
        public static readonly CommandOpcode LeClearResolvingList = new CommandOpcode(OpcodeGroupField.LeController, 0x0029, "LeClearResolvingList");
        public static readonly CommandOpcode LeSetAddressResolutionEnable = new CommandOpcode(OpcodeGroupField.LeController, 0x002D, "LeSetAddressResolutionEnable");

        // The dongle's own commands, answered by the controller alone
        public static readonly CommandOpcode ExtReset = new CommandOpcode(OpcodeGroupField.Proprietary, 0x0001, "ExtReset", true);
        public static readonly CommandOpcode JalvivikHciEcho = new CommandOpcode(OpcodeGroupField.ProprietaryNrf, 0x0001, "JalvivikHciEcho", true);
        public static readonly CommandOpcode JalvivikSetScanEnable = new CommandOpcode(OpcodeGroupField.ProprietaryNrf, 0x0002, "JalvivikSetScanEnable", true);
        public static readonly CommandOpcode JalvivikSetSchedulingRate = new CommandOpcode(OpcodeGroupField.ProprietaryNrf, 0x0003, "JalvivikSetSchedulingRate", true);
        public static readonly CommandOpcode JalvivikSetTxPowerLevelCommand = new CommandOpcode(OpcodeGroupField.ProprietaryNrf, 0x0004, "JalvivikSetTxPowerLevelCommand", true);
        public static readonly CommandOpcode JalvivikProximityCommand = new CommandOpcode(OpcodeGroupField.ProprietaryNrf, 0x0005, "JalvivikProximityCommand", true);
        public static readonly CommandOpcode JalvivikGetSupportedSecurityCredentials = new CommandOpcode(OpcodeGroupField.ProprietaryNrf, 0x0006, "JalvivikGetSupportedSecurityCredentials", true);
        public static readonly CommandOpcode JalvivikGetFittingAuthCertificate = new CommandOpcode(OpcodeGroupField.ProprietaryNrf, 0x0007, "JalvivikGetFittingAuthCertificate", true);
        public static readonly CommandOpcode JalvivikGetFittingAuthKeys = new CommandOpcode(OpcodeGroupField.ProprietaryNrf, 0x0008, "JalvivikGetFittingAuthKeys", true);
        public static readonly CommandOpcode JalvivikGetFittingAuthSessionToken = new CommandOpcode(OpcodeGroupField.ProprietaryNrf, 0x0009, "JalvivikGetFittingAuthSessionToken", true);
        public static readonly CommandOpcode JalvivikPicCommand = new CommandOpcode(OpcodeGroupField.ProprietaryPic, 0x0001, "JalvivikPicCommand", true);

        protected CommandOpcode(OpcodeGroupField ogf, ushort ocf, string name)
            : this(ogf, ocf, name, false)
        {
        }

        protected CommandOpcode(OpcodeGroupField ogf, ushort ocf, string name, bool controllerOnlyCommand)
        {
            Ogf = ogf;
            Ocf = ocf;
            Name = name ?? throw new ArgumentNullException(nameof(name));
            ControllerOnlyCommand = controllerOnlyCommand;
            Value = (byte)ogf > 0x3F
                ? (ushort)(((byte)ogf << 8) | (ocf & 0xFF))
                : (ushort)(((byte)ogf << 10) | (ocf & 0x03FF));

            lock (RegistryLock)
            {
                Registry[Value] = this;
            }
        }

        public OpcodeGroupField Ogf { get; }

        public ushort Ocf { get; }

        public ushort Value { get; }

        public string Name { get; }

        /// <summary>
        /// True for the dongle's own commands, which the controller answers without the air.
        /// </summary>
        public bool ControllerOnlyCommand { get; }

        /// <summary>
        /// The command carries a connection handle, and its answers belong to that connection.
        /// </summary>
        public bool ConnectionSpecific =>
            this == Disconnect || this == ReadRemoteVersionInfo || this == ReadTransmitPowerLevel || this == ReadRSSI ||
            this == LeConnectionUpdate || this == LeReadChannelMap || this == LeReadRemoteUsedFeatures ||
            this == LeStartEncryption || this == LeSetDataLength;

        /// <summary>
        /// The controller may answer it without a command having been sent.
        /// </summary>
        public bool AllowResponseWithoutRequest => this == NOP;

        public static IEnumerable<CommandOpcode> GetRegisteredOpcodes()
        {
            lock (RegistryLock)
            {
                return Registry.Values.ToArray();
            }
        }

        public static IDictionary<ushort, string> GetRegisteredOpcodeValues()
        {
            lock (RegistryLock)
            {
                return Registry.ToDictionary(r => r.Key, r => r.Value.Name);
            }
        }

        /// <summary>
        /// The registered opcode of the value, or null.
        /// </summary>
        public static CommandOpcode FromValue(ushort value)
        {
            lock (RegistryLock)
            {
                return Registry.TryGetValue(value, out var opcode) ? opcode : null;
            }
        }

        public static implicit operator ushort(CommandOpcode opcode)
        {
            if (opcode == null) throw new ArgumentNullException(nameof(opcode));

            return opcode.Value;
        }

        public bool Equals(CommandOpcode other) => !ReferenceEquals(other, null) && Value == other.Value;

        public override bool Equals(object obj) => Equals(obj as CommandOpcode);

        public override int GetHashCode() => Value;

        public static bool operator ==(CommandOpcode left, CommandOpcode right) => ReferenceEquals(left, null) ? ReferenceEquals(right, null) : left.Equals(right);

        public static bool operator !=(CommandOpcode left, CommandOpcode right) => !(left == right);

        public override string ToString() => $"{Name} (0x{Value:X4})";
    }
}

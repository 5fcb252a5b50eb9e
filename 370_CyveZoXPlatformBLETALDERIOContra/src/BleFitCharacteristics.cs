namespace CyveZo.XPlatform.BLE.TALDERIO.Contracts
{
    using System;
    using Ble.Contracts;

    /// <summary>
    /// Fitting service. The UUID strings are consts; the Uuid fields, names and byte sequences are
    /// static readonly fields built from them.
    /// </summary>
    public static class BleFitCharacteristics
    {
        /// <summary>
        /// A malformed string in any of these consts makes new Guid throw while the type is
        /// initialised. After that, every member of the type fails with
        /// TypeInitializationException.
        /// </summary>
        public const string ServiceUuidString = "A53062B9-7DFD-446C-BCA5-1E13269560BD";

        /// <summary>
        /// FitAssignUuidString
        /// </summary>
        public const string FitAssignUuidString = "61ED233B-461D-48C4-884D-80DB615CC40B";

        /// <summary>
        /// BeepUuidString
        /// </summary>
        public const string BeepUuidString = "0A0659E3-1EAD-4D9A-A034-8A840592DE62";

        /// <summary>
        /// FITEventUuidString
        /// </summary>
        public const string FITEventUuidString = "55E9FA58-E0DF-4546-8027-DE914586DFD6";

        /// <summary>
        /// FitCommandUuidString
        /// </summary>
        public const string FitCommandUuidString = "E6CEFAAA-2685-4478-8324-AE55DD01DAA8";

        /// <summary>
        /// ReconfigurationIdCommand
        /// </summary>
        public const byte ReconfigurationIdCommand = 2;

        /// <summary>
        /// FitWriteLargeBufferUuidString
        /// </summary>
        public const string FitWriteLargeBufferUuidString = "48B2E3C1-6A26-4EA0-AF52-7D25C386AAD9";

        /// <summary>
        /// FitNotifyUuidString
        /// </summary>
        public const string FitNotifyUuidString = "1BCD1F06-1E72-4DAD-8EDB-8BFAEB4FE812";

        /// <summary>
        /// NegotiatedPacketDataLengthUuidString
        /// </summary>
        public const string NegotiatedPacketDataLengthUuidString = "DE1E1FD9-6056-4D89-8C49-5C3907AB694F";

        /// <summary>
        /// SecurityCapabilitiesUuidString
        /// </summary>
        public const string SecurityCapabilitiesUuidString = "DEB1C8C1-EC5E-42D3-9D0F-4D108A3C612C";

        /// <summary>
        /// SecurityChallengeResponseUuidString
        /// </summary>
        public const string SecurityChallengeResponseUuidString = "6EAE2D11-57A1-43BF-BE4A-6326D0D94E88";

        /// <summary>
        /// BatteryStatusName
        /// </summary>
        public const string BatteryStatusName = "FITBatteryLevel";

        /// <summary>
        /// BatteryStatusUuidString
        /// </summary>
        public const string BatteryStatusUuidString = "539E6EA0-31E5-485A-A5A2-39FB763F0E08";

        /// <summary>
        /// HiStateUuidString
        /// </summary>
        public const string HiStateUuidString = "7A62B786-F2EF-4AFB-9AA8-81CC62A25862";

        /// <summary>
        /// BootCommandUuidString
        /// </summary>
        public const string BootCommandUuidString = "B69669B0-EFFB-4568-9862-7D82F3391170";

        /// <summary>
        /// FitReceiverDataCommand
        /// </summary>
        public const string FitReceiverDataCommand = "FitReceiverDataCommand";

        /// <summary>
        /// FitReceiverDataCommandUuidString
        /// </summary>
        public const string FitReceiverDataCommandUuidString = "611335B0-1326-4189-8325-36986BF4F69C";

        /// <summary>
        /// FitFittingData
        /// </summary>
        public const string FitFittingDataName = "FITFittingData";

        /// <summary>
        /// FitFittingDataUuidString
        /// </summary>
        public const string FitFittingDataUuidString = "BF41A31E-7619-42C2-AA34-5F434D16DD5F";

        /// <summary>
        /// Gets the fitting service Uuid
        /// </summary>
        public static readonly Uuid FittingServiceUuid = new Uuid(new System.Guid(ServiceUuidString));

        /// <summary>
        /// AssignName
        /// </summary>
        public static readonly string AssignName = "FITAssign";
        /// <summary>
        /// AssignUuid
        /// </summary>
        public static readonly Uuid AssignUuid = new Uuid(new System.Guid(FitAssignUuidString));

        /// <summary>
        /// BeepName
        /// </summary>
        public static readonly string BeepName = "FITBeep";
        /// <summary>
        /// HearingAidFit Characteristic Uuid for "Beep"
        /// </summary>
        public static readonly Uuid BeepUuid = new Uuid(new Guid(BeepUuidString));

        /// <summary>
        /// EventName
        /// </summary>
        public static readonly string EventName = "FITEvent";
        /// <summary>
        /// EventUuid
        /// </summary>
        public static readonly Uuid EventUuid = new Uuid(new Guid(FITEventUuidString));

        /// <summary>
        /// FitCommand Name
        /// </summary>
        public static readonly string CommandBufferName = "FITCmd";
        /// <summary>
        /// Command stored in RAM
        /// </summary>
        public static readonly Uuid CommandBufferUuid = new Uuid(new Guid(FitCommandUuidString));

        /// <summary>
        /// FITWriteLargeBufferName
        /// </summary>
        public static readonly string WriteLargeBufferName = "FITWriteRAM";

        /// <summary>
        /// FitWriteRam
        /// </summary>
        public static readonly short FitWriteRam = 0;

        /// <summary>
        /// FitUpdateAdl
        /// </summary>
        public static readonly short FitUpdateAdl = 1;

        /// <summary>
        /// FitReconfigure
        /// </summary>
        public static readonly short FitReconfigure = 2;

        /// <summary>
        /// FitDfsFeatureDataCommit
        /// </summary>
        public static readonly short FitDfsFeatureDataCommit = 3;

        /// <summary>
        /// FitDoNotBootFlagCommit
        /// </summary>
        public static readonly short FitDoNotBootFlagCommit = 3;

        /// <summary>
        /// FitDfuModeFlagCommit
        /// </summary>
        public static readonly short FitDfuModeFlagCommit = 8;

        /// <summary>
        /// Gets the Uuid for the large write to ram.
        /// </summary>
        public static readonly Uuid WriteLargeBufferUuid = new Uuid(new Guid(FitWriteLargeBufferUuidString));

        /// <summary>
        /// FITNotifyName
        /// </summary>
        public static readonly string NotifyName = "FITNotify";

        /// <summary>
        /// FITNotifyUuid
        /// </summary>
        public static readonly Uuid NotifyUuid = new Uuid(new Guid(FitNotifyUuidString));

        /// <summary>
        /// NegotiatedPacketDataLengthName
        /// </summary>
        public static readonly string NegotiatedPacketDataLengthName = "FITMtu";

        /// <summary>
        /// NegotiatedPacketDataLengthUuid
        /// </summary>
        public static readonly Uuid NegotiatedPacketDataLengthUuid = new Uuid(new Guid(NegotiatedPacketDataLengthUuidString));

        /// <summary>
        /// SecurityCapabilitiesName
        /// </summary>
        public static readonly string SecurityCapabilitiesName = "FITSecurityCap";

        /// <summary>
        /// SecurityCapabilitiesUuid
        /// </summary>
        public static readonly Uuid SecurityCapabilitiesUuid = new Uuid(new Guid(SecurityCapabilitiesUuidString));

        /// <summary>
        /// SecurityName
        /// </summary>
        public static readonly string SecurityChallengeResponseName = "FITSecurity";

        /// <summary>
        /// SecurityChallengeResponseUuid
        /// </summary>
        public static readonly Uuid SecurityChallengeResponseUuid = new Uuid(new Guid(SecurityChallengeResponseUuidString));

        /// <summary>
        /// BatteryStatusUuid
        /// </summary>
        public static readonly Uuid BatteryStatusUuid = new Uuid(new Guid(BatteryStatusUuidString));

        /// <summary>
        /// HiStateName
        /// </summary>
        public static readonly string HiState = "FIThiState";

        /// <summary>
        /// HiStateUuid
        /// </summary>
        public static readonly Uuid HiStateUuid = new Uuid(new Guid(HiStateUuidString));

        /// <summary>
        /// Assign success response
        /// </summary>
        public static readonly byte[] AssignSuccess = { 0x11, 0x00, 0x00, 0x00 };

        /// <summary>
        /// FittingModeCommand
        /// </summary>
        public static readonly byte[] FittingModeCommand = { 0x3D, 0x00, 0x01, 0x00 };

        /// <summary>
        /// Enter fitting success
        /// </summary>
        public static readonly byte[] FittingModeCommandSuccess = { 0x13, 0x3D, 0x00, 0x00 };

        /// <summary>
        /// Event notification to main controller halt execution main id
        /// </summary>
        public static readonly byte FitEventNotificationMainId = 0x13;

        /// <summary>
        /// Write RAM notify main id
        /// </summary>
        public static readonly byte FitWriteRamNotifiy = 0x3C;

        /// <summary>
        /// Fitting commit and start data logging command
        /// </summary>
        public static readonly byte[] CommandBufferExecuteCommand = { 0x1A, 0x00 };

        /// <summary>
        /// Fitting commit and start data logging success
        /// </summary>
        public static readonly byte[] CommandBufferExecutionSuccess = { 0x14, 0x00, 0xFF, 0xFF };

        /// <summary>
        /// BootCommand
        /// </summary>
        public static readonly string BootCommand = "FitBootCommand";

        /// <summary>
        /// BootCommandUuid
        /// </summary>
        public static readonly Uuid BootCommandUuid = new Uuid(new Guid(BootCommandUuidString));

        /// <summary>
        /// FitReceiverDataCommandUuid
        /// </summary>
        public static readonly Uuid FitReceiverDataCommandUuid = new Uuid(new Guid(FitReceiverDataCommandUuidString));

        /// <summary>
        /// FitFittingDataUuid
        /// </summary>
        public static readonly Uuid FitFittingDataUuid = new Uuid(new Guid(FitFittingDataUuidString));
    }
}

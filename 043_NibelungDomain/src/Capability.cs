/*
 * Declares two bit-level encodings: a flag set of LE features with one bit per feature, from bit 0
 * to bit 27, and a byte-sized set of transmit power levels whose Description attributes give the
 * display text.
 */
using System;

namespace Nibelung.Domain
{
    [Flags]
    public enum LeSupportedFeatures : ulong
    {
        None = 0,
        LEEncryption = 1 << 0,
        ConnectionParametersRequestProcedure = 1 << 1,
        ExtendedRejectIndication = 1 << 2,
        SlaveInitiatedFeaturesExchange = 1 << 3,
        LEPing = 1 << 4,
        LEDataPacketLengthExtension = 1 << 5,
        LLPrivacy = 1 << 6,
        ExtendedScannerFilterPolicies = 1 << 7,
        LE2MPhy = 1 << 8,
        StableModulationIndexTransmitter = 1 << 9,
        StableModulationIndexReceiver = 1 << 10,
        LECodedPhy = 1 << 11,
        LEExtendedAdvertising = 1 << 12,
        LEPeriodicAdvertising = 1 << 13,
        ChannelSelectionAlgorithmNr2 = 1 << 14,
        LEPowerClass1 = 1 << 15,
        /// <summary>
        /// From bit 16 on, the shift is done on 1UL. The lower members shift an int 1, which still
        /// fits because bit 15 is the highest of them.
        /// </summary>
        MinimumNumberOfUsedChannelsProcedure = 1UL << 16,
        ConnectionCTERequest = 1UL << 17,
        ConnectionCTEResponse = 1UL << 18,
        ConnectionCTETransmitter = 1UL << 19,
        ConnectionCTEReceiver = 1UL << 20,
        AntennaSwitchingDuringCTETransmission = 1UL << 21,
        AntennaSwitchingDuringCTEReception = 1UL << 22,
        ReceivingConstantToneExtensions = 1UL << 23,
        PeriodicAdvertisingSyncTransferSender = 1UL << 24,
        PeriodicAdvertisingSyncTransferRecipient = 1UL << 25,
        SleepClockAccuracyUpdates = 1UL << 26,
        RemotePublicKeyValidation = 1UL << 27,
    }

    /// <summary>
    /// Negative levels are stored as the two's complement byte, so Neg4 = 252 reads as -4 once the
    /// byte is cast to sbyte.
    /// </summary>
    public enum TxPowerLeveldBm : byte
    {
        [System.ComponentModel.Description("+4 dBm")] Pos4 = 4,
        [System.ComponentModel.Description("0 dBm")] Pos0 = 0,
        [System.ComponentModel.Description("-4 dBm")] Neg4 = 252,
        [System.ComponentModel.Description("-8 dBm")] Neg8 = 248,
        [System.ComponentModel.Description("-12 dBm")] Neg12 = 244,
        [System.ComponentModel.Description("-16 dBm")] Neg16 = 240,
        [System.ComponentModel.Description("-20 dBm")] Neg20 = 236,
        [System.ComponentModel.Description("-30 dBm")] Neg30 = 216,
    }
}

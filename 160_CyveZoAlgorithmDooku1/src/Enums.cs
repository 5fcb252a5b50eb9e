/*
 * Enumerations for platform settings: mechanical platform, input mode, audio bandwidth, gain curve
 * layout, firmware rounding and shift, buffer modules, frequency lowering, compressor mode and
 * calibration setup. Most members take implicit values counting from 0, which matters wherever
 * code casts ints or parses names.
 */
namespace CyveZo.Algorithm.Dooku1
{
    /// <summary>
    /// PlatformSettings allows exactly these three names and parses them case-sensitively, so
    /// renaming a member breaks that mapping.
    /// </summary>
    public enum MechanicalPlatformType
    {
        BehindTheEar,
        RemoteMic,
        InTheEar
    }
    
    /// <summary>
    /// InputModeTypeConverter parses these names ignoring case, so names must stay distinct when
    /// case is ignored.
    /// </summary>
    public enum InputModeType
    {
        Omni,
        AdaptiveDirectionality,
        AdaptiveDirectionalitySoftSwitching,
        Bass2Monitor,
        Bass2FocusHyperCardioid,
        Bass3Monitor,
        Bass3Focus,
        Bass4Monitor,
        Bass4Focus,
        Bass45Monitor,
        Bass45Focus,
        SpatialHearingLite,
        PinnaRestoration,
        Telecoil,
        TelecoilUnequalized,
        TelecoilMic1,
        Mic2,
        Mic2Unequalized,
        DAI,
        DAIUnequalized,
        DAIMic1,
        PhoneEarToEarStreamingMic1,
        PhoneEarToEarStreamingTelecoil,
        PhoneEarToEarStreamingTelecoilMic1,
        ExternalStreaming,
        ExternalStreamingMic1,
        DAITelecoil,
        DAITelecoilMic1,
        SpatialHearingLiteFocus
    }
    
    /// <summary>
    /// BandwidthConvert maps each member through its own table to a label and hertz, not through
    /// member order.
    /// </summary>
    public enum BandwidthType
    {
        Bandwidth_6kHz, // 6kHz
        Bandwidth_7kHz, // 7kHz
        Bandwidth_8kHz, // 8kHz
        Bandwidth_9kHz, // 9kHz
        Bandwidth_10kHz // 10kHz
    }

    /// <summary>
    /// The numbers in the member names match the arrays GainCurveConfigurationConvert.ToArray
    /// returns, for example 50, 70 and 90.
    /// </summary>
    public enum GainCurveConfigurationType
    {
        OnePowerBand,
        TwoPowerBands_50_80,
        ThreePowerBands_50_70_90,
        ThreePowerBands_50_65_80
    }

    /// <summary>
    /// ModeRegister.Round maps None to R0, R1 and R2 all clear and Normal to only R0 set.
    /// </summary>
    public enum RoundMode
    {
        None,
        Normal,
    }

    /// <summary>
    /// ModeRegister.Shift turns these into S0,S1 pairs of 00, 10, 01 and 11 in member order.
    /// </summary>
    public enum ShiftMode
    {
        NoShift,
        ShiftRightOnce,
        ShiftRightTwice,
        ShiftLeftOnce,
    }

    /// <summary>
    /// Each value sits in bits 12 to 14 and is added to a 12-bit masked offset in
    /// OnePoleSetupFirmware, so selector and offset do not overlap.
    /// </summary>
    public enum FirmwareBufferModule
    {
        Linear = 0x0000,
        Mod4 = 0x1000, // module mask 4095 (bit mask 0x0FFF)
        Mod8 = 0x2000, // module mask 8191 (bit mask 0x1FFF)
        Mod16 = 0x3000, // module mask 16383 (bit mask 0x3FFF)
        Mod32 = 0x4000, // module mask 32767 (bit mask 0x7FFF)
        Mod64 = 0x5000, // module mask 65535 (bit mask 0xFFFF)
        Mod128 = 0x6000 // module mask 131071 (bit mask 0x1FFFF)
    }

    public enum FrequencyLoweringMode
    {
        Off,
        On
    }

    public enum CompressorMode
    {
        Compression,
        SoftClippingLinear,
        HardClippingLinear,
    }

    /// <summary>
    /// ToDeviceCalibrationSetup casts ints straight to this enum, so member order decides which int
    /// selects which setup.
    /// </summary>
    public enum DeviceCalibrationSetupType : int
    {
        NormalPowerOpen,
        NormalPowerClosed,
        NormalPowerExtendedBandwidthOpen,
        NormalPowerExtendedBandwidthClosed,
        HighPowerOpen,
        HighPowerClosed,
        LowPowerLowNoiseOpen,
        LowPowerLowNoiseClosed,
    }
}

/*
 * Supplies the fixed English message texts that the communication layer uses for its exceptions
 * and errors. Each member is a static read-only property whose expression body returns a string
 * literal, so every read gives the same text and nothing is looked up at run time. Texts that
 * contain {0} or {1} are composite format strings. A caller must pass them through string.Format
 * or a similar method with enough arguments for the highest placeholder, or a FormatException
 * results. Texts without placeholders can be used as they are.
 */
namespace CyveZo.Ratatosk.Communication.Properties
{
    /// <summary>
    /// Localizable messages of the communication layer.
    /// </summary>
    internal class Resources
    {
        internal static string BadIntelHexFormat => "Intel hex formatted data has unknown or invalid content.";

        internal static string BatchAlreadyStarted => "Cannot start a new batch on the communication device. A batch for the selected side has already been started.";

        internal static string BatchNotStarted => "Cannot execute a batch on the communication device. No batch for the selected side has been started.";

        /// <summary>
        /// This is a format string with one argument. The 0 to 7 range exists only in the wording;
        /// this property checks nothing. Formatting it with 9 gives "Read value '9', expected a
        /// value between 0 and 7."
        /// </summary>
        internal static string C4PlatformUnknownDSPSpeed => "Invalid value  for the DSP clock speed. Read value '{0}', expected a value between 0 and 7. ";

        /// <summary>
        /// This has the same shape as the DSP speed text, with a stated range of 0 to 5 that
        /// nothing here enforces.
        /// </summary>
        internal static string C4PlatformUnknownSpiLineSpeed => "Invalid value  for the SPI line speed. Read value '{0}', expected a value between 0 and 5. ";

        internal static string ChannelNameInvalid => "The channel name has an invalid syntax.";

        internal static string CommunicationDeviceAlreadyDefined => "A communication device with the same name has already been defined.";

        /// <summary>
        /// {0} takes a device name, so formatting with "Dongle" yields "The Dongle device is
        /// closed. Open the device before attempting to use it."
        /// </summary>
        internal static string CommunicationDeviceClosed => "The {0} device is closed. Open the device before attempting to use it.";

        internal static string CommunicationDeviceDescriptionIsBad => "An exception occurred while trying to get information about the names and sides of a communication device.";

        internal static string CommunicationDeviceFirmwareDownloadFail => "{0} firmware download failed.";

        internal static string CommunicationDeviceMissingConstructor => "The communication device class does not have the appropriate constructor.";

        internal static string CommunicationDeviceOpenFail => "{0} device could not be opened.";

        internal static string CommunicationDeviceReceiveFail => "{0} device could not receive data.";

        internal static string CommunicationDeviceSendFail => "{0} device could not send data.";

        internal static string CommunicationDeviceSetI2CSpeedFail => "{0} device could not set I2C bus speed.";

        internal static string CommunicationException => "An error occurred while attempting to communicate with a hearing instrument.";

        internal static string CommunicationStrategyAlreadyDefined => "A communication strategy has already been defined for the specified communication device and platform.";

        internal static string CommunicationStrategyMissingConstructor => "A communication strategy instance cannot be created. The strategy type is missing a constructor accepting a CommunicationDevice and Platform as parameters.";

        internal static string CommunicationTypeException => "An error occurred in the communication strategy framework.";

        /// <summary>
        /// This takes two arguments: {0} comes first and {1} follows "Type:", so ("Failed.", "Foo")
        /// gives "Failed. Type: Foo."
        /// </summary>
        internal static string CommunicationTypeExceptionMessage => "{0} Type: {1}.";

        internal static string DetectPlatformStrategyMissingConstructor => "A detect platform strategy instance cannot be created. The strategy type is missing a constructor accepting a CommunicationDevice as parameters.";

        internal static string ImplementsStrategyAttributeIsMissingSpaceName => "Missing SpaceName on ImplementsStrategy attribute attached to communication strategy.";

        internal static string InNameAtLineNo => "In {0} at line {1}.";

        /// <summary>
        /// {0} is the upper bound of the range, so formatting with 255 yields "in the range 0-255."
        /// Unlike InvalidByteCount, the lower bound here is 0.
        /// </summary>
        internal static string InvalidAddress => "The address is invalid and should be in the range 0-{0}.";

        internal static string InvalidArrayOffsetLength => "Offset and length were out of bounds for the array or count is greater than the number of elements from index to the end of the source collection.";

        internal static string InvalidBootType => "The boot type is invalid or unsupported.";

        /// <summary>
        /// The lower bound is fixed at 1, so a count of zero falls outside the stated range;
        /// formatting with 64 yields "in the range 1-64."
        /// </summary>
        internal static string InvalidByteCount => "The number of bytes should be in the range 1-{0}.";

        internal static string InvalidDeviceType => "The type of the communication device is not supported.";

        internal static string InvalidI2CSpeed => "The I2C speed is invalid.";

        internal static string InvalidSide => "The side is not supported by the device.";

        /// <summary>
        /// {0} names the side, so formatting with "Left" makes the text begin "The Left side
        /// wireless node is not set."
        /// </summary>
        internal static string IwtSideNodeNotSet => "The {0} side wireless node is not set. Use the Discover method to retrieve available wireless nodes and then set the LeftSideNode and RightSideNode properties before sending and recieving.";

        internal static string MemoryBlocksHaveDifferentMemorySpaces => "The two memory blocks do not have the same memory space.";

        internal static string MemoryBlocksNotConsecutive => "The two memory blocks are not consecutive.";

        /// <summary>
        /// {0} receives the memory space name and appears at the end after "Memory space name:";
        /// the register space text below follows the same pattern.
        /// </summary>
        internal static string MemorySpaceNamesDifferOnlyByCase => "Communication strategies cannot be reflected upon. Memory space names that only differs in case have been defined. Memory space name: {0}.";

        internal static string MonitorNotSupported => "The Communication device does not support the requested type of monitoring.";

        internal static string NoCommunicationStrategyDefined => "Cannot perform communication. No communication strategy has been defined for the desired operation.";

        internal static string NonEmptyStringRequired => "String cannot be of zero length.";

        internal static string NonNegativeNumberRequired => "Non-negative number required.";

        internal static string NvAccessGrantNotRevoked => "Couldn't revoke NVAccess grant.";

        internal static string NvAccessNotGranted => "Couldn't grant NVAccess.";

        internal static string NVRamNotReady => "The NVRam is not ready for access";

        internal static string ObjectMustBeChannelId => "Object must be of type ChannelId.";

        internal static string ObjectMustBeCommunicationDeviceId => "Object must be of type CommunicationDeviceId.";

        internal static string PlatformAlreadyDefined => "A platform with the same name has already been defined.";

        internal static string PlatformException => "An error occurred in the DSP platform.";

        internal static string PlatformMissingConstructor => "The platform class does not have the appropriate constructor.";

        internal static string PositiveNumberRequired => "Positive number required.";

        internal static string RegisterSpaceNamesDifferOnlyByCase => "Communication strategies cannot be reflected upon. Register space names that only differs in case have been defined. Register space name: {0}.";

        internal static string SingleDimensionalArrayRequired => "Single dimensional array required.";

        internal static string SpiControllerNotReady => "The SPI controller is not ready.";

        internal static string SwitchNotClosed => "Couldn't close switch.";

        internal static string SwitchNotOpened => "Couldn't open switch.";

        internal static string ThisTypeNotSupportedMessage => "Type not supported";

        internal static string UnknownCommunicationDevice => "The communication device '{0}' is unknown.";

        internal static string UnknownPlatform => "The platform is unknown.";

        internal static string UnknownPlatformName => "The platform '{0}' is unknown.";

        /// <summary>
        /// The {0:X8} specifier writes an integer argument as eight uppercase hexadecimal digits
        /// with zero padding. So 5 gives "Unknown error (0x00000005)." and 255 gives
        /// "(0x000000FF)". An int of -1 gives its two's-complement form, FFFFFFFF.
        /// </summary>
        internal static string UnknownWindowsErrorCode => "Unknown error (0x{0:X8}).";

        internal static string UnsupportedMemorySpaceWordSize => "The memory space word size is unsupported.";

        internal static string WindowsCommunicationException => "A Windows error occurred while attempting to communicate with a hearing instrument.";

        /// <summary>
        /// The class holds no instance state and every message is static, so no instance is needed
        /// to read them.
        /// </summary>
        public Resources()
        {
        }
    }
}

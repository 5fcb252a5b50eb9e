/*
 * Models a device identifier in two interchangeable forms. One is a packed 32-bit integer whose
 * bit fields hold model extension, battery size, microphone, form factor, wireless flag, hardware
 * platform, price point and algorithm package. The other is a dot-separated device name string.
 * The integer path runs through ParseBleIdentifier and ToBleIdentifier using the HelperMethods bit
 * helpers; the string path splits the name, lets the nested Identifier class pick out the segments
 * and any trailing version numbers, cuts the compact form-factor segment into sub-codes, then maps
 * each code to an enum through the per-property helper classes. Brand, power level and version
 * numbers are not in the packed integer and travel only in the name or by direct assignment.
 * Version setters validate against the current AlgoPackage, so AlgoPackage must be set before any
 * version value.
 */
using CyveZo.XPlatform.BleIdentifier.Attributes;
using CyveZo.XPlatform.BleIdentifier.Helpers;
using System;
using System.Linq;

namespace CyveZo.XPlatform.BleIdentifier
{
    /// <summary>
    /// Represents the identifier of a hearing device and converts it to and from its packed value and device name.
    /// </summary>
    public class BleIdentifier
    {
        #region ~~~~Constants~~~~~~

        /// <summary>
        /// A name that splits on '.' into more than this many segments is read as starting with a
        /// brand abbreviation; with three or fewer segments, the first segment is the algorithm
        /// name.
        /// </summary>
        private const int DeviceNameWithBrandNameDotCount = 3;

        /// <summary>
        /// Start positions and widths of the packed fields. Each position plus its width equals the
        /// next position, so the fields follow one another from position 1 up to position 31, and
        /// position 0 is left unused.
        /// </summary>
        private const int ModelExtensionPosition = 1;
        private const int ModelExtensionBits = 4;

        private const int BatterySizePosition = 5;
        private const int BatterySizeBits = 3;

        private const int MicrophonePosition = 8;
        private const int MicrophoneBits = 2;

        private const int FormFactorPosition = 10;
        private const int FormFactorBits = 6;

        private const int WirelessPosition = 16;
        private const int WirelessBits = 1;

        private const int HardwarePlatformPosition = 17;
        private const int HardwarePlatformBits = 7;

        private const int PricePointPosition = 24;
        private const int PricePointBits = 4;

        private const int AlgoPackagePosition = 28;
        private const int AlgoPackageBits = 4;

        /// <summary>
        /// Lengths, in characters, of the sub-codes packed together in the form-factor segment of a
        /// device name; where both a min and a max exist, the parsing methods below pick one by
        /// inspecting the text.
        /// </summary>
        private const int HardwareCharLengthMin = 2;
        private const int HardwareCharLengthMax = 3;

        private const int FormfactorCharLengthMin = 3;
        private const int FormfactorCharLengthMax = 4;

        private const int BatterysizeCharLengthMin = 2;
        private const int BatterysizeCharLengthMax = 3;

        private const int MicCharLength = 1;

        private const int WirelessCharLength = 1;

        private const int ModelExtensionCharLength = 1;

        private const int PowerLevelCharShortLength = 2;
        private const int PowerLevelCharLongLength = 3;

        /// <summary>
        /// Bounds and offset used by ParseVersionByte under Palpatine6: inputs 49 through 74 are
        /// shifted by -39 into 10 through 35.
        /// </summary>
        private static readonly int AsciiAFromRadioFirmware = 49;
        private static readonly int AsciiZFromRadioFirmware = 74;
        private static readonly int AsciiOffsetFromRadioFirmware = -39;

        #endregion


        #region ~~~~Nested Classes~~~~~~~

        /// <summary>
        /// Holds the raw text pieces of a device name before they are converted to enums; null
        /// means the piece was absent from the name.
        /// </summary>
        private class Identifier
        {
            public string Brand { get; }
            public string AlgoName { get; }
            public string PricePoint { get; }
            public string FormFactorFull { get; }
            public string ModelExtension { get; set; }
            public string PowerLevelConfig { get; set; }
            public string Batterysize { get; set; }
            public string Formfactor { get; set; }
            public string HwPlatform { get; set; }
            public string MicConfig { get; set; }
            public string WirelessChar { get; set; }
            public string VersionMajor { get; }
            public string VersionMinor { get; }
            public string VersionTdiMajor { get; }
            public string VersionTdiMinor { get; }
            public string VersionCdi { get; }
            public string VersionFdi { get; }

            /// <summary>
            /// Assigns the leading segments by position, shifted by one when a brand is present,
            /// then looks for version numbers at the end. If the last four segments all parse as
            /// int they become TDI major, TDI minor, CDI and FDI; otherwise, if the last two do,
            /// they become major and minor. For "a.b.c.d.1.2.3.4" this gives TdiMajor 1, TdiMinor
            /// 2, Cdi 3, Fdi 4; for "a.b.c.d.5.6" it gives Major 5, Minor 6. A name with fewer than
            /// three segments throws IndexOutOfRangeException here.
            /// </summary>
            public Identifier(bool hasBrandInfo, string[] deviceNameValues)
            {
                if (hasBrandInfo)
                {
                    Brand = deviceNameValues[0];
                    AlgoName = deviceNameValues[1];
                    PricePoint = deviceNameValues[2];
                    FormFactorFull = deviceNameValues[3];
                }
                else
                {
                    AlgoName = deviceNameValues[0];
                    PricePoint = deviceNameValues[1];
                    FormFactorFull = deviceNameValues[2];
                }

                var reversedOrder = deviceNameValues.Reverse().ToList();
                var isValidTdiVersion = reversedOrder.Take(4).All(x => int.TryParse(x, out _));
                if (isValidTdiVersion)
                {
                    VersionFdi = reversedOrder[0];
                    VersionCdi = reversedOrder[1];
                    VersionTdiMinor = reversedOrder[2];
                    VersionTdiMajor = reversedOrder[3];
                    // The early return leaves the two-part fields null, so at most one version
                    // group is ever filled.
                    return;
                }

                var isValidCdiFwVersion = reversedOrder.Take(2).All(x => int.TryParse(x, out _));
                if (isValidCdiFwVersion)
                {
                    VersionMinor = reversedOrder[0];
                    VersionMajor = reversedOrder[1];
                }
            }
        }

        #endregion


        #region ~~~~~Properties~~~~~

        public HardwarePlatform HWPlatform { get; set; }
        public BatterySize BatterySize { get; set; }
        public MicrophoneConfiguration MicConfiguration { get; set; }
        public FormFactor FormFactor { get; set; }
        /// <summary>
        /// Brand and CalibrationPowerlevel have no field in the packed integer, so ToBleIdentifier
        /// ignores them.
        /// </summary>
        public Brand Brand { get; set; }
        public DeviceConfiguration CalibrationPowerlevel { get; set; }
        public PricePoint PricePoint { get; set; }
        public bool IsWireless { get; set; }

        private AlgoPackage _algoPackage;
        public AlgoPackage AlgoPackage
        {
            get => _algoPackage;
            // Setting the same value again returns before any check. Switching to Palpatine6
            // throws if the current major or minor version is above 35, because ParseVersionByte
            // accepts only 0 through 35 for that package once values are stored.
            set
            {
                if (value == _algoPackage)
                {
                    return;
                }

                if (value == AlgoPackage.Palpatine6)
                {
                    if (VersionMajor > 35 || VersionMinor > 35)
                    {
                        throw new Exception("The Algo platform cannot be changed as the configuration version holds values out of supported range");
                    }
                }

                _algoPackage = value;
            }
        }
        public ModelExtension ModelExtension { get; set; }

        /// <summary>
        /// Each version setter passes the value through ParseVersionByte, so the stored value can
        /// differ from the assigned one and depends on AlgoPackage at the moment of assignment.
        /// </summary>
        private byte _versionMajor;
        public byte VersionMajor
        {
            get => _versionMajor;
            set => _versionMajor = ParseVersionByte(value);
        }

        private byte _versionMinor;
        public byte VersionMinor
        {
            get => _versionMinor;
            set => _versionMinor = ParseVersionByte(value);
        }

        /// <summary>
        /// Null marks the two-part version form; CreateVersion and
        /// ToDeviceNameWithBrandAndVersionInfo both branch on it.
        /// </summary>
        private byte? _versionTdiMajor;
        public byte? VersionTdiMajor
        {
            get => _versionTdiMajor;
            set
            {
                if (value != null)
                {
                    _versionTdiMajor = ParseVersionByte((byte)value);
                    return;
                }

                _versionTdiMajor = null;
            }
        }

        private byte _versionTdiMinor;
        public byte VersionTdiMinor
        {
            get => _versionTdiMinor;
            set => _versionTdiMinor = ParseVersionByte(value);
        }

        private byte _versionCdi;
        public byte VersionCdi
        {
            get => _versionCdi;
            set => _versionCdi = ParseVersionByte(value);
        }

        private byte _versionFdi;
        public byte VersionFdi 
        {
            get => _versionFdi;
            set => _versionFdi = ParseVersionByte(value);
        }

        /// <summary>
        /// Under Palpatine6, 0 through 35 are kept, 49 through 74 are shifted down by 39 (49
        /// becomes 10, 74 becomes 35), and anything else throws. Under any other package, 0 through
        /// 99 are kept and higher values throw. A value already in 0 through 35 passes through
        /// unchanged, which lets the copy constructor reassign translated versions safely.
        /// </summary>
        private byte ParseVersionByte(byte input)
        {
            byte? result = null;
            if (AlgoPackage == AlgoPackage.Palpatine6)
            {
                if (input <= 35)
                {
                    result = input; // Don't translate if it is not the intended way
                }
                else if (input >= AsciiAFromRadioFirmware && input <= AsciiZFromRadioFirmware)
                {
                    result = Convert.ToByte(input + AsciiOffsetFromRadioFirmware); // Convert the ASCII to value between 10 to 35
                }

                if (result is null)
                {
                    throw new Exception($"Cannot parse the value: {input} into {nameof(BleIdentifier)} {nameof(Version)} for {nameof(AlgoPackage.Palpatine6)}.");
                }
            }
            else
            {
                if (input > 99)
                {
                    throw new Exception($"Cannot parse the value: {input} into {nameof(BleIdentifier)} {nameof(Version)}" +
                                     $"{Environment.NewLine}" +
                                     $"For {nameof(AlgoPackage.Dooku1)} and newer 0-99 is the accepted range.");
                }

                result = input;
            }

            // result cannot be null here, because every path that leaves it null has already
            // thrown.
            return (byte) result;
        }


        #endregion


        #region ~~~~Constructors~~~~~~~

        /// <summary>
        /// AlgoPackage is assigned while all versions are still 0, so the Palpatine6 range check in
        /// its setter passes.
        /// </summary>
        public BleIdentifier()
        {
            HWPlatform = HardwarePlatform.Sydney;
            BatterySize = BatterySize.Size13;
            MicConfiguration = MicrophoneConfiguration.Single;
            FormFactor = FormFactor.BehindTheEar;
            Brand = Brand.AlleRen;
            CalibrationPowerlevel = DeviceConfiguration.NormalPowerClosed;
            PricePoint = PricePoint.GenericFacePlate;
            IsWireless = false;
            AlgoPackage = AlgoPackage.Palpatine6;
            ModelExtension = ModelExtension.Extension_None;
        }

        /// <summary>
        /// Does not run the parameterless constructor. Brand, CalibrationPowerlevel and the
        /// versions are copied by hand, because the packed integer does not carry them.
        /// </summary>
        public BleIdentifier(BleIdentifier bleIdentifier)
        {
            if (bleIdentifier == null)
            {
                throw new ArgumentNullException(nameof(bleIdentifier));
            }

            // Round-tripping through the integer copies the packed fields and sets AlgoPackage
            // first, so the version assignments below are validated under the copied package
            // rather than a default one.
            ParseBleIdentifier(bleIdentifier.ToBleIdentifier());

            Brand = bleIdentifier.Brand;
            CalibrationPowerlevel = bleIdentifier.CalibrationPowerlevel;

            VersionCdi = bleIdentifier.VersionCdi;
            VersionFdi = bleIdentifier.VersionFdi;
            VersionMajor = bleIdentifier.VersionMajor;
            VersionMinor = bleIdentifier.VersionMinor;
            VersionTdiMajor = bleIdentifier.VersionTdiMajor;
            VersionTdiMinor = bleIdentifier.VersionTdiMinor;
        }

        /// <summary>
        /// Unpacks the integer over the defaults; brand, power level and versions keep their
        /// default values (versions 0, VersionTdiMajor null).
        /// </summary>
        public BleIdentifier(int bleIdentifier) 
            :this()
        {
            ParseBleIdentifier(bleIdentifier);
        }

        public BleIdentifier(int bleIdentifier, Brand brandInfo)
            : this(bleIdentifier)
        {
            // The integer has no brand field, so the brand is supplied here and overrides the
            // default.
            Brand = brandInfo;
        }

        /// <summary>
        /// Does not run the parameterless constructor, so any property the name does not mention
        /// keeps its type's default value. Null or empty input throws ArgumentNullException; any
        /// exception raised while parsing is rethrown as InvalidOperationException, with the
        /// original as the inner exception.
        /// </summary>
        public BleIdentifier(string deviceName)
        {
            if (string.IsNullOrEmpty(deviceName))
            {
                throw new ArgumentNullException(nameof(deviceName));
            }

            try
            {
                ParseDeviceNameToIdentifier(deviceName);
            }
            catch (Exception ex)
            {
                throw new InvalidOperationException($"The deviceName string could not be parsed as a valid {nameof(BleIdentifier)}: {deviceName}", ex);
            }
        }

        #endregion


        #region ~~~~Parsing~~~~

        /// <summary>
        /// Each field is extracted by width and position and cast to its enum, with no check that
        /// the number names a defined member; properties outside the integer are left untouched.
        /// </summary>
        private void ParseBleIdentifier(int bleIdentifier)
        {
            ModelExtension = (ModelExtension)HelperMethods.GetMaskedUintValue(bleIdentifier, ModelExtensionBits, ModelExtensionPosition);
            BatterySize = (BatterySize)HelperMethods.GetMaskedUintValue(bleIdentifier, BatterySizeBits, BatterySizePosition);
            MicConfiguration = (MicrophoneConfiguration)HelperMethods.GetMaskedUintValue(bleIdentifier, MicrophoneBits, MicrophonePosition);
            FormFactor = (FormFactor)HelperMethods.GetMaskedUintValue(bleIdentifier, FormFactorBits, FormFactorPosition);
            IsWireless = HelperMethods.GetBoolValue(bleIdentifier, WirelessPosition);
            HWPlatform = (HardwarePlatform)HelperMethods.GetMaskedUintValue(bleIdentifier, HardwarePlatformBits, HardwarePlatformPosition);
            PricePoint = (PricePoint)HelperMethods.GetMaskedUintValue(bleIdentifier, PricePointBits, PricePointPosition);
            AlgoPackage = (AlgoPackage)HelperMethods.GetMaskedUintValue(bleIdentifier, AlgoPackageBits, AlgoPackagePosition);
        }

        /// <summary>
        /// An deviceNameWithBrandInfo can be like this: "XP.DkuP1.PR.ISNA.6D6MN8123"
        /// A deviceName without brand info can be like this: "DkuP1.PR.ISNA.6D6MN8123"
        /// </summary>
        private void ParseDeviceNameToIdentifier(string deviceName)
        {
            if (string.IsNullOrEmpty(deviceName))
            {
                return;
            }

            var deviceNameValues = deviceName.Split('.');

            var hasBrandInfo = deviceNameValues.Length > DeviceNameWithBrandNameDotCount;

            var identifier = new Identifier(hasBrandInfo, deviceNameValues);

            var formFactorFull = identifier.FormFactorFull;

            // The form-factor segment packs hardware, form factor, battery, microphone and
            // wireless codes, then optional model extension and power level, back to back;
            // charPositioner tracks how much of it has been consumed.
            var charPositioner = HardwareCharLength(formFactorFull);

            identifier.HwPlatform = formFactorFull.Substring(0, charPositioner);

            // Tries a four-character form factor first; Substring throws if fewer than four
            // characters remain after the hardware code.
            identifier.Formfactor = formFactorFull.Substring(charPositioner, FormfactorCharLengthMax);
            if (identifier.Formfactor == null)
            {
                return;
            }

            // Falls back to three characters when the fourth is a digit or the four-character text
            // is not a known form-factor abbreviation. For example, after a two-character hardware
            // code, an unknown "ABCD" yields "ABC" and moves charPositioner from 2 to 5.
            if (char.IsDigit(identifier.Formfactor[3]) ||
                !FormfactorHelper.FormFactorsLookUp.Values.Contains(identifier.Formfactor))
            {
                identifier.Formfactor = formFactorFull.Substring(charPositioner, FormfactorCharLengthMin);
                charPositioner += FormfactorCharLengthMin;
            }
            else
            {
                charPositioner += FormfactorCharLengthMax;
            }

            Parse(charPositioner, identifier, formFactorFull);

            InitializeMemberValuesFromIdentifier(identifier);
        }

        /// <summary>
        /// Returns three when the segment has at least three characters and the third is a digit,
        /// otherwise two; "AB7..." gives 3 and "ABC..." gives 2.
        /// </summary>
        private static int HardwareCharLength(string formFactorFull)
        {
            return formFactorFull.Length >= HardwareCharLengthMax && char.IsDigit(formFactorFull[2])
                ? HardwareCharLengthMax
                : HardwareCharLengthMin;
        }

        /// <summary>
        /// Consumes the battery code (2 or 3 chars), then one microphone char, then one wireless
        /// char, and hands the rest to SetModelExtensionAndPowerLevel; each step starts where the
        /// previous one ended.
        /// </summary>
        private static void Parse(int nextCharStartPosition, Identifier identifier, string formFactorFull)
        {
            nextCharStartPosition = ParseBatterySize(identifier, formFactorFull, nextCharStartPosition);

            identifier.MicConfig = formFactorFull.Substring(nextCharStartPosition, MicCharLength);
            nextCharStartPosition += MicCharLength;

            identifier.WirelessChar = formFactorFull.Substring(nextCharStartPosition, WirelessCharLength);
            nextCharStartPosition += WirelessCharLength;

            SetModelExtensionAndPowerLevel(identifier, formFactorFull, nextCharStartPosition);
        }

        /// <summary>
        /// Prefers the two-character battery code when it matches a known abbreviation; otherwise
        /// it takes three characters whether or not they match.
        /// </summary>
        private static int ParseBatterySize(Identifier identifier, string formFactorFull, int nextCharStartPosition)
        {
            var batterysizeCandidate = formFactorFull.Substring(nextCharStartPosition, BatterysizeCharLengthMin);

            if (BatterySizeHelper.BatterySizesLookUp.Values.Contains(batterysizeCandidate))
            {
                identifier.Batterysize = formFactorFull.Substring(nextCharStartPosition, BatterysizeCharLengthMin);
                nextCharStartPosition += BatterysizeCharLengthMin;
            }
            else
            {
                identifier.Batterysize = formFactorFull.Substring(nextCharStartPosition, BatterysizeCharLengthMax);
                nextCharStartPosition += BatterysizeCharLengthMax;
            }

            return nextCharStartPosition;
        }

        private static void SetModelExtensionAndPowerLevel(Identifier identifier, string formFactorFull, int nextCharStartPosition)
        {
            // No characters left after the wireless char means neither a model extension nor a
            // power level is present.
            if (formFactorFull.Length <= nextCharStartPosition)
            {
                return;
            }

            var remainingChars = formFactorFull.Substring(nextCharStartPosition);

            // Chooses by the remaining length: 1 is a model extension, 2 is a short power level, 4
            // is a model extension plus a long power level, 3 needs a closer look, and any other
            // length throws.
            switch (remainingChars.Length)
            {
                case ModelExtensionCharLength:
                    identifier.ModelExtension = remainingChars.Substring(0, ModelExtensionCharLength);
                    break;
                case PowerLevelCharShortLength:
                    identifier.PowerLevelConfig = remainingChars.Substring(0, PowerLevelCharShortLength);
                    break;
                case PowerLevelCharLongLength + ModelExtensionCharLength:
                    identifier.ModelExtension = remainingChars.Substring(0, ModelExtensionCharLength);
                    identifier.PowerLevelConfig = remainingChars.Substring(ModelExtensionCharLength, PowerLevelCharLongLength);
                    break;
                case PowerLevelCharLongLength: // because 3 could be modelextension + powerlevel and powerlevel on its own
                    // A digit in second place means a three-character power level, so "a1b" is all
                    // power level; otherwise "ab1" splits into model extension "a" and power level
                    // "b1".
                    if (char.IsDigit(remainingChars[1]))
                    {
                        identifier.PowerLevelConfig = remainingChars.Substring(0, PowerLevelCharLongLength);
                    }
                    else
                    {
                        identifier.ModelExtension = remainingChars.Substring(0, ModelExtensionCharLength);
                        identifier.PowerLevelConfig = remainingChars.Substring(ModelExtensionCharLength, PowerLevelCharShortLength);
                    }
                    break;
                default:
                    throw new ArgumentException("The ModelExtension and / or PowerLevel part could not be parsed: " + remainingChars, nameof(formFactorFull));
            }
        }

        /// <summary>
        /// Only non-null pieces overwrite properties. AlgoPackage is set before the versions so
        /// that ParseVersionByte validates them under the parsed package, and its own range check
        /// sees versions still at zero.
        /// </summary>
        private void InitializeMemberValuesFromIdentifier(Identifier identifier)
        {
            if (identifier.Brand != null)
            {
                Brand = BrandHelper.BrandAbbreviationToEnum(identifier.Brand);
            }

            if (identifier.AlgoName != null)
            {
                AlgoPackage = AlgorithmPlatformHelper.AlgoPackageAbbreviationToEnum(identifier.AlgoName);
            }

            if (identifier.PricePoint != null)
            {
                PricePoint = PricePointHelper.PricePointAbbreviationToEnum(identifier.PricePoint);
            }

            if (identifier.HwPlatform != null)
            {
                HWPlatform = HardwarePlatformHelper.HardwarePlatformAbbreviationToEnum(identifier.HwPlatform);
            }

            if (identifier.Formfactor != null)
            {
                FormFactor = FormfactorHelper.FormFactorAbbreviationToEnum(identifier.Formfactor);
            }

            if (identifier.Batterysize != null)
            {
                BatterySize = BatterySizeHelper.BatteryAbbreviationToEnum(identifier.Batterysize);
            }

            if (identifier.MicConfig != null)
            {
                MicConfiguration = MicrophoneConfigurationHelper.MicrophoneConfigurationAbbreviationToEnum(identifier.MicConfig);
            }

            if (identifier.WirelessChar != null)
            {
                // IsWireless becomes true only when the character maps to
                // WirelessConfiguration.Wireless.
                IsWireless = WirelessHelper.WirelessConfiguratioAbbreviationToEnum(identifier.WirelessChar) == WirelessConfiguration.Wireless;
            }

            if (identifier.ModelExtension != null)
            {
                ModelExtension = ModelExtensionHelper.ModelExtensionAbbreviationToEnum(identifier.ModelExtension);
            }

            if (identifier.PowerLevelConfig != null)
            {
                CalibrationPowerlevel = DevicePowerLevelHelper.DevicePowerLevelAbbreviationToEnum(identifier.PowerLevelConfig);
            }

            // Identifier fills all four TDI pieces or none. The strings passed int.TryParse, but
            // byte.Parse throws OverflowException for negatives or values above 255, and
            // ParseVersionByte then rejects values outside its range.
            if (identifier.VersionTdiMajor != null && identifier.VersionTdiMinor != null && identifier.VersionCdi != null && identifier.VersionFdi != null)
            {
                VersionTdiMajor = byte.Parse(identifier.VersionTdiMajor);
                VersionTdiMinor = byte.Parse(identifier.VersionTdiMinor);
                VersionCdi = byte.Parse(identifier.VersionCdi);
                VersionFdi = byte.Parse(identifier.VersionFdi);
            }

            if (identifier.VersionMajor != null && identifier.VersionMinor != null)
            {
                VersionMajor = byte.Parse(identifier.VersionMajor);
                VersionMinor = byte.Parse(identifier.VersionMinor);
            }
        }

        #endregion


        #region ~~~~Conversions~~~~

        /// <summary>
        /// Packs the current configuration into a bleIdentifier.
        /// </summary>
        /// <returns>A bleIdentifier as an int.</returns>
        public int ToBleIdentifier()
        {
            // Combines each field placed at its position with bitwise OR, after casting each enum
            // to byte. Brand, CalibrationPowerlevel and versions are left out, so new
            // BleIdentifier(x.ToBleIdentifier()) loses them.
            var returnValue =  (int)(
                
                    HelperMethods.GetBitsValue((byte) ModelExtension, ModelExtensionBits, ModelExtensionPosition) |
                    HelperMethods.GetBitsValue((byte) BatterySize, BatterySizeBits, BatterySizePosition) |
                    HelperMethods.GetBitsValue((byte) MicConfiguration, MicrophoneBits, MicrophonePosition) |
                    HelperMethods.GetBitsValue((byte) FormFactor, FormFactorBits, FormFactorPosition) |
                    HelperMethods.GetBitsValue(IsWireless, WirelessPosition) |
                    HelperMethods.GetBitsValue((byte) HWPlatform, HardwarePlatformBits, HardwarePlatformPosition) |
                    HelperMethods.GetBitsValue((byte) PricePoint, PricePointBits, PricePointPosition) |
                    HelperMethods.GetBitsValue((byte) AlgoPackage, AlgoPackageBits, AlgoPackagePosition)
                );
            
            return returnValue;
        }

        public string ToDeviceNameWithBrandInfo()
        {
            var deviceNameWithoutBrand = ToDeviceName();
            // Prefixes the brand abbreviation and a dot to the ToDeviceName result, which is the
            // layout the parser expects when a name has more than three segments.
            return $"{BrandHelper.BrandEnumToAbbreviation(Brand)}.{deviceNameWithoutBrand}";
        }

        public string ToDeviceNameWithBrandAndVersionInfo()
        {
            // Appends two version numbers when VersionTdiMajor is null and four otherwise,
            // matching the two trailing-number forms Identifier recognises. Stored values are
            // printed in decimal, so a Palpatine6 version stored as 10 appears as "10".
            if (VersionTdiMajor == null)
            {
                return $"{ToDeviceNameWithBrandInfo()}.{VersionMajor}.{VersionMinor}";
            }

            return $"{ToDeviceNameWithBrandInfo()}.{VersionTdiMajor}.{VersionTdiMinor}.{VersionCdi}.{VersionFdi}";
        }

        /// <summary>
        /// Parses the current configuration to a device name.
        /// </summary>
        /// <returns>A deviceName as a string.</returns>
        public string ToDeviceName()
        {
            var deviceName = string.Empty;

            // Fields are joined in the order the parser reads them: algorithm, price point, then
            // hardware, form factor, battery, microphone and wireless codes in one segment with no
            // separator. The wireless abbreviation is read from the
            // BlePropertyInformationAttribute on the WirelessConfiguration value chosen by
            // IsWireless.
            deviceName = $"{AlgorithmPlatformHelper.AlgoPackageEnumToAbbreviation(AlgoPackage)}" +
                         $".{PricePointHelper.PricePointEnumToAbbreviation(PricePoint)}" +
                         $".{HardwarePlatformHelper.HardwarePlatformLookUpEnumToAbbreviation(HWPlatform)}" +
                         $"{FormfactorHelper.FormFactorEnumToAbbreviation(FormFactor)}" +
                         $"{BatterySizeHelper.BatterySizeEnumToAbbreviation(BatterySize)}" +
                         $"{MicrophoneConfigurationHelper.MicrophoneConfigurationEnumToAbbreviation(MicConfiguration)}" +
                         $"{AttributeHelper.GetAttribute<BlePropertyInformationAttribute>(IsWireless ? WirelessConfiguration.Wireless : WirelessConfiguration.Non_Wireless).Abbreviation}";

            // Extension_None adds nothing, so the parser finds no model extension character.
            if (ModelExtension != ModelExtension.Extension_None)
            {
                deviceName += ModelExtensionHelper.ModelExtensionEnumToAbbreviation(ModelExtension);
            }

            // A power level is written for non-wireless devices and for custom form factors. A
            // wireless device with any other form factor gets none, so parsing its name leaves
            // CalibrationPowerlevel unset.
            if (!IsWireless || IsCustomDevice(FormFactor))
            {
                deviceName += DevicePowerLevelHelper.DevicePowerLevelEnumToAbbreviation(CalibrationPowerlevel);
            }

            return deviceName;
        }

        public Version CreateVersion()
        {
            // Builds a four-part version when VersionTdiMajor is set and a two-part version
            // otherwise; the byte values widen to the int parameters of System.Version.
            if (VersionTdiMajor != null)
            {
                return new Version(VersionTdiMajor.Value, VersionTdiMinor, VersionCdi, VersionFdi);
            }

            return new Version(VersionMajor, VersionMinor);
        }

        public static bool IsCustomDevice(FormFactor formFactor)
        {
            // Seven form factors count as custom; ToDeviceName uses this to decide whether a
            // wireless device's name carries its power level.
            return FormFactor.InvisibleInTheCanal == formFactor ||
                   FormFactor.InTheCanal == formFactor ||
                   FormFactor.InTheEar == formFactor ||
                   FormFactor.MicrophoneInTheCanal == formFactor ||
                   FormFactor.MicrophoneInTheEar == formFactor ||
                   FormFactor.CompletelyInTheCanal == formFactor ||
                   FormFactor.MicrophoneCompletelyInTheCanal == formFactor;
        }

        #endregion


        #region ~~~~~Helper methods~~~~~

        /// <summary>
        /// A deviceName maybe with brand info looks like this: "XP.DkuP1.PR.CIG.6D6MN8123"
        /// A deviceName maybe without brand info looks like this: "DkuP1.PR.CIG.6D6MN8123"
        /// </summary>
        /// <param name="identifier">An int identifier value.</param>
        /// <param name="brand">An brand enum to set or null.</param>
        /// <param name="configuration">An configuration enum to set or null.</param>
        /// <returns>An deviceName of the identifier.</returns>
        public static string GetDeviceName(int identifier, Brand? brand = null, DeviceConfiguration? configuration = null)
        {
            // The int constructor starts from defaults, so without the optional arguments the
            // brand and power level are those set by the parameterless constructor.
            var bleIdentifier = new BleIdentifier(identifier);

            if (brand != null)
            {
                bleIdentifier.Brand = (Brand)brand;
            }

            // The configuration only shows in the result when ToDeviceName writes a power level.
            if (configuration != null)
            {
                bleIdentifier.CalibrationPowerlevel = (DeviceConfiguration)configuration;
            }

            // A non-null brand selects the brand-prefixed form; version numbers are never
            // included.
            return brand == null ? bleIdentifier.ToDeviceName() : bleIdentifier.ToDeviceNameWithBrandInfo();
        }

        #endregion


        #region ~~~~Overrides~~~~
        public override string ToString()
        {
            // Unlike the device-name methods, includes both the brand and the version numbers.
            return ToDeviceNameWithBrandAndVersionInfo();
        }

        #endregion
    }
}

/*
 * Splits a dot-separated product ID into brand, algo package, price point, form factor, battery,
 * microphone, wireless, model extension and configuration properties. Parsing runs once in the
 * constructor, and a null or empty ID leaves every property at its default. Non-legacy IDs are
 * decoded by BleIdentifier and helper lookups; legacy IDs are cut by hand from the form-factor
 * segment at fixed character positions. In both paths, an ID with more than three parts is read as
 * starting with a brand.
 */
namespace CyveZo.Fuse3.DomainSupport;

using System.Linq;
using CyveZo.XPlatform.BleIdentifier;

public class FuseProductIdentifier
{
    /// <summary>
    /// Part count above which the first part is a brand. Four parts read as brand, algo package,
    /// price point and form factor; three parts drop the brand.
    /// </summary>
    const int DeviceNameWithBrandNameDotCount = 3;
    const int HardwareCharLength              = 2;
    const int FormfactorCharLengthMin         = 3;
    const int FormfactorCharLengthMax         = 4;
    /// <summary>
    /// Battery codes are two or three characters; the legacy parser tries two first where a check
    /// allows, and otherwise takes three.
    /// </summary>
    const int BatterysizeCharLengthMin        = 2;
    const int BatterysizeCharLengthMax        = 3;
    const int MicCharLength                   = 1;
    const int WirelessCharLength              = 1;
    const int PowerLevelCharLength            = 2;

    /// <summary>
    /// Base letter for model extensions: 'A' becomes 1 and 'C' becomes 3.
    /// </summary>
    readonly char _CHARACTER_A = 'A';
    readonly string? _DeviceName;
    readonly bool _IsLegacy;

    public string? Brand { get; private set; }

    public AlgoPackage AlgoPackage { get; private set; }

    public string? AlgoPackageName { get; private set; }

    public string? PricePoint { get; private set; }

    public bool IsWireless { get; private set; }

    public bool IsDual { get; private set; }

    public BatterySize BatterySize { get; private set; }

    public string? FormFactorFull { get; private set; }

    public FormFactor FormFactorValue { get; private set; }

    public ModelExtension ModelExtension { get; private set; }

    public DeviceConfiguration DeviceConfigurationValue { get; private set; }

    public MicrophoneConfiguration MicConfiguration { get; private set; }

    public HardwarePlatform HwPlatform { get; private set; }

    public FuseProductIdentifier(string? productId, bool islegacy)
    {
        _DeviceName = productId;
        _IsLegacy = islegacy;
        // Parsing happens only here, so the properties are fixed once construction ends.
        ParseDeviceNameToIdentifier();
    }

    /// <summary>
    /// Parameterless form: there is no ID, so all properties keep their defaults.
    /// </summary>
    public FuseProductIdentifier() : this(productId: null, false)
    {
    }

    void ParseDeviceNameToIdentifier()
    {
        if (string.IsNullOrEmpty(_DeviceName))
        {
            return;
        }

        if (_IsLegacy)
        {
            InitializeMembersForLegacyProducts();
        }
        else
        {
            var bleIdentifier = new BleIdentifier(_DeviceName);

            Brand = BrandHelper.BrandEnumToAbbreviation(bleIdentifier.Brand);
            AlgoPackage = bleIdentifier.AlgoPackage;
            AlgoPackageName = AlgorithmPlatformHelper.AlgoPackageEnumToAbbreviation(bleIdentifier.AlgoPackage);
            PricePoint = PricePointHelper.PricePointEnumToAbbreviation(bleIdentifier.PricePoint);
            IsWireless = bleIdentifier.IsWireless;
            BatterySize = bleIdentifier.BatterySize;
            // Configuration comes from the form factor. RITC is NotDefined for an Orange battery
            // or platform D and BaseCalibration otherwise. RecieverInTheEar is BaseCalibration
            // only for packages M and Y. Three form factors are NotDefined, and unlisted ones take
            // the identifier's calibration power level.
            DeviceConfigurationValue = bleIdentifier.FormFactor switch
            {
                FormFactor.CragClassic => DeviceConfiguration.Fiber,
                FormFactor.CustomFit   => DeviceConfiguration.CustomSculpted,
                FormFactor.RITC => bleIdentifier.BatterySize == BatterySize.Orange || bleIdentifier.HWPlatform == HardwarePlatform.D
                    ? DeviceConfiguration.NotDefined
                    : DeviceConfiguration.BaseCalibration,
                FormFactor.RecieverInTheEar  => (bleIdentifier.AlgoPackage == AlgoPackage.M || bleIdentifier.AlgoPackage == AlgoPackage.Y)
                    ? DeviceConfiguration.BaseCalibration
                    : DeviceConfiguration.NoXTera,
                FormFactor.TrueITC or FormFactor.InTheCanal or FormFactor.BehindTheEar => DeviceConfiguration.NotDefined,
                _ => bleIdentifier.CalibrationPowerlevel
            };
            HwPlatform = bleIdentifier.HWPlatform;
            MicConfiguration = bleIdentifier.MicConfiguration;
            // Dual only for the Dual microphone configuration; other values give false.
            IsDual = (bleIdentifier.MicConfiguration == MicrophoneConfiguration.Dual);
            FormFactorValue = bleIdentifier.FormFactor;
            ModelExtension = bleIdentifier.ModelExtension;

            var parsedParts = _DeviceName.Split('.');
            var brandsExists = parsedParts.Length > DeviceNameWithBrandNameDotCount;
            // The raw form-factor part is kept as text; an ID with fewer than three parts would
            // index past the array here.
            FormFactorFull = brandsExists ? parsedParts[3] : parsedParts[2];
        }
    }

    void InitializeMembersForLegacyProducts()
    {
        if (string.IsNullOrEmpty(_DeviceName))
        {
            return;
        }

        var parsedParts       = _DeviceName.Split('.');
        var brandInTheList    = parsedParts.Length > DeviceNameWithBrandNameDotCount;
        // Each abbreviation stays null unless a branch cuts it out. The property-setting steps
        // after the parse skip null ones, leaving those properties at their defaults.
        string? batterySizeAbb = null, microphoneAbb = null, wirelessAbb = null, modelExtAbb = null, powerLevelAbb = null;

        if (brandInTheList)
        {
            Brand           = parsedParts[0];
            AlgoPackageName = parsedParts[1];
            PricePoint      = parsedParts[2];
            FormFactorFull  = parsedParts[3];
        }
        else
        {
            AlgoPackageName = parsedParts[0];
            PricePoint      = parsedParts[1];
            FormFactorFull  = parsedParts[2];
        }

        // Default form-factor code: four characters from index 2. The segment must hold at least
        // six characters, or Substring throws ArgumentOutOfRangeException.
        var unParsedPartsOfName = FormFactorFull.Substring(startIndex: 2, length: 4);

        // Fixed layout for this prefix: form code "MC" and battery "10A", then the microphone at
        // index 7 and wireless at index 8, with any remaining tail read from index 9.
        if (FormFactorFull.ToString().StartsWith("PhMC10A"))
        {
            unParsedPartsOfName = "MC";
            batterySizeAbb      = "10A";
            var currentPosition = 7;
            microphoneAbb  = FormFactorFull.Substring(currentPosition, MicCharLength);
            currentPosition += MicCharLength;

            wirelessAbb = FormFactorFull.Substring(currentPosition, WirelessCharLength);
            currentPosition += WirelessCharLength;

            if (FormFactorFull.Length > currentPosition)
            {
                // Tail after wireless: three characters are an extension letter plus a two-letter
                // power level, and two are the power level alone. One character, or more than
                // three, gives only the extension letter. The same rule is repeated in the
                // branches below.
                if (FormFactorFull.Length == currentPosition + 1 + 2)
                {
                    modelExtAbb   = FormFactorFull.Substring(currentPosition, MicCharLength);
                    powerLevelAbb = FormFactorFull.Substring(currentPosition + 1, PowerLevelCharLength);
                }
                else if (FormFactorFull.Length == currentPosition + 2)
                {
                    powerLevelAbb = FormFactorFull.Substring(currentPosition, PowerLevelCharLength);
                }
                else
                {
                    modelExtAbb = FormFactorFull.Substring(currentPosition, MicCharLength);
                }
            }
        }
        else if (unParsedPartsOfName is not null)
        {
            var currentPosition = 2;

            // A digit as the fourth code character means a three-letter form code, with the
            // battery starting at index 5. E.g. for "XyRIE312DW" the code is "RIE" and "31" is
            // tried as a battery. If that is not a known size, "312" is taken, "D" is the
            // microphone at index 8 and "W" is wireless at index 9, and nothing remains.
            if (char.IsDigit(unParsedPartsOfName[3]))
            {
                unParsedPartsOfName = FormFactorFull.Substring(currentPosition, 3);
                currentPosition += 3;
                var smallBatterySize = FormFactorFull.Substring(currentPosition, BatterysizeCharLengthMin);

                // A null lookup counts as not found, so the three-character code is taken.
                if (CyveZo.XPlatform.BleIdentifier.BatterySizeHelper.BatterySizesLookUp?.Values?.Any(b => b == smallBatterySize) == true)
                {
                    batterySizeAbb = smallBatterySize;
                    currentPosition += BatterysizeCharLengthMin;
                }
                else
                {
                    batterySizeAbb = FormFactorFull.Substring(currentPosition, BatterysizeCharLengthMax);
                    currentPosition += BatterysizeCharLengthMax;
                }

                microphoneAbb  = FormFactorFull.Substring(currentPosition, MicCharLength);
                currentPosition                   += MicCharLength;
                wirelessAbb = FormFactorFull.Substring(currentPosition, WirelessCharLength);
                currentPosition += WirelessCharLength;

                if (FormFactorFull.Length > currentPosition)
                {
                    if (FormFactorFull.Length == currentPosition + 1 + 2)
                    {
                        modelExtAbb   = FormFactorFull.Substring(currentPosition, MicCharLength);
                        powerLevelAbb = FormFactorFull.Substring(currentPosition + 1, PowerLevelCharLength);
                    }
                    else if (FormFactorFull.Length == currentPosition + 2)
                    {
                        powerLevelAbb = FormFactorFull.Substring(currentPosition, PowerLevelCharLength);
                    }
                    else
                    {
                        modelExtAbb = FormFactorFull.Substring(currentPosition, MicCharLength);
                    }
                }
            }
            else
            {
                // Otherwise the code keeps all four characters and the battery starts at index 6;
                // only the KIT abbreviation is read as a two-character battery.
                currentPosition += 4;
                if (FormFactorFull.Substring(currentPosition, BatterysizeCharLengthMin) == CyveZo.XPlatform.BleIdentifier.BatterySizeHelper.BatterySizeEnumToAbbreviation(CyveZo.XPlatform.BleIdentifier.BatterySize.KIT))
                {
                    batterySizeAbb = FormFactorFull.Substring(currentPosition, BatterysizeCharLengthMin);
                    currentPosition += BatterysizeCharLengthMin;
                }
                else
                {
                    batterySizeAbb = FormFactorFull.Substring(currentPosition, BatterysizeCharLengthMax);
                    currentPosition += BatterysizeCharLengthMax;
                }

                // The character after the battery is skipped without being stored, so this branch
                // never sets IsDual.
                currentPosition++;
                wirelessAbb = FormFactorFull.Substring(currentPosition, WirelessCharLength);
                currentPosition++;

                if (FormFactorFull.Length > currentPosition)
                {
                    if (FormFactorFull.Length == currentPosition + 1 + 2)
                    {
                        modelExtAbb   = FormFactorFull.Substring(currentPosition, MicCharLength);
                        powerLevelAbb = FormFactorFull.Substring(currentPosition + 1, PowerLevelCharLength);
                    }
                    else if (FormFactorFull.Length == currentPosition + PowerLevelCharLength)
                    {
                        powerLevelAbb = FormFactorFull.Substring(currentPosition, PowerLevelCharLength);
                    }
                    else
                    {
                        modelExtAbb = FormFactorFull.Substring(currentPosition, MicCharLength);
                    }
                }
            }
        }

        if (wirelessAbb is not null)
        {
            // Wireless only when the character equals the helper's Wireless abbreviation.
            IsWireless = wirelessAbb == CyveZo.XPlatform.BleIdentifier.WirelessHelper.WirelessConfigurationEnumToAbbreviation(WirelessConfiguration.Wireless);
        }

        if (microphoneAbb is not null)
        {
            IsDual = CyveZo.XPlatform.BleIdentifier.MicrophoneConfigurationHelper.MicrophoneConfigurationAbbreviationToEnum(microphoneAbb) == MicrophoneConfiguration.Dual;
        }

        if (modelExtAbb is not null)
        {
            // The letter's offset from 'A' plus one; e.g. 'B' gives extension 2.
            ModelExtension = (ModelExtension)(modelExtAbb[0] - _CHARACTER_A + 1);
        }

        if (powerLevelAbb is not null)
        {
            // When _IsLegacy is set, power codes are tried in order and the first match wins. BTE
            // with HO gives CustomSculpted, then any code known to the helper is mapped, then RIE
            // with UC gives Fiber, then SC or UC gives NotDefined. An unmatched code leaves the
            // value unchanged, and a helper-known code wins over the RIE rule.
            if (!_IsLegacy)
            {
                DeviceConfigurationValue = CyveZo.XPlatform.BleIdentifier.DevicePowerLevelHelper.DevicePowerLevelAbbreviationToEnum(powerLevelAbb);
            }
            else if (unParsedPartsOfName?.ToUpperInvariant() == "BTE" && powerLevelAbb == "HO")
            {
                DeviceConfigurationValue = DeviceConfiguration.CustomSculpted;
            }
            else if (CyveZo.XPlatform.BleIdentifier.DevicePowerLevelHelper.DevicePowerLevelsLookUp.Values.Contains(powerLevelAbb))
            {
                DeviceConfigurationValue = CyveZo.XPlatform.BleIdentifier.DevicePowerLevelHelper.DevicePowerLevelAbbreviationToEnum(powerLevelAbb);
            }
            else if (unParsedPartsOfName is not null && unParsedPartsOfName.ToUpperInvariant() == "RIE" && powerLevelAbb == "UC")
            {
                DeviceConfigurationValue = DeviceConfiguration.Fiber;
            }
            else if (powerLevelAbb == "SC" || powerLevelAbb == "UC")
            {
                DeviceConfigurationValue = DeviceConfiguration.NotDefined;
            }
        }

        if (batterySizeAbb is not null)
        {
            BatterySize = CyveZo.XPlatform.BleIdentifier.BatterySizeHelper.BatteryAbbreviationToEnum(batterySizeAbb);
        }

        if (unParsedPartsOfName is not null)
        {
            // The form code is normalised before lookup, case-insensitively. A code starting with
            // ITE becomes ITE and one starting with MIC becomes ITC, while exactly MC becomes CIC
            // and exactly SPB becomes BTE. So the "MC" set for the fixed-prefix layout ends as
            // CIC.
            if (unParsedPartsOfName.ToUpperInvariant().StartsWith("ITE"))
            {
                unParsedPartsOfName = "ITE";
            }

            if (unParsedPartsOfName.ToUpperInvariant().StartsWith("MIC"))
            {
                unParsedPartsOfName = "ITC";
            }

            if (unParsedPartsOfName.ToUpperInvariant().Equals("MC", System.StringComparison.Ordinal))
            {
                unParsedPartsOfName = "CIC";
            }

            if (unParsedPartsOfName.ToUpperInvariant().Equals("SPB", System.StringComparison.Ordinal))
            {
                unParsedPartsOfName = "BTE";
            }

            FormFactorValue = CyveZo.XPlatform.BleIdentifier.FormfactorHelper.FormFactorAbbreviationToEnum(unParsedPartsOfName);
        }
    }
}

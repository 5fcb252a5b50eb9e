using CyveZo.XPlatform.BleIdentifier.Organization;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace CyveZo.XPlatform.BleIdentifier
{
    /// <summary>
    /// Container for all enumeration indentifiers to keep a single source of truth. Provides a simple way
    /// to look up human readable strings to identify enumerations. As a helper method, can also allow lookups
    /// to convert string/char concatenations from a human readble model number (as an example) and convert it
    /// to a fully typed enum structure. This is helpful for producing useful information when given a simplified
    /// string of characters (like a model number and/or BLE Descriptor)
    /// </summary>
    public static class ConstantLookUps
    {
        #region Lookup Tables

        /// <summary>
        /// Lookup Table used to convert the Enumerated value "AlgoPackage" into a user readble or human readable string.
        /// Binding this LookupTable with a description enafbles the binding to produce a human readable answer rather than
        /// producing some sort of cryptic number or identifier enumeration that has no inherent meaning to the user.
        /// </summary>
        public static ReadOnlyDictionary<AlgoPackage, string> AlgoPacakgesLookUp => AlgorithmPlatformHelper.AlgoPackagesLookUp;

        /// <summary>
        /// Lookup Table used to convert the Enumerated value "Brand" name into a user readble or human readable string.
        /// Binding this LookupTable with a description enafbles the binding to produce a human readable answer rather than
        /// producing some sort of cryptic number or identifier enumeration that has no inherent meaning to the user.
        /// </summary>
        public static ReadOnlyDictionary<Brand, string> BrandsLookUp => BrandHelper.BrandsLookUp;

        /// <summary>
        /// Lookup Table used to convert the Enumerated value "WirelessConfiguration" name into a user readble or human readable string.
        /// Binding this LookupTable with a description enafbles the binding to produce a human readable answer rather than
        /// producing some sort of cryptic number or identifier enumeration that has no inherent meaning to the user.
        /// </summary>
        public static ReadOnlyDictionary<WirelessConfiguration, string> WirelessConfigurationLookUp => WirelessHelper.WirelessConfigurationLookUp;

        /// <summary>
        /// Lookup Table used to convert the Enumerated value "FormFactor" name into a user readble or human readable string.
        /// Binding this LookupTable with a description enafbles the binding to produce a human readable answer rather than
        /// producing some sort of cryptic number or identifier enumeration that has no inherent meaning to the user.
        /// </summary>
        public static ReadOnlyDictionary<FormFactor, string> FormFactorsLookUp => FormfactorHelper.FormFactorsLookUp;

        /// <summary>
        /// Lookup Table used to convert the Enumerated value "BatterySize" name into a user readble or human readable string.
        /// Binding this LookupTable with a description enafbles the binding to produce a human readable answer rather than
        /// producing some sort of cryptic number or identifier enumeration that has no inherent meaning to the user.
        /// </summary>
        public static ReadOnlyDictionary<BatterySize, string> BatterySizesLookUp => BatterySizeHelper.BatterySizesLookUp;

        /// <summary>
        /// Lookup Table used to convert the Enumerated value "MicrophoneConfiguration" name into a user readble or human readable string.
        /// Binding this LookupTable with a description enafbles the binding to produce a human readable answer rather than
        /// producing some sort of cryptic number or identifier enumeration that has no inherent meaning to the user.
        /// </summary>
        public static ReadOnlyDictionary<MicrophoneConfiguration, string> MicrophoneConfigurationLookUp => MicrophoneConfigurationHelper.MicrophoneConfigurationLookUp;

        /// <summary>
        /// Lookup Table used to convert the Enumerated value "PricePoint" name into a user readble or human readable string.
        /// Binding this LookupTable with a description enafbles the binding to produce a human readable answer rather than
        /// producing some sort of cryptic number or identifier enumeration that has no inherent meaning to the user.
        /// </summary>
        public static ReadOnlyDictionary<PricePoint, string> PricePointsLookUp => PricePointHelper.PricePointsLookUp;

        /// <summary>
        /// Lookup Table used to convert the Enumerated value "HardwarePlatformw" name into a user readble or human readable string.
        /// Binding this LookupTable with a description enafbles the binding to produce a human readable answer rather than
        /// producing some sort of cryptic number or identifier enumeration that has no inherent meaning to the user.
        /// </summary>
        public static ReadOnlyDictionary<HardwarePlatform, string> HardwarePlatformsLookUp => HardwarePlatformHelper.HardwarePlatformsLookUp;

        /// <summary>
        /// Lookup Table used to convert the Enumerated value "DevicePowerLevel" name into a user readble or human readable string.
        /// Binding this LookupTable with a description enafbles the binding to produce a human readable answer rather than
        /// producing some sort of cryptic number or identifier enumeration that has no inherent meaning to the user.
        /// </summary>
        public static ReadOnlyDictionary<DeviceConfiguration, string> DevicePowerLevelsLookUp => DevicePowerLevelHelper.DevicePowerLevelsLookUp;

        /// <summary>
        /// Lookup Table used to convert the Enumerated value "ModelExtension" name into a user readble or human readable string.
        /// Binding this LookupTable with a description enafbles the binding to produce a human readable answer rather than
        /// producing some sort of cryptic number or identifier enumeration that has no inherent meaning to the user.
        /// </summary>
        public static ReadOnlyDictionary<ModelExtension, string> ModelExtensionLookUp => ModelExtensionHelper.ModelExtensionLookUp;
 
        #endregion

        #region Lookup methods

        /// <summary>
        /// method to convert a device configuratio enununmeration name into a short abbreviation
        /// </summary>
        /// <param name="deviceConfiguration"></param>
        /// <returns></returns>
        public static string DevicePowerLevelEnumToAbbreviation(DeviceConfiguration deviceConfiguration) => DevicePowerLevelHelper.DevicePowerLevelEnumToAbbreviation(deviceConfiguration);

        /// <summary>
        /// method to convert a Device configuration abbreviation into an enumeration name
        /// </summary>
        /// <param name="abbreviation"></param>
        /// <returns></returns>
        public static DeviceConfiguration DevicePowerLevelAbbreviationToEnum(string abbreviation) => DevicePowerLevelHelper.DevicePowerLevelAbbreviationToEnum(abbreviation);

        /// <summary>
        /// method to convert a brand configuration enumeration into a short abbreviation
        /// </summary>
        /// <param name="brand"></param>
        /// <returns></returns>
        public static string BrandEnumToAbbreviation(Brand brand) => BrandHelper.BrandEnumToAbbreviation(brand);

        /// <summary>
        /// method to convert a Brand abbreviation into an enumeration name
        /// </summary>
        /// <param name="abbreviation"></param>
        /// <returns></returns>
        public static Brand BrandAbbreviationToEnum(string abbreviation) => BrandHelper.BrandAbbreviationToEnum(abbreviation);

        /// <summary>
        /// method to convert an algo configuration enumeration into a short abbreviation
        /// </summary>
        /// <param name="algoPackage"></param>
        /// <returns></returns>
        public static string AlgoPackageEnumToAbbreviation(AlgoPackage algoPackage) => AlgorithmPlatformHelper.AlgoPackageEnumToAbbreviation(algoPackage);

        /// <summary>
        /// method to convert a Algorithm Package abbreviation into an enumeration name
        /// </summary>
        /// <param name="abbreviation"></param>
        /// <returns></returns>
        public static AlgoPackage AlgoPackageAbbreviationToEnum(string abbreviation) => AlgorithmPlatformHelper.AlgoPackageAbbreviationToEnum(abbreviation);

        /// <summary>
        /// method to convert a battery configuration enumeration into a short abbreviation
        /// </summary>
        /// <param name="batterySize"></param>
        /// <returns></returns>
        public static string BatterySizeEnumToAbbreviation(BatterySize batterySize) => BatterySizeHelper.BatterySizeEnumToAbbreviation(batterySize);

        /// <summary>
        /// method to convert a Battery Size abbreviation into an enumeration name
        /// </summary>
        /// <param name="abbreviation"></param>
        /// <returns></returns>
        public static BatterySize BatteryAbbreviationToEnum(string abbreviation) => BatterySizeHelper.BatteryAbbreviationToEnum(abbreviation);

        /// <summary>
        /// method to convert a price point configuration enumeration into a short abbreviation
        /// </summary>
        /// <param name="pricePoint"></param>
        /// <returns></returns>
        public static string PricePointEnumToAbbreviation(PricePoint pricePoint) => PricePointHelper.PricePointEnumToAbbreviation(pricePoint);

        /// <summary>
        /// method to convert a PricePoint abbreviation into an enumeration name
        /// </summary>
        /// <param name="abbreviation"></param>
        /// <returns></returns>
        public static PricePoint PricePointAbbreviationToEnum(string abbreviation) => PricePointHelper.PricePointAbbreviationToEnum(abbreviation);

        /// <summary>
        /// method to convert a hardware platform configuration enumeration into a short abbreviation
        /// </summary>
        /// <param name="hardwarePlatform"></param>
        /// <returns></returns>
        public static string HardwarePlatformLookUpEnumToAbbreviation(HardwarePlatform hardwarePlatform) => HardwarePlatformHelper.HardwarePlatformLookUpEnumToAbbreviation(hardwarePlatform);

        /// <summary>
        /// method to convert a hardware platform abbreviation into an enumeration name
        /// </summary>
        /// <param name="abbreviation"></param>
        /// <returns></returns>
        public static HardwarePlatform HardwarePlatformAbbreviationToEnum(string abbreviation) => HardwarePlatformHelper.HardwarePlatformAbbreviationToEnum(abbreviation);

        /// <summary>
        /// method to convert a form factor enumeration name into a short abbreviation
        /// </summary>
        /// <param name="formFactor"></param>
        /// <returns></returns>
        public static string FormFactorEnumToAbbreviation(FormFactor formFactor) => FormfactorHelper.FormFactorEnumToAbbreviation(formFactor);

        /// <summary>
        /// method to convert a formfactor abbreviation into an enumeration name
        /// </summary>
        /// <param name="abbreviation"></param>
        /// <returns></returns>
        public static FormFactor FormFactorAbbreviationToEnum(string abbreviation) => FormfactorHelper.FormFactorAbbreviationToEnum(abbreviation);

        /// <summary>
        /// method to convert a microphone configuration enumeration into a short abbreviation
        /// </summary>
        /// <param name="microphoneConfiguration"></param>
        /// <returns></returns>
        public static string MicrophoneConfigurationEnumToAbbreviation(MicrophoneConfiguration microphoneConfiguration) => MicrophoneConfigurationHelper.MicrophoneConfigurationEnumToAbbreviation(microphoneConfiguration);

        /// <summary>
        /// method to convert a MicropnhoneConfiguration abbreviation into an enumeration name
        /// </summary>
        /// <param name="abbreviation"></param>
        /// <returns></returns>
        public static MicrophoneConfiguration MicrophoneConfigurationAbbreviationToEnum(string abbreviation) => MicrophoneConfigurationHelper.MicrophoneConfigurationAbbreviationToEnum(abbreviation);

        /// <summary>
        /// method to convert a wireless configuration enumeration into a short abbreviation
        /// </summary>
        /// <param name="wirelessConfiguration"></param>
        /// <returns></returns>
        public static string WirelessConfigurationEnumToAbbreviation(WirelessConfiguration wirelessConfiguration) => WirelessHelper.WirelessConfigurationEnumToAbbreviation(wirelessConfiguration);

        /// <summary>
        /// method to convert a Wireless Configuration abbreviation into an enumeration name
        /// </summary>
        /// <param name="abbreviation"></param>
        /// <returns></returns>
        public static WirelessConfiguration WirelessConfiguratioAbbreviationToEnum(string abbreviation) => WirelessHelper.WirelessConfiguratioAbbreviationToEnum(abbreviation);

        /// <summary>
        /// method to convert a model extension configuration enumeration into a short abbreviation
        /// </summary>
        /// <param name="modelExtension"></param>
        /// <returns></returns>
        public static string ModelExtensionEnumToAbbreviation(ModelExtension modelExtension) => ModelExtensionHelper.ModelExtensionEnumToAbbreviation(modelExtension);

        /// <summary>
        /// method to convert a Model Extension abbreviation into an enumeration name
        /// </summary>
        /// <param name="abbreviation"></param>
        /// <returns></returns>
        public static ModelExtension ModelExtensionAbbreviationToEnum(string abbreviation) => ModelExtensionHelper.ModelExtensionAbbreviationToEnum(abbreviation);

        #endregion

        #region Some Obsolete Abbreviations for backwards compatibility
        /// <summary>
        /// Kept for older callers and equal to PricePointHelper.CdiPricePoint, so both fields must
        /// change together if that value ever moves.
        /// </summary>
        [Obsolete("Refer to entity Helper class lookups for this information")]
        public static readonly PricePoint CdiPricePoint = PricePoint.GenericFacePlate;

        #region AlgorithmAbbreviations

        /// <summary>
        /// These obsolete strings are fixed copies and are not read from the helper lookups, so a
        /// change to a helper's abbreviation will not show here.
        /// </summary>
        [Obsolete("Refer to entity Helper class lookups for this information")]
        public static readonly string AlgoP6Abbreviation = "P6";

        #endregion

        #region BatterySizeAbbreviations

        /// <summary>
        /// Battery abbreviations are the size numbers as strings, so compare them as text and never
        /// parse them as integers.
        /// </summary>
        [Obsolete("Refer to entity Helper class lookups for this information")]
        public static readonly string BatterySize13Abbreviation = "13";

        [Obsolete("Refer to entity Helper class lookups for this information")]
        public static readonly string BatterySize10AAbbreviation = "10A";

        [Obsolete("Refer to entity Helper class lookups for this information")]
        public static readonly string BatterySize312Abbreviation = "312";

        [Obsolete("Refer to entity Helper class lookups for this information")]
        public static readonly string BatterySize675Abbreviation = "675";

        #endregion

        #region HardwarePlatformAbbreviations

        /// <summary>
        /// Platform codes are two letters, case sensitive as written; "Lx" covers one platform name
        /// joined with an underscore.
        /// </summary>
        [Obsolete("Refer to entity Helper class lookups for this information")]
        public static readonly string HardwarePlatformSydneyAbbreviation = "Sy";

        [Obsolete("Refer to entity Helper class lookups for this information")]
        public static readonly string HardwarePlatformMilanoAbbreviation = "Mi";

        [Obsolete("Refer to entity Helper class lookups for this information")]
        public static readonly string HardwarePlatformBostonAbbreviation = "Bo";

        [Obsolete("Refer to entity Helper class lookups for this information")]
        public static readonly string HardwarePlatformPhoneixAbbreviation = "Ph";

        [Obsolete("Refer to entity Helper class lookups for this information")]
        public static readonly string HardwarePlatformLondonAbbreviation = "Lo";

        [Obsolete("Refer to entity Helper class lookups for this information")]
        public static readonly string HardwarePlatformRenoAbbreviation = "Re";

        [Obsolete("Refer to entity Helper class lookups for this information")]
        public static readonly string HardwarePlatformDelhiAbbreviation = "De";

        /// <summary>
        /// This code is "Lx", not the first two letters of the name, unlike most of the other
        /// platform codes.
        /// </summary>
        [Obsolete("Refer to entity Helper class lookups for this information")]
        public static readonly string HardwarePlatformLuxor_LimaAbbreviation = "Lx";

        [Obsolete("Refer to entity Helper class lookups for this information")]
        public static readonly string HardwarePlatformBerlinAbbreviation = "Be";

        [Obsolete("Refer to entity Helper class lookups for this information")]
        public static readonly string HardwarePlatformDallasAbbreviation = "Da";

        [Obsolete("Refer to entity Helper class lookups for this information")]
        public static readonly string HardwarePlatformDundeeAbbreviation = "Du";

        [Obsolete("Refer to entity Helper class lookups for this information")]
        public static readonly string HardwarePlatformLutonAbbreviation = "Lu";

        #endregion

        #region Price Point Abbreviations

        /// <summary>
        /// Price point codes are three characters, except the generic face plate code, which has
        /// three capitals.
        /// </summary>
        [Obsolete("Refer to entity Helper class lookups for this information")]
        public static readonly string PricePointTopAbbreviation = "Top";

        [Obsolete("Refer to entity Helper class lookups for this information")]
        public static readonly string PricePointPrimePlusAbbreviation = "Prp";

        [Obsolete("Refer to entity Helper class lookups for this information")]
        public static readonly string PricePointPlusAbbreviation = "Pls";

        [Obsolete("Refer to entity Helper class lookups for this information")]
        public static readonly string PricePointBasicAbbreviation = "Bas";

        [Obsolete("Refer to entity Helper class lookups for this information")]
        public static readonly string PricePointPrimeAbbreviation = "Prm";

        [Obsolete("Refer to entity Helper class lookups for this information")]
        public static readonly string PricePointBudgetTopAbbreviation = "Bdt";

        [Obsolete("Refer to entity Helper class lookups for this information")]
        public static readonly string PricePointBudgetPlusAbbreviation = "Bdp";

        [Obsolete("Refer to entity Helper class lookups for this information")]
        public static readonly string PricePointBudgetBasicAbbreviation = "Bdb";

        [Obsolete("Refer to entity Helper class lookups for this information")]
        public static readonly string PricePointGenericFacePlateAbbreviation = "GFP";

        #endregion

        #region Brand Abbreviations

        /// <summary>
        /// The brand codes do not spell the brand names, so look each one up in its table and never
        /// derive it from the name.
        /// </summary>
        [Obsolete("Refer to entity Helper class lookups for this information")]
        public static readonly string BrandUnKnownAbbreviation = "GN";

        [Obsolete("Refer to entity Helper class lookups for this information")]
        public static readonly string BrandCyveZoAbbreviation = "RS";

        [Obsolete("Refer to entity Helper class lookups for this information")]
        public static readonly string BrandObrirexAbbreviation = "BT";

        [Obsolete("Refer to entity Helper class lookups for this information")]
        public static readonly string BrandFenvoraAbbreviation = "IN";

        [Obsolete("Refer to entity Helper class lookups for this information")]
        public static readonly string BrandCallanoCBASAbbreviation = "CB";

        [Obsolete("Refer to entity Helper class lookups for this information")]
        public static readonly string BrandCallanoCILAbbreviation = "CI";

        #endregion

        #region FormfactorAbbreviations

        /// <summary>
        /// The form factor codes that start with "M" or "P" add one letter to a base code, so a
        /// prefix match on "BTE" or "ITE" would not be exact.
        /// </summary>
        [Obsolete("Refer to entity Helper class lookups for this information")]
        public static readonly string FormFactorBTEAbbreviation = "BTE";

        [Obsolete("Refer to entity Helper class lookups for this information")]
        public static readonly string FormFactorPBTEAbbreviation = "PBTE";

        [Obsolete("Refer to entity Helper class lookups for this information")]
        public static readonly string FormFactorMBTEAbbreviation = "MBTE";

        [Obsolete("Refer to entity Helper class lookups for this information")]
        public static readonly string FormFactorRIEAbbreviation = "RIE";

        [Obsolete("Refer to entity Helper class lookups for this information")]
        public static readonly string FormFactorMRIEAbbreviation = "MRIE";

        [Obsolete("Refer to entity Helper class lookups for this information")]
        public static readonly string FormFactorITEAbbreviation = "ITE";

        [Obsolete("Refer to entity Helper class lookups for this information")]
        public static readonly string FormFactorMITEAbbreviation = "MITE";

        [Obsolete("Refer to entity Helper class lookups for this information")]
        public static readonly string FormFactorITCAbbreviation = "ITC";

        [Obsolete("Refer to entity Helper class lookups for this information")]
        public static readonly string FormFactorMITCAbbreviation = "MITC";

        [Obsolete("Refer to entity Helper class lookups for this information")]
        public static readonly string FormFactorCICAbbreviation = "CIC";

        [Obsolete("Refer to entity Helper class lookups for this information")]
        public static readonly string FormFactorMCICAbbreviation = "MCIC";

        [Obsolete("Refer to entity Helper class lookups for this information")]
        public static readonly string FormFactorIICAbbreviation = "IIC";        

        #endregion

        #region MicrophoneConfigurationAbbreviations

        /// <summary>
        /// "D" is also ModelExtension_DAbbreviation, so a bare letter only has meaning once you
        /// know which field it came from.
        /// </summary>
        [Obsolete("Refer to entity Helper class lookups for this information")]
        public static readonly string MicrophoneConfigurationSingleAbbreviation = "S";

        [Obsolete("Refer to entity Helper class lookups for this information")]
        public static readonly string MicrophoneConfigurationDualAbbreviation = "D";

        [Obsolete("Refer to entity Helper class lookups for this information")]
        public static readonly string MicrophoneConfigurationTripleAbbreviation = "T";

        [Obsolete("Refer to entity Helper class lookups for this information")]
        public static readonly string MicrophoneConfigurationQuadAbbreviation = "Q";

        #endregion

        #region DevicePowerLevelAbbreviations

        /// <summary>
        /// Each power level code is two letters: the first gives the level (N, H, L or E) and the
        /// second gives closed or open (C or O).
        /// </summary>
        [Obsolete("Refer to entity Helper class lookups for this information")]
        public static readonly string DevicePowerLevelNormalPowerClosedAbbreviation = "NC";

        [Obsolete("Refer to entity Helper class lookups for this information")]
        public static readonly string DevicePowerLevelNormalPowerOpenAbbreviation = "NO";

        [Obsolete("Refer to entity Helper class lookups for this information")]
        public static readonly string DevicePowerLevelHighPowerClosedAbbreviation = "HC";

        [Obsolete("Refer to entity Helper class lookups for this information")]
        public static readonly string DevicePowerLevelHighPowerOpenAbbreviation = "HO";

        [Obsolete("Refer to entity Helper class lookups for this information")]
        public static readonly string DevicePowerLevelLowNoiseClosedAbbreviation = "LC";

        /// <summary>
        /// "LO" is a power level code, not the platform code "Lo"; the two differ only in case.
        /// </summary>
        [Obsolete("Refer to entity Helper class lookups for this information")]
        public static readonly string DevicePowerLevelLowNoiseOpenAbbreviation = "LO";

        [Obsolete("Refer to entity Helper class lookups for this information")]
        public static readonly string DevicePowerLevelExtendedClosedAbbreviation = "EC";

        [Obsolete("Refer to entity Helper class lookups for this information")]
        public static readonly string DevicePowerLevelExtendedOpenAbbreviation = "EO";

        #endregion

        #region WirelessConfigurationAbbreviations

        /// <summary>
        /// "N" here is the same string as ModelExtension_NAbbreviation.
        /// </summary>
        [Obsolete("Refer to entity Helper class lookups for this information")]
        public static readonly string WirelessConfiguratioWirelessAbbreviation = "W";

        [Obsolete("Refer to entity Helper class lookups for this information")]
        public static readonly string WirelessConfigurationNonWirelessAbbreviation = "N";

        #endregion

        #region ModelExtensionAbbreviations

        /// <summary>
        /// A single space stands for no extension, so trimming a model string before the lookup
        /// would lose this value.
        /// </summary>
        [Obsolete("Refer to entity Helper class lookups for this information")]
        public static readonly string ModelExtension_NoneAbbreviation = " ";

        [Obsolete("Refer to entity Helper class lookups for this information")]
        public static readonly string ModelExtension_AAbbreviation = "A";

        [Obsolete("Refer to entity Helper class lookups for this information")]
        public static readonly string ModelExtension_BAbbreviation = "B";

        [Obsolete("Refer to entity Helper class lookups for this information")]
        public static readonly string ModelExtension_CAbbreviation = "C";

        [Obsolete("Refer to entity Helper class lookups for this information")]
        public static readonly string ModelExtension_DAbbreviation = "D";

        [Obsolete("Refer to entity Helper class lookups for this information")]
        public static readonly string ModelExtension_EAbbreviation = "E";

        [Obsolete("Refer to entity Helper class lookups for this information")]
        public static readonly string ModelExtension_FAbbreviation = "F";

        [Obsolete("Refer to entity Helper class lookups for this information")]
        public static readonly string ModelExtension_GAbbreviation = "G";

        [Obsolete("Refer to entity Helper class lookups for this information")]
        public static readonly string ModelExtension_HAbbreviation = "H";

        [Obsolete("Refer to entity Helper class lookups for this information")]
        public static readonly string ModelExtension_IAbbreviation = "I";

        [Obsolete("Refer to entity Helper class lookups for this information")]
        public static readonly string ModelExtension_JAbbreviation = "J";

        [Obsolete("Refer to entity Helper class lookups for this information")]
        public static readonly string ModelExtension_KAbbreviation = "K";

        [Obsolete("Refer to entity Helper class lookups for this information")]
        public static readonly string ModelExtension_LAbbreviation = "L";

        [Obsolete("Refer to entity Helper class lookups for this information")]
        public static readonly string ModelExtension_MAbbreviation = "M";

        [Obsolete("Refer to entity Helper class lookups for this information")]
        public static readonly string ModelExtension_NAbbreviation = "N";

        [Obsolete("Refer to entity Helper class lookups for this information")]
        public static readonly string ModelExtension_OAbbreviation = "O";

        #endregion
        #endregion
    }
}

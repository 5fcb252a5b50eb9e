/*
 * Holds the preference names that decide which settings file stores each value, grouped as
 * machine-wide, per-user and target-rule parameters.
 * PreferenceServiceExtensions.InitializePreferences passes Machine and TargetRuleParameters to the
 * provider for Machine.pref and User to the provider for User.pref, while the Market.pref provider
 * gets neither list.
 */
using System.Collections.Generic;

namespace CyveZo.Fuse2.Config
{
    /// <summary>
    /// Manages what is in which settings file.
    /// </summary>
    internal static class PersistedPreferences
    {
        /// <summary>
        /// Names handed to the Machine.pref provider, whose file sits under the common application
        /// data folder and is therefore shared by every user of the computer. The field is readonly
        /// only as a reference, so the list itself can still be added to or changed at run time.
        /// </summary>
        public static readonly List<string> Machine = new List<string>
        {
            "CommDevices",
            "SpecType",
            "CouplerType",
            "TargetRule",
            "PediatricTargetRule",
            "ExperienceLevel",
            "PLCode",
            "UsePLCode",
            "PinCode",
            "UsePinCode",
            "PinCodePeriod",
            "ClinicName",
            "ClinicAddress",
            "ClinicPhone",
            "ClinicLogo",
            "UpdatesCheckOnSchedule",
            "UpdatesDownloadAutomatically",
            "EnableWebUpdates",
            "UpdatesFrequency",
            "UpdatesReminderDate",
            "UpdatesNextCheckDate",
            "Gender",
            "ClientType",
            "Depth",
            "AidQuantities",
            "Limiting",
            "MicPosition",
            "Orientation",
            "Channels",
            "NL2Language",
            "SNS",
            "EnableAnalytics",
            "EnableAnonymization",
            "SystemAnalyticsDate",
            "VideoDevice",
            "MicrophoneDevice",
            "ShouldBase64Encode",
            "RemDriverType",
            "PushToSelect",
            "PreferenceOptimization",
            "SharedComputer",
            "EnableFirmwareUpdates",
            "MigrateToSQLite",
            "MigrateToSQLiteSAVersion",
            "Channels",
            "Limiting",
            "MicPosition",
            "Orientation",
            "ClientType",
            "Depth",
            "NL2Language",
            "EnableFastView",
            "PlayHoverAnimation",
        };

        /// <summary>
        /// Names handed to the User.pref provider, whose file sits under the per-user application
        /// data folder, so these values can differ between accounts on the same computer.
        /// </summary>
        public static readonly List<string> User = new List<string>
        {
            "Language",
            "AutorelateSaveOption",
            "StartScrn_FineTune",
            "StartScrn_NewFitting",
            "NavigatingToFitting",
            "PreferFitting",
            "InSituToneType",
            "InSituToneLength",
            "PercentGain",
            "PercentGainForComfortUser",
            "FrequentEnvironments1",
            "FrequentEnvironments2",
            "FrequentEnvironments3",
            "FrequentEnvironments4",
            "UseUCL",
            "CheckVentCorrection",
            "UseBoneConduction",
            "DFSGainClampingEnabled",
            "MuteHIWhenFitting",
            "AlwaysPromptCalibration",
            "BinauralCorrection",
            "Bimodal",
            "InSituForCustom",
            "RemoteFineTune",
            "PatientFineTuneInitialStatus",
            "RemoteFirmwareUpdate",
            "PatientFirmwareUpdateInitialStatus",
            "DoNotuseProxySetting",
            "AutoDetectProxySetting",
            "ShowTVMenuItem",
            "FavoriteInstruments",
            "PreferredVideoDevice",
            "PreferredAudioDevice",
            "DoNotShowAgainMessages",
            "IsCloudActive",
            "EnableTapControl",
        };

        /// <summary>
        /// Passed as the extra list argument of the Machine.pref provider; each of these six names
        /// also appears in Machine, so they are a subset of the machine-wide settings rather than a
        /// separate file.
        /// </summary>
        public static readonly List<string> TargetRuleParameters = new List<string>
        {
            "Channels",
            "Limiting",
            "MicPosition",
            "Orientation",
            "Depth",
            "NL2Language"
        };
    }
}

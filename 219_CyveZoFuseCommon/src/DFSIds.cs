/*
 * Gathers the string keys under which DFS initialization commands, progress responses, settings
 * and data are addressed; most carry a 'DfsInitialization.' prefix, the diagnostic ones
 * 'InternalDfsInitialization.', and a few carry none. Being const, each value is compiled into the
 * code that reads it, so a changed key reaches other assemblies only after they are rebuilt.
 */
namespace CyveZo.Fuse.Common
{
    public class DFSIds
    {
        // UI Commands
        public const string StartCalibration = "DfsInitialization.StartInitialization";
        public const string AbortCalibration = "DfsInitialization.AbortInitialization";
        // UI Responses
        public const string CalibrationProgress = "DfsInitialization.InitializationProgress";
        public const string StatusCode = "DfsInitialization.StatusCode";

        // UI Properties
        public const string CalibrationDuration = "DfsInitialization.NoiseDuration";
        public const string CalibrationLevel = "DfsInitialization.NoiseAmplitude";
        public const string AutoLevelEnabled = "DfsInitialization.AutoLevelEnabled";
        
        // Domain Commands
        public const string CommitDfs = "DfsInitialization.CommitDfsInit";

        // Other
        public const string MSG = "MaximumStableGain";
        
        // Diagnostic
        public const string FakeData = "InternalDfsInitialization.FakeInit";
        /// <summary>
        /// The diagnostic keys start with 'InternalDfsInitialization.', so a search for keys
        /// starting with 'DfsInitialization.' does not find them.
        /// </summary>
        public const string LogIsEnabled = "InternalDfsInitialization.LoggingEnabled";
        public const string LogFileName = "InternalDfsInitialization.LogFileName";

        public const string UICalibrationData = "UICalibrationData";
        public const string MaximumCalibrationCurve = "DfsInitialization.MaxAllowableCalibrationCurve";
        public const string Type = "DfsInitialization.DfsType";
        public const string TypeOmni = "TypeOmni";
        public const string TypeOmniAndDual = "TypeOmniAndDual";

        /// <summary>
        /// The constant names say RawData while the keys say InitializationData and InitData; the
        /// string is what gets matched, not the name.
        /// </summary>
        public const string GetRawData = "DfsInitialization.GetInitializationData";
        public const string SetRawData = "DfsInitialization.SetInitializationData";
        public const string ResetRawData = "DfsInitialization.ResetInitData";

        // Command that the native code send after telecoil DFS Machine learning calculation
        public const string TCUpdateDFSCommand = "DfsInitialization.UpdateTelecoilDfsData";

        // For logging calibration errors
        public const string LogString = "DfsInitialization.LogString";
    }

}

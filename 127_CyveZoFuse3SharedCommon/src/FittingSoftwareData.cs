namespace CyveZo.Fuse3.Shared.Common
{
    /// <summary>
    /// All user information for FittingSoftware is saved in side arbitrary FineTuner software definitions with the specific naming for identification of Fitting Software Data group.
    /// </summary>
    public static class FittingSoftwareData
    {
        /// <summary>
        /// Prefix shared by every key below, each written as prefix + "." + name.
        /// </summary>
        public const string FittingSoftwareDataPrefix = "FittingSoftwareData";
        public const string LayoutItemName = "FittingSoftwareDataItem";

        //NOTE: do not change names of feailds - used in system model xmls
        public const string ADLState = "FittingSoftwareData.ADLState";
        public const string PinCode = "FittingSoftwareData.PinCode";
        public const string PinCodePeriod = "FittingSoftwareData.PinCodePeriod";
        /// <summary>
        /// The spelling "Binarual" is part of the stored key; correcting it would break matching.
        /// </summary>
        public const string BinarualCorrection = "FittingSoftwareData.BinarualCorrection";

        //NOTE: only for Ratatosk - do not change names of feailds - used in system model xmls
        public const string UserExpLevel = "FittingSoftwareData.UserExpLevel";
        public const string SpeechTestResult = "FittingSoftwareData.SpeechTestResult";

        public const string SNR = "FittingSoftwareData.SNR";
        public const string WRS = "FittingSoftwareData.WRS";
        /// <summary>
        /// Differs from JALLERIX_TubeSize ("JALLERIX.TubeSize"); these are separate stored values.
        /// </summary>
        public const string TubeSize = "FittingSoftwareData.TubeSize";
        public const string DomeSize = "FittingSoftwareData.DomeSize";

        public const string AudiogramThr = "FittingSoftwareData.AudiogramThr";
        public const string AudiogramBCL = "FittingSoftwareData.AudiogramBCL";
        public const string AudiogramLDL = "FittingSoftwareData.AudiogramLDL";
        public const string AudiogramMCL = "FittingSoftwareData.AudiogramMCL"; // Used by ADP aka calibration tool

        public const string ADLResetDate = "FittingSoftwareData.ADLResetDate";
        public const string CircuitType = "FittingSoftwareData.CircuitType"; 
        public const string HIExperienceLevel = "FittingSoftwareData.HIExpLevel";
        public const string AudiogramType = "FittingSoftwareData.AudiogramType";

        public const string IsAutorelated = "FittingSoftwareData.IsAutorelated";
        public const string ProgramLocation = "FittingSoftwareData.ProgramLocation";
        public const string EnvironmentId = "FittingSoftwareData.EnvironmentId"; // Used by ADP aka calibration tool
        public const string FittingRule = "FittingSoftwareData.FittingRule";
        public const string Targets = "FittingSoftwareData.Targets";
        public const string CustomEnvironmentOffsets = "FittingSoftwareData.CustomEnvironmentOffsets";
        public const string CustomTargets = "FittingSoftwareData.CustomTargets";
        public const string ProgramMiscLength = "FittingSoftwareData.ProgramMiscLength";
        public const string ProgramMisc = "FittingSoftwareData.ProgramMisc";
        public const string CompressionMode = "FittingSoftwareData.CompressionMode";
        public const string LFBassboost = "FittingSoftwareData.LFBassboost";
        public const string IsBinauralEnvironment = "FittingSoftwareData.IsBinauralEnvironment";
        public const string TsgProfile = "FittingSoftwareData.TsgProfile";
    }
}

namespace CyveZo.Algorithm.Dooku3
{
    /// <summary>
    /// The names under which the modeller writes its messages and results into the MATLAB script.
    /// </summary>
    public static class ScriptMessageLevelEnum
    {
        public const string Warning = "Warning";
        public const string Error = "Error";
        public const string MaximumStableGainWithoutFeedbackCancellation = "MaximumStableGainWithoutFeedbackCancellation";
    }
}

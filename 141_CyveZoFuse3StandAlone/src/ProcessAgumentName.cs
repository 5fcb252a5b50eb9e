/*
 * Four fixed names for launch mode, patient ID, session ID and GUID process arguments.
 */
namespace CyveZo.Fuse3.StandAlone
{
    public static class ProcessAgumentName
    {
        public const string LaunchMode = "LaunchMode";
        public const string PatientID = "PatientID";
        public const string SessionID = "SessionID";
        public const string Guid = "Guid";
    }
}

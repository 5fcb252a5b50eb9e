/*
 * Five plain int counters. Clone uses MemberwiseClone, and because every field is an int, the copy
 * shares no state with the original.
 */
namespace CyveZo.XPlatform.ADL
{
    public class TappingOnDevice
    {
        public int AcceptedCalls { get; set; }
        public int TerminatedCalls { get; set; }
        public int ProgramChanges { get; set; }
        public int MuteStream { get; set; }
        public int UnMuteStream { get; set; }

        public object Clone()
        {
            return (TappingOnDevice) this.MemberwiseClone();
        }
    }
}

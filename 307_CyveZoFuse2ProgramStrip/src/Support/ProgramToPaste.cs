/*
 * Plain data holder for a program offered for pasting: its index, its name and a none-entry flag.
 */
namespace CyveZo.Fuse2.ProgramStrip.Support
{
    public class ProgramToPaste
    {
        public int ProgramIndex { get; set; }
        public string ProgramName { get; set; }
        public bool NoneEntry { get; set; }

    }
}

/*
 * Holds a pair of display names, the previous one and the current one, set once in the constructor
 * and never changed afterwards.
 */
namespace CyveZo.Fuse2.ProgramStrip.Model
{
    public class DisplayNameChangedValues
    {
        private readonly string _PreviousName;
        private readonly string _CurrentName;

        public DisplayNameChangedValues(string previousName, string currentName)
        {
            _PreviousName = previousName;
            _CurrentName = currentName;
        }
    }
}

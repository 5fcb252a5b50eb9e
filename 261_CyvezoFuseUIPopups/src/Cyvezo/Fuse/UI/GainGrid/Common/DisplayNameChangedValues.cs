/*
 * Immutable pair holding a display name before and after a change, both set once by the
 * constructor.
 */
namespace CyveZo.Fuse.UI.GainGrid.Common
{
    public class DisplayNameChangedValues
    {
        public readonly string PreviousName;
        public readonly string CurrentName;

        public DisplayNameChangedValues(string previousName, string currentName)
        {
            PreviousName = previousName;
            CurrentName = currentName;
        }
    }
}

/*
 * Holds one curve's side, type, description and its per-input-level curve items.
 */
namespace TargetAndResponseViewer
{
    public class CurveData
    {
        public object Side { get; set; }

        public object CurveType { get; set; }

        public string Description { get; set; }

        public CurveItem[] CurveItems { get; set; }
    }
}

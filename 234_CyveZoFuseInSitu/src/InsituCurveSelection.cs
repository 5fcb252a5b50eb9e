using CyveZo.Fuse.Common;

namespace CyveZo.Fuse.InSitu
{
    /// <summary>
    /// One curve the in-situ dialog offers to measure: its type and the name shown.
    /// </summary>
    public class InsituCurveSelection
    {
        public InsituCurveSelection(CurveType curveType, ObjectName name)
        {
            CurveType = curveType;
            Name = name;
        }

        public CurveType CurveType { get; private set; }

        public ObjectName Name { get; private set; }

        public override string ToString()
        {
            return Name?.ToString();
        }
    }
}

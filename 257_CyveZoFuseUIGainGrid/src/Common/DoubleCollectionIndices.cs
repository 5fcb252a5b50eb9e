/*
 * A mutable pair of integer indices, outer and inner, both zero until set.
 */
namespace CyveZo.Fuse.UI.GainGrid.Common
{
    public class DoubleCollectionIndices
    {
        public int OuterIndex
        {
            get;
            set;
        }

        public int InnerIndex
        {
            get;
            set;
        }

    }


}

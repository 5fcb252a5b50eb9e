/*
 * Holds ten WPF colors, one per palette shade from 50 to 900, as plain settable properties, and
 * hands them back as an ordered list. Nothing is checked or computed, so a shade never set keeps
 * the default Color value.
 */
using System.Collections.Generic;

namespace CyveZo.Fuse3.Material
{
    public class MaterialBasePaletteColor
    {
        public System.Windows.Media.Color FiftyColor
        {
            get;
            set;
        }
        public System.Windows.Media.Color OneHundredColor
        {
            get;
            set;
        }
        public System.Windows.Media.Color TwoHundredColor
        {
            get;
            set;
        }
        public System.Windows.Media.Color ThreeHundredColor
        {
            get;
            set;
        }
        public System.Windows.Media.Color FourHundredColor
        {
            get;
            set;
        }
        public System.Windows.Media.Color FiveHundredColor
        {
            get;
            set;
        }
        public System.Windows.Media.Color SixHundredColor
        {
            get;
            set;
        }
        public System.Windows.Media.Color SevenHundredColor
        {
            get;
            set;
        }
        public System.Windows.Media.Color EightHundredColor
        {
            get;
            set;
        }
        public System.Windows.Media.Color NineHundredColor
        {
            get;
            set;
        }
        public MaterialBasePaletteColor() { }
        /// <summary>
        /// Builds a new ten-item list on each call, lightest shade first: index 0 is FiftyColor,
        /// index 5 is FiveHundredColor and index 9 is NineHundredColor. Color is a struct, so the
        /// list holds copies, and changing an item does not change the property. A subclass can
        /// override this to change the order or contents.
        /// </summary>
        public virtual IList<System.Windows.Media.Color> GetMaterialPaletteColors()
        {
            List<System.Windows.Media.Color> result = new List<System.Windows.Media.Color>();
            result.Add(FiftyColor);
            result.Add(OneHundredColor);
            result.Add(TwoHundredColor);
            result.Add(ThreeHundredColor);
            result.Add(FourHundredColor);
            result.Add(FiveHundredColor);
            result.Add(SixHundredColor);
            result.Add(SevenHundredColor);
            result.Add(EightHundredColor);
            result.Add(NineHundredColor);
            return result;
        }
    }
}

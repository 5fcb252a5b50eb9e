/*
 * Holds a display name and a type name, and ToString renders them as a bracketed pair, for example
 * "[Gain; Int16]".
 */
using CyveZo.Ratatosk.NvramLayout;
using CyveZo.Ratatosk.Product;

namespace CyveZo.Ratatosk.Production
{
    internal class Item
    {
        public string DisplayName { get; set; }
        public string TypeName { get; set; }

        public override string ToString()
        {
            return "[" + this.DisplayName + "; " + this.TypeName + "]";
        }
    }
}

using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;

namespace CyveZo.Fuse3.Material
{
    /// <summary>
    /// Holds a collection of <see cref="MaterialColumn"/>.
    /// </summary>
    public class MaterialColumns : ObservableCollection<MaterialColumn>
    {
        /// <summary>
        /// Default constructor.
        /// </summary>
        public MaterialColumns()
            : base()
        {
        }

        /// <summary>
        /// Constructs material columns based upon the provided collection.
        /// </summary>
        /// <param name="collection"></param>
        public MaterialColumns(IEnumerable<MaterialColumn> collection)
            : base(collection)
        {
        }

        /// <summary>
        /// Gets the last or default <see cref="MaterialColumn"/> or the last matching a size if supplied.
        /// </summary>
        /// <param name="size"></param>
        public MaterialColumn FindMaterialColumnOrDefault(MaterialSizes size = MaterialSizes.XLarge)
        {
            // LastOrDefault is used so that a later entry for the same size overrides an earlier
            // one.
            MaterialColumn materialColumn = this.LastOrDefault(p => p.MaterialSize == size);
            if (materialColumn == null)
            {
                // If no entry matches the size, the last entry of any size is used. An empty
                // collection returns null.
                materialColumn = this.LastOrDefault();
            }
            return materialColumn;
        }   // end-method: FindMaterialColumnOrDefault
    }
}

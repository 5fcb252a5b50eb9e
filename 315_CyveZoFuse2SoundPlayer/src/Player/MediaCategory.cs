using CyveZo.Fuse3.MultiMedia;
using System.Collections.Generic;

namespace CyveZo.Fuse2.SoundPlayer.Player
{
    /// <summary>
    /// One grid row; SubCategory maps each column value to its cell.
    /// </summary>
    public class MediaCategory
    {
        /// <summary>
        /// Gets or sets the dimension represented by this subcategory
        /// </summary>
        public SoundDimensionValue Dimension{get;set;}

        /// <summary>
        /// Gets or sets the subcategory
        /// </summary>
        public Dictionary<SoundDimensionValue, MediaSubcategory> SubCategory { get; set; }
        
        public MediaCategory()
        {
            // Created empty so CreateCategories can add cells without a null check.
            SubCategory = new Dictionary<SoundDimensionValue, MediaSubcategory>();
        }
    }
}

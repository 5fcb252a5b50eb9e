using CyveZo.Fuse3.MultiMedia;
using System.Collections.Generic;

namespace CyveZo.Fuse2.SoundPlayer.Player
{
    /// <summary>
    /// One grid cell holding the sounds that match its row and column.
    /// </summary>
    public class MediaSubcategory
    {
        /// <summary>
        /// Gets or sets the dimension represented by this subcategory
        /// </summary>
        public SoundDimensionValue Dimension { get; set; }

        /// <summary>
        /// Gets or sets the sounds available for the current category/subcategory combination
        /// </summary>
        public List<MediaWrapper> Sounds { get; set; }

        public MediaSubcategory()
        {
            // Starts empty; filled by SoundsViewModel.CreateCategories.
            Sounds = new List<MediaWrapper>();
        }
    }
}

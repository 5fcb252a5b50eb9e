/*
 * Groups sounds under one dimension value and maps each sub-value to a MediaSubcategory that holds
 * its sounds. The constructor starts with an empty map, so entries can be added right away.
 */
using System.Collections.Generic;
using MultiMediaSoundsDomain = CyveZo.Fuse.MultiMediaSounds;


namespace CyveZo.Talrelio
{
    public class MediaCategory
    {
        #region Constructors

        public MediaCategory()
        {
            this.SubCategory = new Dictionary<MultiMediaSoundsDomain.SoundDimensionValue, MediaSubcategory>();

        }
        #endregion

        #region Properties
        public MultiMediaSoundsDomain.SoundDimensionValue Dimension { get; set; }

        public Dictionary<MultiMediaSoundsDomain.SoundDimensionValue, MediaSubcategory> SubCategory { get; set; }

        #endregion
    }
}

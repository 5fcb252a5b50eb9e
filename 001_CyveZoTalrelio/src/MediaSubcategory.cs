/*
 * Holds the MediaWrapper sounds for one dimension value; the list starts empty so callers can add
 * to it directly.
 */
using System.Collections.Generic;
using MultiMediaSoundsDomain = CyveZo.Fuse.MultiMediaSounds;

namespace CyveZo.Talrelio
{
    public class MediaSubcategory
    {
        public MediaSubcategory()
        {
            Sounds = new List<MediaWrapper>();
        }
        public MultiMediaSoundsDomain.SoundDimensionValue Dimension { get; set; }
        public List<MediaWrapper> Sounds { get; set; }
    }
}

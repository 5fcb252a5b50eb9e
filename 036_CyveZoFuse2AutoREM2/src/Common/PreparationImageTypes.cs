/*
 * Lists the preparation images; each member's Display Description holds the pack URI of its
 * bundled image resource.
 */
using System.ComponentModel.DataAnnotations;

namespace CyveZo.Fuse2.AutoREM2.Common
{
    public enum PreparationImageTypes
    {
        [Display(Description = "pack://application:,,,/CyveZo.Fuse2.AutoREM2;Component/Data/Images/Preparation Image 1.png")]
        PreparationImage1,
        [Display(Description = "pack://application:,,,/CyveZo.Fuse2.AutoREM2;Component/Data/Images/Preparation Image 2.png")]
        PreparationImage2
    }
}

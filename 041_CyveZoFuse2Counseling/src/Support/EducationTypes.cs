/*
 * Lists the counseling education topics with fixed values 0 to 6.
 */
using System.ComponentModel.DataAnnotations;

namespace CyveZo.Fuse2.Counseling.Support;

public enum EducationTypes
{
    /// <summary>
    /// Each Description repeats its member's name, so code reading the attribute gets that name as
    /// a key.
    /// </summary>
    [Display(Description = "BinauralAnatomy")]
    BinauralAnatomy = 0,
    [Display(Description = "MonauralAnatomy")]
    MonauralAnatomy = 1,
    [Display(Description = "SignsOfLoss1")]
    SignsOfLoss1 = 2,
    [Display(Description = "SignsOfLoss2")]
    SignsOfLoss2 = 3,
    [Display(Description = "TypesOfLoss1")]
    TypesOfLoss1 = 4,
    [Display(Description = "TypesOfLoss2")]
    TypesOfLoss2 = 5,
    [Display(Description = "TourOfTheEar")]
    TourOfTheEar = 6
}

using CyveZo.Fuse2.UICommon;

namespace CyveZo.Fuse2.Pediatrics.ViewModels
{
    /// <summary>
    /// Holds the right, center and left parts. RECDViewModel and REUGViewModel dispose all three
    /// before disposing the base.
    /// </summary>
    public interface IRECDREUGBaseViewModel : IBaseViewModel
    {
        ///<summary>
        ///Get or sets Right REU Side View Model.
        ///</summary>
        IRECDREUGSideViewModel RightRECDREUGSideViewModel { get; set; }

        ///<summary>
        ///Get or sets CenterREU View Model.
        ///</summary>
        IRECDREUGCenterViewModel CenterRECDREUGViewModel { get; set; }

        ///<summary>
        ///Get or sets Left REU Side View Model.
        ///</summary>
        IRECDREUGSideViewModel LeftRECDREUGSideViewModel { get; set; }

        IPediatricsContext RegionContext { get; set; }
    }
}

/*
 * Holds the GPS sidebar section view model for the icon view. It initializes that section whenever
 * this object is initialized and again when it is disposed, and skips a null section in both
 * cases.
 */
namespace CyveZo.Fuse2.Fitting.ViewModels
{
    using CyveZo.Fuse2.StringService.Interfaces;
    using CyveZo.Fuse3.Presentation;

    public class GpsSidebarIconViewModel : BaseViewModel
    {
        public GpsSidebarSectionViewModel GpsSidebarSectionViewModel { get; set; }

        public GpsSidebarIconViewModel(IStringServiceManager stringServiceManager, GpsSidebarSectionViewModel gpsSidebarSectionViewModel)
            : base(stringServiceManager, null)
        {
            GpsSidebarSectionViewModel = gpsSidebarSectionViewModel;
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            GpsSidebarSectionViewModel?.Initialize();
        }

        public override void Initialize()
        {
            base.Initialize();
            GpsSidebarSectionViewModel?.Initialize();
        }
    }
}

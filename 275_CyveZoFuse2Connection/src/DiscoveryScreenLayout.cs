/*
 * Full-screen layout that adds only a MainContent object, stored through the base class's
 * SetProperty; header and footer view models go straight to the base constructor.
 */
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse3.Dialogs.Interfaces;
using CyveZo.Fuse3.Domain.Interfaces;

namespace CyveZo.Fuse2.Connection
{
    public class DiscoveryScreenLayout : Fuse3.Component.FullScreenLayout, IDiscoveryScreenLayout
    {
        /// <summary>
        /// Typed as object, so any content can be assigned; this class never reads or checks it.
        /// </summary>
        object _MainContent;
        public object MainContent
        {
            get { return _MainContent; }
            set { SetProperty(ref _MainContent, value); }
        }


        public DiscoveryScreenLayout(Fuse3.Material.IMaterialHeaderViewModel headerViewModel, Fuse3.Component.Interfaces.IFooterViewModel footerViewModel) : base(headerViewModel, footerViewModel)
        {}
    }
}

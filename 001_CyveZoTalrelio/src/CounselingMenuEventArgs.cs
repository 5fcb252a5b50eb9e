using CyveZo.Fuse.UI.Counseling;
using System;

namespace CyveZo.Talrelio
{
    /// <summary>
    /// The presenter a counseling menu entry selected (TopLevelNavigation's MenuItemClickedEvent).
    /// </summary>
    public class CounselingMenuEventArgs : EventArgs
    {
        public CounselingMenuEventArgs(AssetPresenter presenter) => Presenter = presenter;

        public AssetPresenter Presenter { get; }
    }
}

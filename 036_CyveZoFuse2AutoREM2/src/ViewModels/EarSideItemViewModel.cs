/*
 * Item view model for an EarSide value that adds an IsEnabled flag; the flag is stored in a
 * backing field and set through SetProperty, like the other bindable properties.
 */
using Prism.Commands;
using CyveZo.Fuse2.Controls.Support;
using CyveZo.XPlatform.Common;

namespace CyveZo.Fuse2.AutoREM2.ViewModels
{
    public class EarSideItemViewModel : GenericValueTitleItemViewModel<EarSide>
    {
        #region public members

        private bool _IsEnabled;
        public bool IsEnabled
        {
            get { return _IsEnabled; }
            set { SetProperty(ref _IsEnabled, value); }
        }

        #endregion
    }
}

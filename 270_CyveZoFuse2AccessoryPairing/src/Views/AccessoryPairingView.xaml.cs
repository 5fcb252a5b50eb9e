using Prism.Regions;
using CyveZo.Fuse2.AccessoryPairing.ViewModels;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse3.Presentation.Interfaces;
using System.Windows.Controls;
using Prism.Ioc;
using Unity;

namespace CyveZo.Fuse2.AccessoryPairing.Views
{
    /// <summary>
    /// Accessories page
    /// </summary>
    [ViewSortHint("C")]
    public partial class AccessoryPairingView : ContentPresenter, IRegionMemberLifetime
    {
        
        public AccessoryPairingView() : this(null) { }


        /// <summary>
        /// Class constructor
        /// </summary>
        public AccessoryPairingView(AccessoryPairingViewModel viewModel)
        {
            InitializeComponent();
            // Constructed without a view model, the view keeps whatever DataContext it inherits.
            if (viewModel is null) return;
            // Since we are sharing the ViewModel for both dialog and  accessory view we toggle this property to give proper visibility to some buttons
            viewModel.IsDialogMode = false;
            // We are now showing Bluetooth
            viewModel.IsBleVisible = true;
            // The properties are set before DataContext so bindings see the page-mode values on
            // first evaluation.
            DataContext = viewModel;
        }

        #region IRegionMemberLifetime

        /// <summary>
        /// A fresh view is created on each navigation, so the view model flags above are set again
        /// every time the page opens.
        /// </summary>
        public bool KeepAlive => false;

        #endregion
    }
}

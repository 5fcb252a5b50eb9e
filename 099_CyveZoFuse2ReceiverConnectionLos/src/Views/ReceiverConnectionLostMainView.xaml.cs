/*
 * Code-behind for the main connection-lost view. It sets the injected main view model as its
 * DataContext and declares the one inner region that the module fills with connection views.
 */
using Prism.Regions;
using CyveZo.Fuse2.ReceiverConnectionLost.ViewModels;
using System.Windows.Controls;
using CyveZo.Fuse3.Presentation.Interfaces;
using System.Collections.Generic;

namespace CyveZo.Fuse2.ReceiverConnectionLost.Views
{
    /// <summary>
    /// Interaction logic for ReceiverConnectionLostMainView.xaml
    /// </summary>
    public partial class ReceiverConnectionLostMainView : ContentControl, IRegionMemberLifetime, IRegionsContainer
    {
        /// <summary>
        /// False lets Prism remove the view from its region when it is deactivated instead of
        /// keeping it alive.
        /// </summary>
        public bool KeepAlive => false;

        public IList<string> Regions => new List<string> { "ReceiverConnectionLostMainContent" };

        public bool IsPopulated { get; set; }

        public bool NotAutoPopulate { get; set; } = true;

        public ReceiverConnectionLostMainView(ReceiverConnectionLostMainViewModel receiverConnectionLostMainViewModel)
        {
            DataContext = receiverConnectionLostMainViewModel;
            InitializeComponent();
        }
    }
}

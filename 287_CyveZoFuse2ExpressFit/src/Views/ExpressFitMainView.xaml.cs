using System.Collections.Generic;
using System.Windows.Controls;
using Prism.Regions;
using CyveZo.Fuse2.ExpressFit.Common;
using CyveZo.Fuse2.ExpressFit.ViewModels.Interfaces;
using CyveZo.Fuse3.Presentation.Interfaces;

namespace CyveZo.Fuse2.ExpressFit.Views
{
    /// <summary>
    /// Interaction logic for ExpressFitMainView.xaml
    /// </summary>
    // Interaction logic for the ExpressFit page.
    public partial class ExpressFitMainView : ContentPresenter, IRegionsContainer, IRegionMemberLifetime
    {
        #region Public Properties

        /// <summary>
        /// False makes Prism drop this page from its region when navigated away, so its state is
        /// never reused.
        /// </summary>
        public bool KeepAlive { get { return false; } }

        public IList<string> Regions
        {
            get
            {
                // The name comes from the shared constant, so it stays in step with other code
                // that uses ExpressFitRegionNames.
                return new List<string>
                {
                    ExpressFitRegionNames.ExpressFitContent
                };
            }
        }

        public bool IsPopulated { get; set; }

        /// <summary>
        /// This starts as true, the opposite of the wireless discovery view's default.
        /// </summary>
        public bool NotAutoPopulate { get; set; } = true;

        #endregion Public Properties

        // Construct the page with an injected viewModel.
        public ExpressFitMainView(IExpressFitMainViewModel viewModel)
        {
            // Assigned before InitializeComponent so bindings find the view model as soon as the
            // XAML loads.
            DataContext = viewModel;
            InitializeComponent();  // load the associated xaml file.
        }
    }
}

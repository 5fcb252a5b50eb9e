using System.Windows;
using CyveZo.Fuse2.FittingInfrastructure.ViewModels;

namespace CyveZo.Fuse2.FittingInfrastructure.Views
{
    /// <summary>
    /// A <c>ContentPresenter</c> that drives its <c>IndicateRFTViewViewModel</c>.
    /// </summary>
    public partial class IndicateRFTView
    {
        /// <summary>
        /// Parameterless path for XAML; DataContext stays null, so the Loaded and Unloaded handlers
        /// do nothing.
        /// </summary>
        public IndicateRFTView() : this(null)
        {
             
        }

        /// <summary>
        /// Initializes a new instance of the <c>IndicateRFTView</c> class.
        /// </summary>
        /// <param name="viewModel">An instance of the <c>IndicateRFTViewViewModel</c> used as the data context.</param>
        public IndicateRFTView(IndicateRFTViewViewModel viewModel)
        {
            // Set before InitializeComponent so bindings created while loading the XAML already
            // see the model.
            DataContext = viewModel;
            // Wires the Loaded and Unloaded handlers declared in the XAML; a view that loads again
            // after unloading calls Initialize on a model that was already disposed.
            InitializeComponent();
        }

        /// <summary>
        /// Handles <c>LoadedEvent</c> on the view.
        /// </summary>
        /// <param name="sender">The source object.</param>
        /// <param name="e">Data regarding the routed event.</param>
        void ContentControl_Loaded(object sender, RoutedEventArgs e)
        {
            (DataContext as IndicateRFTViewViewModel)?.Initialize();
        }

        /// <summary>
        /// Handles <c>UnloadedEvent</c> on the view.
        /// </summary>
        /// <param name="sender">The source object.</param>
        /// <param name="e">Data regarding the routed event.</param>
        void ContentControl_Unloaded(object sender, RoutedEventArgs e)
        {
            (DataContext as IndicateRFTViewViewModel)?.Dispose();
        }
    }
}

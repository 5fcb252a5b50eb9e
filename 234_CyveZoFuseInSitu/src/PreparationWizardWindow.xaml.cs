/*
 * Code-behind for the wizard window: it creates the view model, makes it the data context once
 * initialized, lets the window be dragged, and disposes the view model on close.
 */
using System.Windows;
using System.Windows.Input;
using CyveZo.Fuse.Config;

namespace CyveZo.Fuse.InSitu
{
    public partial class PreparationWizardWindow : Window
    {
        private PreparationWizard _ViewModel;

        public PreparationWizardWindow()
        {
            // Created before InitializeComponent so that _ViewModel is already set when
            // initialization assigns it as the DataContext.
            _ViewModel = new PreparationWizard(this, ConfigMan.Instance.StrServiceManager);
            InitializeComponent();
            Closed += PreparationWizardWindow_Closed;
        }

        public object CanPerformInSitu => _ViewModel.CanPerformInSitu;

        protected override void OnInitialized(System.EventArgs e)
        {
            base.OnInitialized(e);
            this.DataContext = _ViewModel;
            this.MouseLeftButtonDown += (object sender, MouseButtonEventArgs args) => DragMove();
        }

        private void PreparationWizardWindow_Closed(object sender, System.EventArgs e)
        {
            if (_ViewModel != null)
                _ViewModel.Dispose();
        }
    }
}

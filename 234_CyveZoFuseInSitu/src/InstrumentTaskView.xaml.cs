using System;
using System.Windows;
using System.Windows.Controls;

namespace CyveZo.Fuse.InSitu
{
    public partial class InstrumentTaskView : UserControl, IPreparationWizardView
    {
        public PreparationWizard ViewModel { get; set; }

        public InstrumentTaskView(PreparationWizard viewModel)
        {
            ViewModel = viewModel;
            InitializeComponent();

            Loaded += InstrumentTaskView_Loaded;
        }

        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);

            // We set DataContext before InitializationComplete on purpose. If we don't, the title pane and
            // description pane are updated after the visual is rendered, and we can see those things updating.
            DataContext = ViewModel;
        }

        /// <summary>
        /// This runs on every Loaded, so the task runs again whenever the view is shown again. The
        /// routed command travels up from this view to whichever element binds RunTask.
        /// </summary>
        private void InstrumentTaskView_Loaded(object sender, RoutedEventArgs e)
        {
            // Run the task
            PreparationWizard.RunTask.Execute(null, this);
        }
    }
}

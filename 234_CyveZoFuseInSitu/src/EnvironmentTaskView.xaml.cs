using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace CyveZo.Fuse.InSitu
{
    public partial class EnvironmentTaskView : UserControl, IPreparationWizardView
    {
        public PreparationWizard ViewModel { get; set; }

        public EnvironmentTaskView(PreparationWizard viewModel)
        {
            // Must come before InitializeComponent, which raises OnInitialized; that override
            // copies ViewModel into DataContext.
            ViewModel = viewModel;
            InitializeComponent();

            Loaded += EnvironmentTaskView_Loaded;
            Unloaded += EnvironmentTaskView_Unloaded;
        }

        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);

            // We set DataContext before InitializationComplete on purpose. If we don't, the title pane and
            // description pane are updated after the visual is rendered, and we can see those things updating.
            DataContext = ViewModel;
        }

        /// <summary>
        /// Detaches what Loaded attached, so a task that outlives this view neither keeps it alive
        /// nor requeries commands on its behalf.
        /// </summary>
        private void EnvironmentTaskView_Unloaded(object sender, RoutedEventArgs e)
        {
            if(ViewModel.Tasks != null)
            {
                var environmentTask = ViewModel.Tasks.FirstOrDefault(t => t.ID == "EnvironmentTask");
                if(environmentTask != null)
                {
                    environmentTask.Completed -= OnTaskCompleted;
                }
            }
        }

        /// <summary>
        /// Loaded can fire each time the view is shown again, so attaching here pairs with the
        /// detach in Unloaded. Nothing is attached when Tasks is null or no task has ID
        /// "EnvironmentTask".
        /// </summary>
        private void EnvironmentTaskView_Loaded(object sender, RoutedEventArgs e)
        {
            // When returning from the fitting wizard, the task buttons need to be updated
            if (ViewModel.Tasks != null)
            {
                var environmentTask = ViewModel.Tasks.FirstOrDefault(t => t.ID == "EnvironmentTask");
                if(environmentTask != null)
                {
                    environmentTask.Completed -= OnTaskCompleted; // unsubscribe to be sure that we don't subscribe many times
                    environmentTask.Completed += OnTaskCompleted;
                }
            }
        }

        private void OnTaskCompleted(object sender, EventArgs e)
        {
            // When the task is competed, call CommandManager.InvalidateRequerySuggested(),
            // which will cause the UI to execute all commands. There is no better way to update the UI when
            // properties on the ViewModel change.
            CommandManager.InvalidateRequerySuggested();
        }
    }
}

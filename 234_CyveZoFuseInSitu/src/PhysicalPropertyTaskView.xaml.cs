using System;
using System.Windows;
using System.Windows.Controls;
using System.Linq;


namespace CyveZo.Fuse.InSitu
{
  /// <summary>
  /// Interaction logic for PhysicalPropertyTaskView.xaml.
  /// </summary>
  public partial class PhysicalPropertyTaskView : UserControl, IPreparationWizardView, IDisposable
  {
    #region Constructors

    /// <summary>
    /// Creates an instance of PhysicalPropertyTaskView.
    /// </summary>
    public PhysicalPropertyTaskView(PreparationWizard viewModel)
    {
      // ViewModel has to be set before InitializeComponent, which raises OnInitialized. That
      // override copies ViewModel into DataContext, so setting it later would leave the bindings
      // on null.
      ViewModel = viewModel;
      InitializeComponent();
    }
    #endregion

    #region IPreparationWizardView Members
    /// <summary>
    /// Gets or sets the viewmodel.
    /// </summary>
    public PreparationWizard ViewModel { get; set; }
    #endregion


    /// <summary>
    /// Called when the control has been initialized.
    /// </summary>
    /// <param name="e"></param>
    protected override void OnInitialized(EventArgs e)
    {
      base.OnInitialized(e);
      this.DataContext = ViewModel;
    }

    /// <summary>
    /// Remove the InSitu dome types, so blank image will be displayed upon close.
    /// </summary>
    public void RemoveInSituDomeTypes()
    {
      // The dome images are cleared only when the wizard ends unfinished. After all tasks finish
      // they stay on screen.
      if (!ViewModel.IsFinishedAllTasks)
      {
        rightDomeView.InSituDomeTypes = null;
        leftDomeView.InSituDomeTypes = null;
      }
    }

    /// <summary>
    /// Called when the view is loaded.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void RightDomeViewLoaded(object sender, RoutedEventArgs e)
    {
      
      InSituDomeView domeView = sender as InSituDomeView;

      if (domeView != null)
      {
        // Loaded fires again each time the view re-enters the visual tree, for example when the
        // wizard switches back to this task, so the handler removes itself to set up only once.
        domeView.Loaded -= RightDomeViewLoaded;
        PhysicalPropertiesTask task = ViewModel.Tasks.FirstOrDefault(t => t.ID == PreparationWizardIDs.PhysicalPropertyTask) as PhysicalPropertiesTask;

        if (task != null)
        {
          // The key is the member name that nameof yields, not the string ID the constant holds.
          domeView.Header = ViewModel.Strings[nameof(PreparationWizard.LocalStringIDs.RightEar)];
          domeView.InSituDomeTypes = task.RightDome;

          if (task.RightDome == null)
          {
            domeView.Visibility = Visibility.Collapsed;           
          }
        }
      }
    }

    private void LeftDomeViewLoaded(object sender, RoutedEventArgs e)
    {      
      InSituDomeView domeView = sender as InSituDomeView;

      if (domeView != null)
      {
        domeView.Loaded -= LeftDomeViewLoaded;
        PhysicalPropertiesTask task = ViewModel.Tasks.FirstOrDefault(t => t.ID == PreparationWizardIDs.PhysicalPropertyTask) as PhysicalPropertiesTask;

        if (task != null)
        {
          domeView.Header = ViewModel.Strings[nameof(PreparationWizard.LocalStringIDs.LeftEar)];
          domeView.InSituDomeTypes = task.LeftDome;

          if (task.LeftDome == null)
          {
            // Don't expand the other view to fill the window.
            domeView.Visibility = Visibility.Hidden;
          }
        }
      }
    }

    public void Dispose()
    {
      rightDomeView.Dispose();
      leftDomeView.Dispose();      
    }
  }
}

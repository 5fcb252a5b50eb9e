using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using System.Collections.Generic;
using CyveZo.Fuse.Common;
using CyveZo.Fuse.UI.Support;
using CyveZo.Fuse.Domain;
using System.Linq;
using System.Windows.Controls;
using CyveZo.Fuse.Library.StringService;

namespace CyveZo.Fuse.InSitu
{
  /// <summary>
  /// The view model for the InSitu Preparation Wizard.
  /// </summary>
  public class PreparationWizard : INotifyPropertyChanged, IDisposable
  {
    #region Constructors

    /// <summary>
    /// Order matters here. The command bindings must be on mainWindow before InitializeTasks,
    /// because it executes NextTask on that window to select the first task. Close reads Tasks, so
    /// the connection check has to come after InitializeTasks.
    /// </summary>
    public PreparationWizard(PreparationWizardWindow mainWindow, IStringServiceManager strManager)
    {
      if (strManager == null)
      {
        throw new ArgumentNullException("strManager", "String Manager cannot be null");
      }

      _StringServiceManager = strManager;

      // Load the localized strings
      UIStringHelper.Instance.AddStrings(_PageStringID, typeof(LocalStringIDs));

      _MainWindow = mainWindow;
      CanPerformInSitu = false;
      IsFinishedAllTasks = false;

      InitializeCommands();
      InitializeTasks();

      // Close the wizard if connection to the hardware is lost.
      if (IsConnectionLost())
      {
        Close();
      }
    }
    #endregion

    #region Commands    

    // Define commands that are used by both the main window and each view.
    public static RoutedCommand NextTask = new RoutedCommand("NextTask", typeof(PreparationWizard));
    public static RoutedCommand PreviousTask = new RoutedCommand("PreviousTask", typeof(PreparationWizard));
    public static RoutedCommand RunTask = new RoutedCommand("RunTask", typeof(PreparationWizard));
    public static RoutedCommand Cancel = new RoutedCommand("Cancel", typeof(PreparationWizard));

    /// <summary>
    /// Determines whether the wizard can move to the next task.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void NextTaskCanExecute(object sender, CanExecuteRoutedEventArgs e)
    {
      // Check to see if the current task is null.
      if (CurrentTask == null)
      {
        // With no current task yet, Next is allowed as soon as any task exists. This is how
        // InitializeTasks selects the first task.
        e.CanExecute = Tasks != null && Tasks.Count() > 0;
      }
      else
      {
        // Check to see if the current task can move the next task.
        e.CanExecute = CurrentTask.CanMoveForward();
      }
    }

    /// <summary>
    /// Move to the next task.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void NextTaskExecuted(object sender, ExecutedRoutedEventArgs e)
    {
      // Make sure the tasks were initialized.
      if (_Tasks == null)
      {
        return;
      }

      // Move to the next task.
      int nextTaskIndex = _Tasks.IndexOf(CurrentTask) + 1;

      // IndexOf returns -1 for a null CurrentTask, so the first Next gives index 0. With three
      // tasks, Next on the last one gives 3, which equals the count, so the wizard closes instead
      // of moving.
      if (nextTaskIndex < Tasks.Count())
      {
        CurrentTask = _Tasks[nextTaskIndex];
      }
      else if (nextTaskIndex == Tasks.Count())
      {
        Cancel.Execute(null, _MainWindow);
      }
      else
      {
        throw new IndexOutOfRangeException(Strings[nameof(PreparationWizard.LocalStringIDs.NoTasksLeft)].ToString());
      }

      SetView();
    }

    /// <summary>
    /// Determines whether the wizard is able return to previous task.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void PreviousTaskCanExecute(object sender, CanExecuteRoutedEventArgs e)
    {
      // Check to see if the current task is null.
      if (CurrentTask == null)
      {
        e.CanExecute = false;
        return;
      }

      // Check to see if there are no previous tasks.
      if ((_Tasks != null ? _Tasks.IndexOf(CurrentTask) : 0) == 0)
      {
        e.CanExecute = false;
        return;
      }

      // Check to see if the current task can move to the previous task.
      e.CanExecute = CurrentTask.CanMoveBackward();
    }

    /// <summary>
    /// Move to the previous task.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void PreviousTaskExecuted(object sender, ExecutedRoutedEventArgs e)
    {
      // Make sure the tasks were initialized.
      if (_Tasks == null)
      {
        return;
      }

      // Move to the previous task.
      int previousTaskIndex = _Tasks.IndexOf(CurrentTask) - 1;

      if (previousTaskIndex >= 0)
      {
        CurrentTask = _Tasks[previousTaskIndex];
      }
      else
      {
        throw new IndexOutOfRangeException(Strings[nameof(PreparationWizard.LocalStringIDs.NoPreviousTasksLeft)].ToString());
      }

      SetView();
    }

    /// <summary>
    /// Determines whether the current task can be run.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void RunTaskCanExecute(object sender, CanExecuteRoutedEventArgs e)
    {
      if (CurrentTask != null && CurrentTask.State != TaskStates.Running)
      {
        e.CanExecute = true;
      }
      else
      {
        e.CanExecute = false;
      }
    }

    /// <summary>
    /// Run the current task.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void RunTaskExecuted(object sender, ExecutedRoutedEventArgs e)
    {
      CurrentTask.Run();
    }

    /// <summary>
    /// Determines if there are no tasks running, and the wizard can be closed.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void CancelCanExecute(object sender, CanExecuteRoutedEventArgs e)
    {
      // The wizard cannot be closed while any task is running.
      if (Tasks != null && Tasks.Count(t => t.State == TaskStates.Running) != 0)
      {
        e.CanExecute = false;
        return;
      }

      e.CanExecute = true;
    }

    /// <summary>
    /// Close the wizard.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void CancelExecuted(object sender, ExecutedRoutedEventArgs e)
    {
      this.Close();
    }
    #endregion

    /// <summary>
    /// The task list that will run during the preparation process.
    /// </summary>
    public IEnumerable<IPreparationWizardTask> Tasks
    {
      get
      {
        return _Tasks;
      }
      private set
      {
        if (value != null)
        {
          // ToList copies the sequence into a List, so IndexOf and indexing work. Later changes to
          // the caller's sequence do not affect the wizard.
          _Tasks = value.ToList<IPreparationWizardTask>();
        }
        else
        {
          _Tasks = null;
        }

        NotifyChange(_TasksArgs);
      }
    }

    /// <summary>
    /// Gets or sets the current task being worked on.
    /// </summary>
    public IPreparationWizardTask CurrentTask
    {
      get
      {
        return _CurrentTask;
      }
      set
      {
        // Values not in the task list, null included, are ignored without notification. Once set,
        // CurrentTask cannot return to null through this setter.
        if (_Tasks != null && _Tasks.Contains(value))
        {
          _CurrentTask = value;
          NotifyChange(_CurrentTaskArgs);
        }
      }
    }

    /// <summary>
    /// Gets or sets the current view of the currently executing step.
    /// </summary>
    public IPreparationWizardView CurrentView
    {
      get
      {
        return _CurrentView;
      }
      set
      {
        _CurrentView = value;
        NotifyChange(_CurrentViewArgs);
      }
    }

    /// <summary>
    /// Returns the UIStrings for this page.
    /// </summary>
    public UIStrings Strings
    {
      get { return UIStringHelper.Instance.Strings[_PageStringID]; }
    }

    /// <summary>
    /// Indicates if the page can perform the InSitu sequence.
    /// </summary>
    public bool CanPerformInSitu { get; private set; }

    /// <summary>
    /// Set only in Close, together with CanPerformInSitu, and used as the window's DialogResult.
    /// </summary>
    public bool IsFinishedAllTasks { get; private set; }

    /// <summary>
    /// Disposes the class.
    /// </summary>
    public void Dispose()
    {
      if (_Disposed)
      {
        return;
      }

      // Dispose all tasks.
      if (Tasks != null)
      {
        // The foreach casts each element to IDisposable, so every task must implement it or
        // Dispose throws InvalidCastException.
        foreach (IDisposable task in Tasks)
        {
          if (task != null)
          {
            task.Dispose();
          }
        }
      }

      // With the list cleared, the Next and Previous handlers return early from here on.
      Tasks = null;
      _Disposed = true;

      if (_PhysicalPropertyView != null)
      {
        // The dome images are cleared before the view is disposed. They are kept only when all
        // tasks finished.
        _PhysicalPropertyView.RemoveInSituDomeTypes();
        _PhysicalPropertyView.Dispose();


      }
    }

    /// <summary>
    /// Close the wizard.
    /// </summary>
    private void Close()
    {
      // Determine if the wizard can allow the InSitu screens to follow.  Bool is used for DialogResult.
      IPreparationWizardTask environmentTask = Tasks.FirstOrDefault(t => t.ID == PreparationWizardIDs.EnvironmentTask);

      if (environmentTask != null)
      {
        // Warning passes just like Success, matching the default forward rule for tasks.
        if (environmentTask.State == TaskStates.Success || environmentTask.State == TaskStates.Warning)
        {
          CanPerformInSitu = true;
          IsFinishedAllTasks = true;
        }
      }

      // Removing the bindings stops the four wizard commands from reaching this instance after it
      // closes. Setting DialogResult closes a window shown as a dialog.
      _MainWindow.CommandBindings.Clear();
      _MainWindow.DialogResult = IsFinishedAllTasks;
    }

    /// <summary>
    /// Initializes the task list and runs the first task.
    /// </summary>
    private void InitializeTasks()
    {
      ActiveProduct activeProductLeft = Session.Instance.GetActiveProduct(EarSide.LEFT_EAR);
      ActiveProduct activeProductRight = Session.Instance.GetActiveProduct(EarSide.RIGHT_EAR);

      // Add the tasks.
      List<IPreparationWizardTask> tasks = new List<IPreparationWizardTask>();

      // Each date stays null when there is no active product on that side. The right product's
      // date is passed first and the left one second.
      DateTime? uncorrectedSoundPressureTaskStart = null;
      DateTime? correctedSoundPressureTaskStart = null;
      if (activeProductRight != null)
      {
        uncorrectedSoundPressureTaskStart = CyveZo.Fuse.DeviceAccessLayer.InfoSpaceService.InfoSpace.GetFirstFittingDate(activeProductRight.SerialNumber);        
      }
      if (activeProductLeft != null)
      {
        correctedSoundPressureTaskStart = CyveZo.Fuse.DeviceAccessLayer.InfoSpaceService.InfoSpace.GetFirstFittingDate(activeProductLeft.SerialNumber);
      }


      // List order is the wizard order. EnvironmentTask comes last because Close decides the
      // result from its state.
      tasks.Add(new InstrumentTask(uncorrectedSoundPressureTaskStart, correctedSoundPressureTaskStart,_StringServiceManager));
      tasks.Add(new PhysicalPropertiesTask(activeProductRight, activeProductLeft,_StringServiceManager));
      tasks.Add(new EnvironmentTask(activeProductRight, activeProductLeft,_StringServiceManager));

      // Tasks must be set before NextTask runs, since NextTaskCanExecute requires at least one
      // task.
      Tasks = tasks;

      // Move to the first task.
      NextTask.Execute(null, _MainWindow);
    }

    /// <summary>
    /// Initializes the command bindings for each task.
    /// </summary>
    private void InitializeCommands()
    {
      _MainWindow.CommandBindings.Add(new CommandBinding(NextTask, NextTaskExecuted, NextTaskCanExecute));
      _MainWindow.CommandBindings.Add(new CommandBinding(RunTask, RunTaskExecuted, RunTaskCanExecute));
      _MainWindow.CommandBindings.Add(new CommandBinding(PreviousTask, PreviousTaskExecuted, PreviousTaskCanExecute));
      _MainWindow.CommandBindings.Add(new CommandBinding(Cancel, CancelExecuted, CancelCanExecute));

    }

    /// <summary>
    /// Sets the new view based on the current task in the task list.
    /// </summary>
    private void SetView()
    {
      if (CurrentTask != null)
      {
        // Each view is created on its first visit and reused, so going back shows the same
        // instance. An unknown ID leaves CurrentView as it was.
        switch (CurrentTask.ID)
        {
          case PreparationWizardIDs.InstrumentTask:
            // Set the view
            if (_InstrumentView == null)
            {
              _InstrumentView = new InstrumentTaskView(this);
            }
            CurrentView = _InstrumentView;
            break;

          case PreparationWizardIDs.PhysicalPropertyTask:
            // Set the view
            if (_PhysicalPropertyView == null)
            {
              _PhysicalPropertyView = new PhysicalPropertyTaskView(this);
            }
            CurrentView = _PhysicalPropertyView;
            break;

          case PreparationWizardIDs.EnvironmentTask:
            if (_EnvironmentView == null)
            {
              _EnvironmentView = new EnvironmentTaskView(this);
            }
            CurrentView = _EnvironmentView;
            break;

          default:
            break;
        }
      }
    }

    /// <summary>
    /// Determines if the hardware is disconnected.
    /// </summary>
    /// <returns></returns>
    private bool IsConnectionLost()
    {
      bool lost = false;

      // A side with no active product does not count as lost. Only a product that is present but
      // not Connected does.
      if (Session.Instance.ActiveProductLeft != null && Session.Instance.ActiveProductLeft.State != ActiveProductState.Connected)
      {
        lost = true;
      }

      if (Session.Instance.ActiveProductRight != null && Session.Instance.ActiveProductRight.State != ActiveProductState.Connected)
      {
        lost = true;
      }

      return lost;
    }

    #region Boiler Plate Code

    // Tasks list.
    private List<IPreparationWizardTask> _Tasks = new List<IPreparationWizardTask>();

    // Task Change PropertyChangedEventArgs.
    private static readonly PropertyChangedEventArgs _TasksArgs = new PropertyChangedEventArgs("Tasks");
    private static readonly PropertyChangedEventArgs _CurrentTaskArgs = new PropertyChangedEventArgs("CurrentTask");
    private static readonly PropertyChangedEventArgs _CurrentViewArgs = new PropertyChangedEventArgs("CurrentView");

    private const string _PageStringID = "PreparationWizard";
    private const string _StateProperty = "State";

    // Views displayed for each task.
    private PreparationWizardWindow _MainWindow;
    private InstrumentTaskView _InstrumentView;
    private PhysicalPropertyTaskView _PhysicalPropertyView;
    private EnvironmentTaskView _EnvironmentView;
    private bool _Disposed;
    private readonly IStringServiceManager _StringServiceManager;


    private IPreparationWizardTask _CurrentTask;
    private IPreparationWizardView _CurrentView;

    #endregion

    #region INotifyPropertyChanged Members

    public event PropertyChangedEventHandler PropertyChanged;

    /// <summary>
    /// Notifies parties when properties change.
    /// </summary>
    /// <param name="eventArgs"></param>
    protected void NotifyChange(PropertyChangedEventArgs eventArgs)
    {
      if (PropertyChanged != null)
      {
        PropertyChanged(this, eventArgs);
      }
    }
    #endregion

    #region List of localized string ids (taken from the LocalizedSuppoting.settings file)
    /// <summary>
    /// Lookups use nameof, so the key passed is the member name, not the ID value.
    /// </summary>
    internal static class LocalStringIDs
    {
      public const string Close = "2874";
      public const string Cancel = "2190";
      public const string Continue = "4135";
      public const string Next = "5767";
      public const string PreparationWizardTitle = "5768";
      public const string Previous = "5769";
      public const string BeginInSitu = "5770";
      public const string StartEvaluation = "5781";
      public const string RightEar = "2913";
      public const string LeftEar = "2914";
      public const string Details = "3616";
      public const string NoTasksLeft = "5787";
      public const string NoPreviousTasksLeft = "5788";
    }
    #endregion

  }
}

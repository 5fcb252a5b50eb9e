using System;
using System.ComponentModel;
using CyveZo.Fuse.Common;

namespace CyveZo.Fuse.InSitu
{
  /// <summary>
  /// Base class for a preparation wizard task.
  /// </summary>
  public abstract class PreparationWizardTask : INotifyPropertyChanged, IDisposable, IPreparationWizardTask
  {
    #region Constructors

    /// <summary>
    /// The contructor that must be used to create an instance.
    /// </summary>
    protected PreparationWizardTask()
    {

    }

    #endregion

    #region IPreparationWizardTask

    /// <summary>
    /// The wizard finds tasks and picks their views by ID, so each task needs a distinct ID. With
    /// duplicates, the first match wins.
    /// </summary>
    public string ID { get; protected set; }


    public ObjectName Name
    {
      get
      {
        return _Name;
      }
      set
      {
        _Name = value;
        NotifyChange(_NameArgs);
      }
    }

    public ObjectName Description
    {
      get
      {
        return _Description;
      }
      set
      {
        _Description = value;
        NotifyChange(_DescriptionArgs);
      }
    }

    
    /// <summary>
    /// Only the task itself changes its state. The wizard reads it to block closing and running
    /// while Running, to allow Next, and to set the dialog result. The setter notifies even when
    /// the value is unchanged.
    /// </summary>
    public TaskStates State
    {
      get
      {
        return _State;
      }
      protected set
      {
        _State = value;
        NotifyChange(_StateArgs);
      }
    }

    /// <summary>
    /// Gets or sets the progress of the current task.
    /// </summary>
    public int Progress
    {
      get
      {
        return _Progress;
      }
      // There is no range check. RaiseProgressChanged assigns whatever ProgressPercentage carries.
      set
      {
        _Progress = value;
        NotifyChange(_ProgressArgs);
      }
    }

    /// <summary>
    /// Determines whether the wizard can proceed to the next task.
    /// </summary>
    /// <returns></returns>
    public virtual bool CanMoveForward()
    {
      // default behavior for all tasks.
      return (State == TaskStates.Success || State == TaskStates.Warning);
    }

    /// <summary>
    /// Determines whether the wizard can return to the previous task.
    /// </summary>
    /// <returns></returns>
    public virtual bool CanMoveBackward()
    {
      // default behavior for all tasks.
      return (State != TaskStates.Running);
    }

    /// <summary>
    /// Runs the task.
    /// </summary>
    public abstract void Run();

    #endregion

    #region INotifyPropertyChanged Members
    /// <summary>
    /// Notifies parties when properties change.
    /// </summary>
    /// <param name="e"></param>
    protected void NotifyChange(PropertyChangedEventArgs e)
    {
      if (PropertyChanged != null)
      {
        PropertyChanged(this, e);
      }
    }

    /// <summary>
    /// The event that informs listners when properties change.
    /// </summary>
    public event PropertyChangedEventHandler PropertyChanged;
    #endregion

    #region IDisposable Members
    /// <summary>
    /// Dispose of the task.  Clears all subscribers to this event.
    /// </summary>
    public virtual void Dispose()
    {
      // Clear subscribers.
      PropertyChanged = null;
      // After this, raising any of the events does nothing. Overrides have to call base.Dispose to
      // drop the subscribers.
      ProgressChanged = null;
      Completed = null;
    }
    #endregion

    #region Additional Event Handling

    /// <summary>
    /// The event that notifies subscribers on progress.
    /// </summary>
    public event ProgressChangedEventHandler ProgressChanged;

    /// <summary>
    /// The event that notifies subscribers on the task completion.
    /// </summary>
    public event EventHandler Completed;

    protected void RaiseCompletedEvent(EventArgs e)
    {
      // Raise the event to notify subscribers on task completion.
      if (Completed != null)
      {
        Completed(this, e);
      }
    }

    /// <summary>
    /// Progress of the task.
    /// </summary>
    /// <param name="e"></param>
    protected void RaiseProgressChanged(ProgressChangedEventArgs e)
    {
      // Progress is stored first, so PropertyChanged fires before ProgressChanged and handlers of
      // either event see the new value.
      Progress = e.ProgressPercentage;

      // Raise the event to notify subscribers on task progress.
      if (ProgressChanged != null)
      {
        ProgressChanged(this, e);
      }
    }


    #endregion

    #region Boiler Plate Code

    private ObjectName _Name;
    private ObjectName _Description;

    private TaskStates _State;
    private int _Progress;

    // State Change PropertyChangedEventArgs.
    private static readonly PropertyChangedEventArgs _NameArgs = new PropertyChangedEventArgs("Name");
    private static readonly PropertyChangedEventArgs _DescriptionArgs = new PropertyChangedEventArgs("Description");
    private static readonly PropertyChangedEventArgs _StateArgs = new PropertyChangedEventArgs("State");
    private static readonly PropertyChangedEventArgs _ProgressArgs = new PropertyChangedEventArgs("Progress");

    #endregion
  }
}

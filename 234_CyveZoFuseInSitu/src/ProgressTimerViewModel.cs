using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Collections.ObjectModel;
using System.Windows.Controls;
using System.Windows.Threading;

namespace CyveZo.Fuse.InSitu
{
  /// <summary>
  /// Depicts an object that will show progress marked-out by cells.
  /// </summary>
  public class ProgressTimerViewModel : INotifyPropertyChanged
  {
    #region Private fields

    #region Events

    private static readonly PropertyChangedEventArgs _CellListEventArgs = new PropertyChangedEventArgs("CellList");
    private static readonly PropertyChangedEventArgs _MaximumTimeEventArgs = new PropertyChangedEventArgs("MaximumTime");
    private static readonly PropertyChangedEventArgs _StepSizeEventArgs = new PropertyChangedEventArgs("StepSize");
    private static readonly PropertyChangedEventArgs _DurationEventArgs = new PropertyChangedEventArgs("Duration");
    private static readonly PropertyChangedEventArgs _OrientationEventArgs = new PropertyChangedEventArgs("Orientation");
    private static readonly PropertyChangedEventArgs _RowCountEventArgs = new PropertyChangedEventArgs("RowCount");
    private static readonly PropertyChangedEventArgs _ColumnCountEventArgs = new PropertyChangedEventArgs("ColumnCount");
    private static readonly PropertyChangedEventArgs _ActiveTemplateEventArgs = new PropertyChangedEventArgs("ActiveTemplate");
    private static readonly PropertyChangedEventArgs _InActiveTemplateEventArgs = new PropertyChangedEventArgs("InActiveTemplate");

    #endregion

    private DispatcherTimer _Timer = new DispatcherTimer();
    private int _CurrentCell;
    private uint _MinimumTime;
    /// <summary>
    /// The constructor fills the list from the default MaximumTime and StepSize, and it is
    /// refilled whenever either is set.
    /// </summary>
    private ObservableCollection<ProgressTimerCell> _CellList = new ObservableCollection<ProgressTimerCell>();
    private double _MaximumTime = 3;
    private double _StepSize = 1;
    private double _Duration;
    private double _RowCount = 1;
    private double _ColumnCount;
    private Orientation _Orientation;
    private System.Windows.DataTemplate _ActiveTemplate;
    private System.Windows.DataTemplate _InActiveTemplate;

    #endregion

    /// <summary>
    /// Creates the view model with cells built from the default MaximumTime and StepSize.
    /// </summary>
    public ProgressTimerViewModel()
    {
        CalculateCells();
    }

    #region Events
    /// <summary>
    /// Triggered once for each cell in the List (called synchronously with specified number of tick intervals)
    /// </summary>
    public event EventHandler<ProgressEventArgs> Progress;
    /// <summary>
    /// Triggers either (1) when the cell list is filled in (ie, the ProgressTimer is completed) or (2) when the Stop() method is called.
    /// </summary>
    public event EventHandler<CompletedEventArgs> Completed;
    #endregion

    #region Public Properties

    /// <summary>
    /// Gets or sets the list that depicts the number of "cells" that make up the internal progress of the timer control.
    /// </summary>
    public ObservableCollection<ProgressTimerCell> CellList
    {
      get 
      { 
          return _CellList; 
      }
      set 
      { 
          // Replacing the list does not recompute RowCount and ColumnCount. They follow the new
          // list only after MaximumTime, StepSize or Orientation changes.
          _CellList = value;
          OnPropertyChanged(_CellListEventArgs);
      }
    }

    /// <summary>
    /// Gets or sets the Maximum time, in seconds.
    /// Default is 3.0. A value of 0+ is acceptable.
    /// </summary>
    public double MaximumTime
    {
      get 
      { 
          return _MaximumTime; 
      }
      set
      {
          // While running, the new value is dropped and no PropertyChanged is raised.
          if (!_Timer.IsEnabled)
          {
              _MaximumTime = value;
              CalculateCells();

              OnPropertyChanged(_MaximumTimeEventArgs);
          }
      }
    }

    /// <summary>
    /// Gets or sets the StepSize, in Seconds, that is used to increment the timer for each cell.
    /// Default is 1.0. A value of  > 0 is acceptable.
    /// </summary>
    public double StepSize
    {
      get 
      { 
          return _StepSize;
      }
      set
      {
          if (!_Timer.IsEnabled)
          {
              _StepSize = value;
              CalculateCells();

              OnPropertyChanged(_StepSizeEventArgs);
          }
      }
    }

    /// <summary>
    /// Gets or sets the duration, in seconds, over which the ProgressTimerControl should depict.
    /// Default is 0.0. A value > 0.0 may be used, forcing the progresstimercontrol to cut off the cell list after this duration, even
    /// if the number of cells defined by the Maximum Time would have been larger.
    /// </summary>
    public double Duration
    {
      get 
      { 
          return _Duration;
      }
      set
      {
          if (!_Timer.IsEnabled)
          {
              // Duration only moves the stop point, so the cell count is left unchanged.
              _Duration = value;

              OnPropertyChanged(_DurationEventArgs);
          }
      }
    }
    /// <summary>
    /// Gets or sets as to whether the timer "grows" horizontally or vertically.
    /// </summary>
    public Orientation Orientation
    {
      get 
      { 
          return _Orientation;
      }
      set
      {
          if (!_Timer.IsEnabled)
          {
              _Orientation = value;
              CalculateRowsAndColumns();

              OnPropertyChanged(_OrientationEventArgs);
          }
      }
    }

    /// <summary>
    /// Gets the RowCount, <b>this value is set internally then bound the the control</b>.
    /// </summary>
    public double RowCount
    {
      get 
      { 
          return _RowCount;
      }
      private set
      {
          _RowCount = value;

          OnPropertyChanged(_RowCountEventArgs);
      }
    }

    /// <summary>
    /// Gets the ColumnCount, <b>this value is set internally then bound the the control</b>.
    /// </summary>
    public double ColumnCount
    {
      get 
      { 
          return _ColumnCount;
      }
      private set
      {
          _ColumnCount = value;

          OnPropertyChanged(_ColumnCountEventArgs);

      }
    }
    /// <summary>
    /// Gets or sets the datatemplate applied for each of the "active" (progress indicator) cells.
    /// </summary>
    public System.Windows.DataTemplate ActiveTemplate
    {
      get
      {
          return _ActiveTemplate;
      }
      set
      {
          if (!_Timer.IsEnabled)
          {
              _ActiveTemplate = value;

              // Changing either template resets every cell to inactive and rewinds to the first
              // cell, which also wipes any progress already shown.
              Clear();

              OnPropertyChanged(_ActiveTemplateEventArgs);
          }
      }
    }
    /// <summary>
    /// Gets or sets the datatemplate applied for each of the "inactive" (non-progress indicator) cells
    /// </summary>
    public System.Windows.DataTemplate InActiveTemplate
    {
      get
      {
          return _InActiveTemplate;
      }
      set
      {
          if (!_Timer.IsEnabled)
          {
              _InActiveTemplate = value;

              Clear();

              OnPropertyChanged(_InActiveTemplateEventArgs);
          }
      }
    }

    #endregion

    #region Private Methods

    /// <summary>
    /// This funciton calculates the necessary cells based on the parameters provided
    /// </summary>
    private void CalculateCells()
    {
        // This is by design. Changes to the parmaeters while the timer is running are ignored. To re-initalize the progress timer after a completion, you must call RESET first.
        if (_Timer.IsEnabled)
        {
            return;
        }

        _CellList.Clear();

        if (this.StepSize > 0 && this.MaximumTime >= _MinimumTime)
           {
            // Calculate how many cells fit into the maximum time
           int Num = (int)(Math.Ceiling((double)((double)(this.MaximumTime - _MinimumTime) / (double)this.StepSize)));
              for (int i = 0; i < Num; i++)
              {
               ProgressTimerCell Cell = new ProgressTimerCell();
                 Cell.DataTemplate = this.InActiveTemplate;
                 _CellList.Add(Cell);
              }
           }

           CalculateRowsAndColumns();
       }
    /// <summary>
    /// This function is internally called to calculate the proper Row and Column count for the List Control.
    /// </summary>
    private void CalculateRowsAndColumns()
    {
        // This is by design. Changes to the parmaeters while the timer is running are ignored. To re-initalize the progress timer after a completion, you must call RESET first.
        if (_Timer.IsEnabled)
        {
            return;
        }

        // Horizontal is 1 row by N columns, and vertical is N rows by 1 column. The field defaults
        // of 1 row and 0 columns match Horizontal with an empty list.
        if (this.Orientation == Orientation.Horizontal)
        {
            this.RowCount = 1;
            this.ColumnCount = this.CellList.Count;
        }
        else
        {
            this.RowCount = this.CellList.Count;
            this.ColumnCount = 1;
        }
    }
    #endregion
    #region Public Methods 
    /// <summary>
    /// Begins the Timer Control. If already begun without being completed or stopped, does nothing. If the timer previously was reached max, then the timer is "Cleared" first before it starts.
    /// </summary>
    public void Start()
    {
        // This is by design. Changes to the parmaeters while the timer is running are ignored. To re-initalize the progress timer after a completion, you must call RESET first.
        if (_Timer.IsEnabled)
        {
            return;
        }

        // Clear runs while the timer is still stopped, because Clear does nothing once the timer
        // is enabled.
        Clear();
        // With a StepSize of zero or less, or a negative Duration, Start returns without running
        // and raises neither Progress nor Completed.
        if (StepSize > 0 && Duration >= 0)
        {
            // Detaching before attaching keeps exactly one handler on the timer across repeated
            // Start calls. Otherwise each tick would advance more than one cell.
            _Timer.Tick -= _Timer_Tick;
            _Timer.Tick += _Timer_Tick;
            // Set to Milliseccond intervals for the timer (because StepSize <> Whole number)
            _Timer.Interval = new TimeSpan(0, 0, 0, 0, (int)(StepSize * 1000));
            _Timer.Start();
        }
    }
    /// <summary>
    /// Stops the currently running timer.
    /// </summary>
    public void Stop()
    {
        // Completed with Stopped is raised only when a run is actually active.
        if (!_Timer.IsEnabled)
        {
            return;
        }

        _Timer.Stop();
        // Stop leaves the lit cells as they are. They are reset only by the next Start or Clear.
        OnCompleted(CompletionStatus.Stopped);
    }

    /// <summary>
    /// This function clears the progress control and allows it to be redisplayed. 
    /// </summary>
    public void Clear()
    {
        if (_Timer.IsEnabled) return;

        foreach (ProgressTimerCell Cell in this.CellList)
        {
            Cell.DataTemplate = this.InActiveTemplate;
        }

        _CurrentCell = 0;
    }
    #endregion

    #region Private Methods
    /// <summary>
    /// This function is provided to notify all events (like a custom delegate would for C++).
    /// </summary>
    private void OnProgress()
    {
        if (this.Progress != null)
        {
            // Elapsed time is StepSize times the number of ticks so far, for example 0.5 s times 3
            // gives 1.5 s.
            double count = this.StepSize * _CurrentCell;
            var eventArgs = new ProgressEventArgs(count);
            // iteration count = true algorithm time
            Progress(this, eventArgs);
        }
    }

    private void OnCompleted(CompletionStatus reason)
    {
        if (Completed != null)
        {
            // After Stop this reports the time reached at the moment of stopping, not MaximumTime.
            double count = this.StepSize * _CurrentCell;
            var eventArgs = new CompletedEventArgs(count, reason);
            Completed(this, eventArgs);
        }
    }

    private void _Timer_Tick(object sender, EventArgs e)
    {
        // Duration may outlast the cells. With MaximumTime 3 and Duration 5, ticks four and five
        // light nothing, and the run still completes on tick five.
        if (_CurrentCell < _CellList.Count)
        {
            _CellList[_CurrentCell].DataTemplate = this.ActiveTemplate;
        }
        ++_CurrentCell;

        // A positive "Duration" ends the timer, otherwise the maximum time does
        if (_CurrentCell * StepSize >= ((Duration == 0 || Duration < 0) ? MaximumTime : Duration))
        {
            _Timer.Stop();
            OnCompleted(CompletionStatus.Completed);
        }
        else
        {
             // Progress is not raised on the final tick. Completed is raised in its place, so
             // listeners see N-1 Progress events followed by one Completed.
             OnProgress();
        }
    }
    #endregion
    #region INotifyPropertyChanged Implementation

    /// <summary>
    /// This event is triggered as any public property is changed, for use internally to the class, helping keep the view(xaml) updated without application specific logic.
    /// </summary>
    public event PropertyChangedEventHandler PropertyChanged;

    /// <summary>
    /// This function is called by all of the public inter-class properties that can be set. As a rule, this only occurs when ALL cells are either completed or stopped, never while running.
    /// </summary>
    /// <param name="eventArgs">PropertyChangedEventArgs that provide information as to which property is changing</param>
    protected void OnPropertyChanged(PropertyChangedEventArgs eventArgs)
    {
        // A direct call to the event itself is better than a standard C# coding practice, because the order in which the members of the delegate are called is not defined, that if there is more than one
        // member in the delegate that some may have unhandled exceptions and others may not based on race conditions.
        PropertyChangedEventHandler handler = PropertyChanged;
        // The local copy keeps the null check and the call on the same delegate even if a handler
        // is removed in between.
        if (handler != null) handler(this, eventArgs);
    }
    #endregion
}
}

namespace CyveZo.Fuse3.Dialogs.Interfaces
{
  using System;
  using System.Threading.Tasks;

  using CyveZo.XPlatform.Common;

  /// <summary>
  /// Settings for the progress dialog, passed under DialogParameterKeys.ProgressViewParameter.
  /// </summary>
  public interface IProgressViewParameter
  {
    #region Properties

    /// <summary>
    /// Gets or sets the text displayed in ProgressView.Text
    /// </summary>
    ObjectName Text { get; set; }

    /// <summary>
    /// Gets or sets whether progress bar should indeterminate or percentage.
    /// </summary>
    bool IsIndeterminate { get; set; }

    /// <summary>
    /// Gets or sets the action to execute when the view is loaded.
    /// </summary>
    Func<Task> Action { get; set; }

    /// <summary>
    /// Gets or sets whether to execute action in Task.
    /// </summary>
    // ReSharper disable once InconsistentNaming
    bool IsRunInTask { get; set; }

    /// <summary>
    /// Gets or sets whether to execute action in Task Safely.
    /// Set this flag to true if you wish to catch exception through PubSubEvent.
    /// Set this flag to false if you wish to leave exception handling to current scope/code.
    /// </summary>
    bool IsSafeExecution { get; set; }

    #endregion
  }
}

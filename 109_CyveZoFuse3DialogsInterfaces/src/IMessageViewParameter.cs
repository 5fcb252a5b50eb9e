namespace CyveZo.Fuse3.Dialogs.Interfaces
{
  using System;
  using System.Threading.Tasks;

  using CyveZo.XPlatform.Common;

  /// <summary>
  /// Settings for the message dialog, passed under DialogParameterKeys.MessageViewParameter.
  /// </summary>
  public interface IMessageViewParameter
  {
    #region Properties

    /// <summary>
    /// Get or sets positive button label.
    /// </summary>
    ObjectName PositiveLabel { get; set; }

    /// <summary>
    /// Get or sets neutral button label.
    /// </summary>
    ObjectName NeutralLabel { get; set; }

    /// <summary>
    /// Get or sets negative button label.
    /// </summary>
    ObjectName NegativeLabel { get; set; }

    /// <summary>
    /// Get or sets message for message dialog.
    /// </summary>
    ObjectName Message { get; set; }

    /// <summary>
    /// Get or sets doNotShow button label.
    /// </summary>
    ObjectName DoNotShowLabel { get; set; }

    /// <summary>
    /// State of the do-not-show option shown with DoNotShowLabel.
    /// </summary>
    bool IsDoNotShow { get; set; }

    /// <summary>
    /// Get or sets the image for the thumbnail
    /// </summary>
    object Thumbnail { get; set; }

    /// <summary>
    /// Get or sets the callback for a positive result
    /// </summary>
    Func<Task> PositiveAction { get; set; }

    /// <summary>
    /// Get or sets the callback for a neutral result
    /// </summary>
    Func<Task> NeutralAction { get; set; }

    /// <summary>
    /// Get or sets the callback for a negative result
    /// </summary>
    Func<Task> NegativeAction { get; set; }

    /// <summary>
    /// Get or sets the callback for a close result
    /// </summary>
    Func<Task> CloseAction { get; set; }


    /// <summary>
    /// Gets or sets the callback which determines whether the MessageView can be closed or not after the Clicking on 'X' stuff.
    /// </summary>
    Func<Task<bool>> CanCloseFunction { get; set; }

    /// <summary>
    /// Determines whether the Positive Action should be automatically triggered when the Messageview is closed by clicking on 'X' (Close button).
    /// </summary>
    bool IsPositiveActionTriggeredOnCloseAction { get; set; }

    /// <summary>
    /// Determines whether the Neutral Action should be automatically triggered when the Messageview is closed by clicking on 'X' (Close button).
    /// </summary>
    bool IsNeutralActionTriggeredOnCloseAction { get; set; }

    /// <summary>
    /// Determines whether the Negative Action should be automatically triggered when the Messageview is closed by clicking on 'X' (Close button).
    /// </summary>
    bool IsNegativeActionTriggeredOnCloseAction { get; set; }

    /// <summary>
    /// Whether IsDoNotShow is applied when the positive action is taken.
    /// </summary>
    bool IsDoNotShowTriggeredOnPositiveAction { get; set; }

    /// <summary>
    /// Whether IsDoNotShow is applied when the neutral action is taken.
    /// </summary>
    bool IsDoNotShowTriggeredOnNeutralAction { get; set; }

    /// <summary>
    /// Whether IsDoNotShow is applied when the negative action is taken.
    /// </summary>
    bool IsDoNotShowTriggeredOnNegativeAction { get; set; }

    /// <summary>
    /// Gets or sets automation Id of MessageView.
    /// </summary>
    string AutomationId { get; set; }

    #endregion
  }
}

namespace CyveZo.Fuse3.Dialogs.Interfaces
{
  using Component.Interfaces;
  using Presentation.Interfaces;

  /// <summary>
  /// View model of the message dialog. Its flags mirror those set on IMessageViewParameter.
  /// </summary>
  public interface IMessageViewModel : IBaseViewModel, IStringServiceViewModel, ICyveZoDialogAware
  {
    IFooterViewModel FooterViewModel { get; }

    ILayoutViewModel LayoutViewModel { get; }

    /// <summary>
    /// Determines whether the Positive Action should be automatically triggered when the dialog is closed by clicking on 'X' (Close button).
    /// </summary>
    bool IsPositiveActionTriggeredOnCloseAction { get; }

    /// <summary>
    /// Determines whether the Neutral Action should be automatically triggered when the dialog is closed by clicking on 'X' (Close button).
    /// </summary>
    bool IsNeutralActionTriggeredOnCloseAction { get; }

    /// <summary>
    /// Determines whether the Negative Action should be automatically triggered when the dialog is closed by clicking on 'X' (Close button).
    /// </summary>
    bool IsNegativeActionTriggeredOnCloseAction { get; }

    /// <summary>
    /// Whether the do-not-show choice is applied when the positive action runs.
    /// </summary>
    bool IsDoNotShowTriggeredOnPositiveAction { get; }

    /// <summary>
    /// Whether the do-not-show choice is applied when the neutral action runs.
    /// </summary>
    bool IsDoNotShowTriggeredOnNeutralAction { get; }

    /// <summary>
    /// Whether the do-not-show choice is applied when the negative action runs.
    /// </summary>
    bool IsDoNotShowTriggeredOnNegativeAction { get; }


    /// <summary>
    /// It is used to indicate the Message Dialog is in the process of clicking 'X' button to close the Dialog. Based on this flag the dialog can add custom
    /// logic before the Dialog gets closed.
    /// </summary>
    bool IsClosing { get; }
  }
}

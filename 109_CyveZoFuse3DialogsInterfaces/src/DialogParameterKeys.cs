/*
 * Keys for entries in Prism IDialogParameters, each string equal to its constant name. They cover
 * the title, the dialog id and context, the blur flags, the message and progress view parameters,
 * the automation id, window placement and taskbar visibility.
 */
namespace CyveZo.Fuse3.Dialogs.Interfaces
{
  public static class DialogParameterKeys
  {
    public const string Title = nameof(Title);
    public const string DialogId = nameof(DialogId);
    public const string DialogContext = nameof(DialogContext);
    public const string BlurParentDialog = nameof(BlurParentDialog);
    public const string IgnoreBlur = nameof(IgnoreBlur);
    public const string MessageViewParameter = nameof(MessageViewParameter);
    public const string ProgressViewParameter = nameof(ProgressViewParameter);
    public const string AutomationId = nameof(AutomationId);
    /// <summary>
    /// Left, Top, Width and Height are separate keys, so each placement value is stored and read on
    /// its own.
    /// </summary>
    public const string Left = nameof(Left);
    public const string Top = nameof(Top);
    public const string Width = nameof(Width);
    public const string Height = nameof(Height);
    public const string ShowInTaskbar = nameof(ShowInTaskbar);
  }
}

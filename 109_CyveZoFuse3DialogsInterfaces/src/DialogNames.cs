/*
 * Names for dialog views and dialog windows. Each is built with nameof, so each string equals its
 * constant's identifier and follows a rename of it.
 */
namespace CyveZo.Fuse3.Dialogs.Interfaces
{
  public static class DialogNames
  {
    public const string MessageView = nameof(MessageView);
    public const string ProgressView = nameof(ProgressView);
    public const string DialogWindow = nameof(DialogWindow);
    public const string PrimaryModalessDialogWindow = nameof(PrimaryModalessDialogWindow);
    public const string SecondaryHiddenTitleModalDialogWindow = nameof(SecondaryHiddenTitleModalDialogWindow);
    public const string HiddenRendererDialogWindow = nameof(HiddenRendererDialogWindow);
  }
}

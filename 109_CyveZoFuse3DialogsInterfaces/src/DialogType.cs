/*
 * Tells modal dialogs from modeless ones, and IDialogEventArgs carries it with each event.
 */
namespace CyveZo.Fuse3.Dialogs.Interfaces
{
  public enum DialogType
  {
    Modal,
    Modeless
  }
}

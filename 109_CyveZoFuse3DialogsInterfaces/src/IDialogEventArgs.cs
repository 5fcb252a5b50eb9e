/*
 * Event payload holding the dialog type and a list of strings for the dialogs opened.
 */
namespace CyveZo.Fuse3.Dialogs.Interfaces
{
  using System.Collections.Generic;

  public interface IDialogEventArgs
  {
    DialogType DialogType { get; }

    IList<string> DialogsOpened { get; }
  }
}

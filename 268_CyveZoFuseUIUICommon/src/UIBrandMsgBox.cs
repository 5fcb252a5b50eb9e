/*
 * Contract for showing a message box and returning the button chosen.
 */
using System.Windows;

namespace CyveZo.Fuse.UI.UICommon
{
  public interface UIBrandMsgBox
  {
    MessageBoxResult BrandMsgBox(string msg, string cpt, MessageBoxButton buttons, MessageBoxImage icon);
  }
}

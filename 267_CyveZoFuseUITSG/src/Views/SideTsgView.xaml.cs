/*
 * User control whose content is loaded from its markup by InitializeComponent.
 */
using System.Windows.Controls;

namespace CyveZo.Fuse.UI.Tsg.Views
{
  public partial class SideTsgView : UserControl
  {
    public SideTsgView()
    {
      InitializeComponent();
    }

  }
}

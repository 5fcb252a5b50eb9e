/*
 * Code-behind for a WPF user control whose content and layout come from its XAML markup.
 */
using System.Windows.Controls;

namespace CyveZo.Fuse.UI.CustomControls.EarToEar.Animation
{
	public partial class Volume : UserControl
	{
		public Volume()
		{
			// Required to initialize variables
			InitializeComponent();
		}
	}
}

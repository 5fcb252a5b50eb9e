/*
 * Code-behind for a user control whose content comes from its XAML; the constructor only loads
 * that markup through InitializeComponent.
 */
#region Using Directives

using System.Windows.Controls;

#endregion Using Directives

namespace CyveZo.Fuse.UI.CustomControls.EarToEar
{
	/// <summary>
	/// Interaction logic for E2EMultiButtonWarning.xaml
	/// </summary>
	public partial class E2EMultiButtonWarning : UserControl
	{
		#region Constructor

		public E2EMultiButtonWarning()
		{
			InitializeComponent();
		}

		#endregion Constructor
	}
}

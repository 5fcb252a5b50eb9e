/*
 * Print page bound to the given view model through DataContext, with the current date stamped in
 * the culture's short format; Dispose clears DataContext to drop the bindings.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Linq.Expressions;

namespace CyveZo.Fuse.UI.CustomControls.CounselingHLSim.Print
{
	public partial class PrintPage : UserControl, IDisposable
	{
		public PrintPage(PrintPageViewModel viewModel)
		{
			InitializeComponent();

			this.DataContext = viewModel;

			printedDateTB.Text = DateTime.Now.ToShortDateString();
		}

		public void Dispose()
		{
			this.DataContext = null;
		}
	}
}

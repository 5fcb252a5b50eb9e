using System.Windows.Controls;
using CyveZo.Fuse.Config;
using CyveZo.Fuse.Domain;
using CyveZo.Fuse.Domain.Interfaces;
using CyveZo.Fuse.UI.CustomControls;
using CyveZo.Fuse.UI.Support;

namespace CyveZo.Talrelio
{
	///----------------------------------------------------------------------
	///<summary>
	/// Hosts ADLMainPage
	///</summary>
	///----------------------------------------------------------------------
	public partial class ADLWindow : TalrelioDialogBase
	{
		private readonly ISession _Session = Session.Instance;
        private readonly IConfigMan _ConfigMan = ConfigMan.Instance;

		/// <summary>
		/// Internal class to hold onto localized string ids
		/// </summary>
		private static class ADLStrings
		{
			/// <summary>
			/// Data Logging
			/// </summary>
			public const string DataLogging = "2870";
		}

		/// <summary>
		/// Initializes a new instance of the ADLWindow class.
		/// </summary>
		public ADLWindow()
		{
			WinSession.Instance.AddStrings("ADLWindow", typeof(ADLStrings));
			InitializeComponent();

            // The page receives the same session and config instances held in the fields.
            mainFrame.Content = new ADLMainPage(_Session, _ConfigMan);
		}

		protected override void OnDispose()
		{
			base.OnDispose();
			// Runs after the base cleanup and detaches the page, so the frame no longer references
			// it.
			mainFrame.Content = null;
		}
	}
}

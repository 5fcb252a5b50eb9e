using System.Windows;
using CyveZo.Fuse.UI.CustomControls;
using CyveZo.Fuse.UI.Support;

namespace CyveZo.Talrelio
{
	/// <summary>
	/// Interaction logic for SoundInformation.xaml
	/// </summary>
	public partial class SoundInformation : TalrelioDialogBase
	{
		/// <summary>
		/// Internal class to hold onto localized string ids
		/// </summary>
		private static class LocalStrings
		{
			/// <summary>
			/// Page Title
			/// </summary>
			public const string PageTitle = "3281";
			/// <summary>
			/// Col 1
			/// </summary>
			public const string TimeHeader = "3282";
			/// <summary>
			/// Max
			/// </summary>
			public const string MaxHeader = "312";
			/// <summary>
			/// Min
			/// </summary>
			public const string MinHeader = "313";
			/// <summary>
			/// Avg
			/// </summary>
			public const string AvgHeader = "1258";
			/// <summary>
			/// dB SPL
			/// </summary>
			public const string dbSPL = "1889";
		}

		/// <summary>
		/// UI bindable dependency object
		/// </summary>
		public static System.Windows.DependencyProperty SoundProperty = System.Windows.DependencyProperty.Register("Sound", typeof(MediaWrapper), typeof(SoundInformation));
		
		/// <summary>
		/// List of sounds wrapped in an object of type MediaWrapper
		/// </summary>
		public MediaWrapper Sound
		{
			// Bindings read and write the dependency property directly. Logic added to these
			// accessors would be skipped by bindings.
			get { return (MediaWrapper)GetValue(SoundProperty); }
			set { SetValue(SoundProperty, value); }
		}

		/// <summary>
		/// The max time for any sound in this set in seconds
		/// </summary>
		public int TotalTimeSeconds { get; set; }

		/// <summary>
		/// Initializes a new instance of the SoundInformation class.
		/// </summary>
		public SoundInformation()
		{
			// Registered before InitializeComponent, as in the other dialogs here.
			WinSession.Instance.AddStrings("SoundInformation", typeof(LocalStrings));
			InitializeComponent();	
		}

		#region Events


		/// <summary>
		/// Also reached with Escape, since the close button is marked IsCancel.
		/// </summary>
		private void OnClose(object sender, RoutedEventArgs e)
		{
			Close();
		}

		


		#endregion//Events
	}
}

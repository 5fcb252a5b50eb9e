using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using CyveZo.Fuse.Config;
using CyveZo.Fuse.DomainSupport;
using CyveZo.Fuse.UI.CustomControls;
using CyveZo.Fuse.UI.Support;
using domain = CyveZo.Fuse.Domain;

namespace CyveZo.Talrelio
{
	/// <summary>
	/// Interaction logic for AboutTalrelio.xaml
	/// </summary>
	public partial class AboutTalrelio
	{
        private readonly StringSorter _sorter = new StringSorter();

        /// <summary>
        /// Internal class to hold onto localized string ids
        /// </summary>
        private static class LocalStrings
        {
            /// <summary>
            /// Title of window
            /// </summary>
            public const string AboutTalrelio = "3427";
            /// <summary>
            /// Patches
            /// </summary>
            public const string Patches = "3428";
            /// <summary>
            /// File Version Details
            /// </summary>
            public const string FileVersionDetails = "3429";
            /// <summary>
            /// Component
            /// </summary>
            public const string Component = "3430";
            /// <summary>
            /// Path
            /// </summary>
            public const string Path = "3431";
            /// <summary>
            /// Version
            /// </summary>
            public const string Version = "3432";
            /// <summary>
            /// Date
            /// </summary>
            public const string Date = "3433";
            /// <summary>
            /// Size
            /// </summary>
            public const string Size = "3434";
            /// <summary>
            /// Support Tools
            /// </summary>
            public const string SupportTools = "7882";
        }

        GridViewColumnHeader _lastHeaderClicked;
        System.ComponentModel.ListSortDirection _lastDirection;

        /// <summary>
        /// Initializes a new instance of the AboutTalrelio class.
        /// </summary>
		public AboutTalrelio()
		{
			// The wait cursor covers string registration, window build and binding, and ends when
			// the using block is left, even if a step throws.
			using (new OverrideCursor(Cursors.Wait))
			{
				// Registered before InitializeComponent, as in the other dialogs here.
				WinSession.Instance.AddStrings("AboutTalrelio", typeof(LocalStrings));
				InitializeComponent();

				lblVersion.Content = string.Format("{0} - {1} {2}",
					Application.Current.Properties["MainWindowTitle"].ToString(),
					GetDisplayVersion(),
					domain.Session.Instance.InstallMediaType);

                lblGTIN.Content = string.Format("GTIN: {0}", ConfigMan.Instance.GetAppPreference("GTIN"));

				// The default view of this source is the one items_Click sorts.
				items.ItemsSource = domain.Session.Instance.VersionInfoColl;
				patches.ItemsSource = domain.Session.Instance.Patches;
			}
		}

		/// <summary>
		/// The display version in Help->About page should the version of the
		/// application, such as 3.19.7.0.
		/// </summary>
		/// <returns></returns>
		private string GetDisplayVersion()
		{
			var ret = string.Empty;

            // GetEntryAssembly returns null when the process entry point is not managed, as under
            // some test hosts, so the info collection is used instead.
            var assembly = System.Reflection.Assembly.GetEntryAssembly();
            if (assembly == null)
            {
                return GetVersionFromInfoCollection();
            }

		    var assemblyName = assembly.GetName();
            if (assemblyName == null)
            {
                ret = GetVersionFromInfoCollection();
            }
            else
            {
                ret = assemblyName.Version.ToString();
            }

			return ret;
		}

        /// <summary>
        /// Gets the display version from the VersionInfoCollection
        /// 
        /// Defaults to the session's install version should the 
        /// VersionInfoCollection not be initialized, which
        /// happens during the unit tests.
        /// </summary>
        /// <returns>display version of talrelio</returns>
        private static string GetVersionFromInfoCollection()
        {
            var version = string.Empty;

            if (domain.Session.Instance.VersionInfoColl == null)
            {
                version = domain.Session.Instance.InstallVersion;
            }
            else
            {
                // Exact, case-sensitive match of entry name to the brand. With no match, the
                // result is an empty string.
                var index = domain.Session.Instance.VersionInfoColl.FindIndex(vi => vi.Name == WinSession.Instance.Brand);
                if (index >= 0)
                {
                    version = domain.Session.Instance.VersionInfoColl[index].Version;
                }
            }

            return version;
        }

		#region Events

		void items_Click(object sender, RoutedEventArgs e)
		{
            _sorter.HeaderClicked = e.OriginalSource as GridViewColumnHeader;
		    // Clicks on the padding header to the right of the last column are ignored, and so is
		    // any click not coming from a header.
		    if (_sorter.HeaderClicked == null || _sorter.HeaderClicked.Role == GridViewColumnHeaderRole.Padding)
		    {
                return;
		    }

            //Determine sort direction
		    _sorter.Direction = System.ComponentModel.ListSortDirection.Ascending;

		    // Only a second click on the same header after an ascending sort gives descending. A
		    // third click, or any other header, goes back to ascending.
		    if (_sorter.HeaderClicked == _lastHeaderClicked && _lastDirection == ListSortDirection.Ascending)
		    {
		        _sorter.Direction = System.ComponentModel.ListSortDirection.Descending;
		    }

		    //Sort
            (System.Windows.Data.CollectionViewSource.GetDefaultView(items.ItemsSource) as System.Windows.Data.ListCollectionView).CustomSort = _sorter;
		    items.Items.Refresh();

		    // Remembered only after a sort has been applied, so ignored clicks never change the
		    // toggle state.
		    _lastHeaderClicked = _sorter.HeaderClicked;
		    _lastDirection = _sorter.Direction;
		}

        private void CloseClick(object sender, RoutedEventArgs e)
        {
            Close();
        }

	    private void btnSupport_Click(object sender, RoutedEventArgs e)
	    {
	        const string url = "http://www.helpdesksupporttools.com";

	        // Process.Start opens the URL with the default browser. Any failure is swallowed and
	        // the dialog stays open.
	        try
	        {
                Uri uri = new Uri(url);	 
                Process.Start(uri.AbsoluteUri);
	        }
	        catch
	        {
	        }
	    }

		#endregion

    }
}

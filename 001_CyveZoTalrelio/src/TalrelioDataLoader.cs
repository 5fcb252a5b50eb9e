/*
 * Reads the Talrelio navigation XML when the loader is constructed and keeps its root element. It
 * later turns that element into a tree of navigation objects under the shared
 * WinSession.Instance.NavigationRoot. The constructor validates its arguments, stores them, loads
 * the file (throwing if the data folder or file is missing or unreadable), then reads the
 * counseling preference. BuildNavigationTree does nothing while a root exists, so
 * ClearNavigationTree, which disposes the nodes and MainPage and nulls the root, must run before a
 * rebuild.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Xml.Linq;
using CyveZo.Fuse.Common;
using CyveZo.Fuse.Common.Validation;
using CyveZo.Fuse.Config;
using CyveZo.Fuse.Domain.Interfaces;
using CyveZo.Fuse.DomainSupport;
using CyveZo.Fuse.Library.StringService;
using CyveZo.Fuse.Support;
using CyveZo.Fuse.UI.Support;

namespace CyveZo.Talrelio
{
	/// <summary>
	///  Data loader for Talrelio.
	/// </summary>
	public class TalrelioDataLoader
	{
        private readonly ISession _Session;
        private readonly IConfigMan _ConfigMan;
        private IStringServiceManager _StrMgr;
        private string _ImagePath;
        private XElement _Root;
		private readonly ArgumentValidator _Validator = new ArgumentValidator();
        /// <summary>
        /// Stays true only when the preference "IsAlrezaCounselingToolUsed" exists and is true; it
        /// decides which of the two audiogram counseling nodes is collapsed.
        /// </summary>
        private bool _IsCouncelingAudiogramEnabled = true;

        /// <summary>
        /// Main page of the Talrelio.
        /// </summary>
        public MainPage MainPage { get; private set; }

		/// <summary>
		/// Application title override read from the navigation file.
		/// </summary>
		public string CustomTitle { get; private set; }

	   /// <summary>
	   /// Constructor for the Talrelio data loader.
	   /// </summary>
	   /// <param name="session">ISession</param>
	   /// <param name="configMan">IConfigMan</param>
		public TalrelioDataLoader(ISession session, IConfigMan configMan)
		{
			_Validator.VerifyParamsNonNull(session, configMan);

			_Session = session;
			_ConfigMan = configMan;
            _StrMgr = _ConfigMan.StrServiceManager;
            _ImagePath = ConfigMan.Instance.GetAppPreference("ImagePath");
           

            // Must run here because BuildNavigationTree reads _Root; any failure throws, so no
            // loader is created without a loaded navigation file.
            LoadNavFile();
            // The "as" cast yields null both when no preference has this ID and when it is not a
            // PreferenceBool, and either case disables the counseling audiogram.
            PreferenceBool isAlrezaToolAllowed = _Session.Preferences.Find((Preference pref) => { return pref.ID == "IsAlrezaCounselingToolUsed"; }) as PreferenceBool;
            if (isAlrezaToolAllowed == null || !isAlrezaToolAllowed.Value)
            {
                _IsCouncelingAudiogramEnabled = false;
            }
		}

		private void LoadNavFile()
		{
			// get the directory info
			string dataPath = ConfigMan.Instance.GetAppPreference(WinConst.DATA_PATH);
			// An empty or missing DataPath fails before any file lookup, so the error names the
			// folder rather than the file.
			if (string.IsNullOrEmpty(dataPath) || !Directory.Exists(dataPath))
				throw new DirectoryNotFoundException("Could not resolve configutaion data for DataPath.");

			// look for the file
			string file = Path.Combine(dataPath, WinConst.TALRELIO_DATA_FILE);
			if (!File.Exists(file))
				throw new FileNotFoundException("Could not locate the navigation file.");

			// attempt to load the application xml file
			try
			{
				// get the nav file
				_Root = XElement.Load(file);

				// check for an application title override
				XElement xTitle = _Root.Element(XmlConstants.AppTitle);
				// Without the element CustomTitle stays null.
				if (xTitle != null)
                    this.CustomTitle = xTitle.Value;
			}
			catch (Exception xcp)
			{
			    ExceptionHandler.HandleException(xcp);
				// The error is logged first and then rethrown wrapped, so the constructor fails as
				// well.
				throw new Exception("Error reading the navigation file!", xcp);
			}
		}

		/// <summary>
		/// Builds the navigation tree from the navigation file.
		/// </summary>
		public void BuildNavigationTree()
		{
			// don't rebuild the navigaiton tree if we don't have to.
			if (WinSession.Instance.NavigationRoot != null)
				return;

			// Errors are logged and not rethrown. Nodes added before an error stay under the root,
			// which is already set, so later calls return early.
			try
			{
				this.MainPage = new MainPage(_StrMgr);

				// root
                ObjectName rootName = _StrMgr.GetString(LocalStrings.Root);
				WinSession.Instance.NavigationRoot = new TalrelioNavObject(rootName, null, null, null);
                        
				// hierarchy
				XElement xData = _Root.Element(XmlConstants.NavigationRoot);
				if (xData != null)
				{
					// Deserializes the NavigationDataRoot section; a null result leaves the root
					// with no children.
					var navData = xData.FromXElement<NavigationDataRoot>();

					if (navData != null)
					{
						// Builds at most three levels below the root (nav0, nav1, nav2); items
						// nested deeper than nav2 are never read.
						foreach (NavigationData nav0 in navData.Items)
						{
							TalrelioNavObject pNav0 = ConstructNavObject(nav0, WinSession.Instance.NavigationRoot);

							foreach (NavigationData nav1 in nav0.Items)
							{
								TalrelioNavObject pNav1 = ConstructNavObject(nav1, pNav0);

								if (nav1.HasChildren())
								{
									foreach (NavigationData nav2 in nav1.Items)
									{
										ConstructNavObject(nav2, pNav1);
									}
								}
							}
						}
					}
				}
			}
			catch (Exception xcp)
			{
			    ExceptionHandler.HandleException(xcp);
			}
		}

		private TalrelioNavObject ConstructNavObject(NavigationData data, TalrelioNavObject parent)
		{
			TalrelioNavObject nav = null;
			if (data != null)
			{
                // Nodes of type Patient get a WinPatient that needs the session and config; all
                // other nodes are plain TalrelioNavObjects.
                nav = data.NavType == NavigationType.NavPatientData ? new WinPatient(_Session, _ConfigMan) : new TalrelioNavObject();
			    nav.ID = data.ID;
				nav.NavigationID = data.NavigationID;
                nav.ImageId = data.ImageID;

				// With a blank NameID the node keeps whatever default name its constructor gives
				// it.
				if (!string.IsNullOrWhiteSpace(data.NameID))
					nav.Name = _StrMgr.GetString(data.NameID);

                nav.Parent = parent;
				nav.NavigationType = data.NavType;

                // The two counseling nodes are mutually exclusive. When the tool is enabled,
                // DA_AudiogramCounseling is collapsed and CouncelingAudiogram stays visible; when
                // it is disabled, the reverse holds.
                switch (data.NavigationID)
                {
                    case NavigationIDs.CouncelingAudiogram:
                        if (!_IsCouncelingAudiogramEnabled)
                        {
                            nav.IsVisible = Visibility.Collapsed;
                        }
                        break;

                    case NavigationIDs.DA_AudiogramCounseling:
                        if (_IsCouncelingAudiogramEnabled)
                        {
                            nav.IsVisible = Visibility.Collapsed;
                        }
                        break;
                };

				// The node is linked into its parent here, so a null data item adds nothing and
				// returns null.
				if (parent != null)
					parent.Children.Add(nav);
			}
			return nav;
		}

		/// <summary>
		/// Disposes and clears the navigation tree and the main page.
		/// </summary>
		public void ClearNavigationTree()
		{
			TalrelioNavObject nav = WinSession.Instance.NavigationRoot;

			if (nav != null)
				RemoveNavigationObject(nav);

			if (this.MainPage != null)
			{
				// The DataContext is detached before MainPage is disposed.
				this.MainPage.GridName.DataContext = null;
				((IDisposable)this.MainPage).Dispose();
				this.MainPage = null;
			}

			// Nulling the shared root lets the next BuildNavigationTree call rebuild the tree and
			// a new MainPage.
			WinSession.Instance.NavigationRoot = null;
		}
				
		private void RemoveNavigationObject(NavigationObject parent)
		{
			if (parent == null)
				return;

			// Walks the tree depth-first: each child is disposed, then its subtree is handled
			// recursively, and the node passed in is disposed after its children.
			foreach (NavigationObject item in parent.Children)
			{
				DisposeNavigationObject(item);

				// recursive!!
				RemoveNavigationObject(item);
			}

			DisposeNavigationObject(parent);
		}

		private void DisposeNavigationObject(NavigationObject nav)
		{
			if (nav == null)
				return;

			// A Window container is closed before being disposed (when it is IDisposable), then
			// the destination is disposed (when it is IDisposable), and finally the node itself is
			// disposed.
			ContentControl Container = nav.Container;

            if (Container is Window)
                ((Window)Container).Close();
            
			if (Container != null && Container is IDisposable)
				((IDisposable)Container).Dispose();

			object dest = nav.Destination;
			if (dest != null)
			{
				if (dest is IDisposable)
					((IDisposable)dest).Dispose();
			}

			if (nav != null)
				nav.Dispose();
		}

	   /// <summary>
	   /// Navigation name constants.
	   /// </summary>
		private new static class Constants
		{
			public const string Nav = "Nav";
			public const string Start = "Start";
			public const string Select = "Select";
			public const string Fit = "Fit";
			public const string Summary = "Summary";
			public const string Data = "Data";
			public const string Video = "Video";
			public const string Web = "Web";
			public const string Doc = "Doc";
			public const string Tools = "Tools";
			public const string MeasurementModules = "MeasurementModules";
			public const string HLS = "HLS";
            public const string AudiogramCounseling = "AudiogramCounseling";
            public const string InSitu = "INSITU";
            public const string Wireless = "Wireless";
            public const string EVFT2 = "EVFT2";
            public const string PatientInfomation = "PatientInfomation";
            public const string FeaturesSummary = "FeaturesSummary";
		}

		private static class LocalStrings
		{
			public const string Root = "1998";
            public const string AudiogramCounseling = "6893";
		}

		private static class XmlConstants
		{
			public const string AppTitle = "ApplicationTitle";

			public const string NavigationRoot = "NavigationDataRoot";

			public const string Name = "Name";

			public const string ID = "ID";

			public const string Type = "Type";

			public const string Image = "Image";

			public const string ImageId = "ImageId";

			public const string URL = "URL";

			public const string VideoTitle = "VideoTitle";

			public const string Children = "Children";
		}
	}
}

/*
 * Code-behind for the selection page, which lists the active product of each ear and hosts a
 * sub-frame that shows either the audiogram view or a RECD/REUG view. The sub-frame is managed by
 * three methods: CreateSubPageContent builds a view, SetNavigationContent places it, and
 * ClearSubNavigationContent disposes and removes it. While the page is loaded it listens to two
 * session events: zero-audiogram changes refresh the audiogram warning marks, and product
 * activation refreshes those marks and the product list. The apply-initial-fit button can open the
 * in-situ dialog first. Its results decide whether the page saves curves, reconnects, runs an
 * express fit or runs an initial fit and then moves to the fitting screen.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using CyveZo.Fuse.Common;
using CyveZo.Fuse.Domain;
using CyveZo.Fuse.DomainSupport;
using CyveZo.Fuse.InSitu;
using CyveZo.Fuse.Library.StringService;
using CyveZo.Fuse.UI.Support;


namespace CyveZo.Talrelio
{
	/// <summary>
	/// Interaction logic for SelectionPage.xaml
	/// </summary>
	/// 
	public partial class SelectionPage : Page, IDisposable
	{
		#region localstrings
		/// <summary>
		/// String keys registered with WinSession under the "SelectionPage" name in the
		/// constructor.
		/// </summary>
		private static class LocalStrings
		{
			public const string SerialNo = "3103";
			public const string Cable = "3317";
			public const string BatteryReq = "3318";
			public const string TechnicalInfo = "3319";
			public const string NoInstrument = "3369";
			public const string ConvertTo = "3370";
			public const string ChangeInstruments = "3371";
			public const string ApplyInitialFit = "3372";

			public const string UsingZeroDBInput = "5032";
			public const string NotEnoughMainPoints = "5198";
			public const string ConvertWarning = "5430";
			public const string ConvertWarningCaption = "5431";
		}
		#endregion
		const string _SelectionPage = "SelectionPage";

		private readonly IStringServiceManager _StringServiceManager;
		private const string NO_DEVICE_SELECTED = "4012";
		private const string NOT_CONNECTED = "4013";
		private const string NO_PRODUCT = "4014";

		public SelectionPage(IStringServiceManager strMgr)
		{
			_StringServiceManager = strMgr;
			// Registration comes before InitializeComponent, so the strings exist before the XAML
			// is loaded.
			WinSession.Instance.AddStrings(_SelectionPage, typeof(LocalStrings));
			InitializeComponent();
		}

		private void OnPageLoaded(object sender, RoutedEventArgs e)
		{
			CreateSubPageContent(NavigationIDs.Audiograms);
			ShowProducts();
			// These subscriptions are undone on unload and again in Dispose. Removing a new
			// EventHandler that wraps the same method works because delegate equality compares
			// target and method.
			Session.Instance.ZeroAGChanged += new EventHandler(Instance_ZeroAGChanged);
			Session.Instance.ProductActivated += Instance_ProductActivated;
		}
		private void OnPageUnLoaded(object sender, RoutedEventArgs e)
		{
			Session.Instance.ZeroAGChanged -= new EventHandler(Instance_ZeroAGChanged);
			Session.Instance.ProductActivated -= Instance_ProductActivated;
		}

		public void Dispose()
		{
			Session.Instance.ZeroAGChanged -= new EventHandler(Instance_ZeroAGChanged);
			Session.Instance.ProductActivated -= Instance_ProductActivated;
			// Disposes any hosted sub-page and empties the frame as well.
			ClearSubNavigationContent();
		}

		void Instance_ZeroAGChanged(object sender, EventArgs e)
		{
			GetAudiograms();
		}

		void Instance_ProductActivated(object sender, EventArgs e)
		{
			GetAudiograms();
			ShowProducts();
		}

		/// <summary>
		/// One row a side's active product (left, then right): its name and its specification button, whose
		/// DataContext is the product (OnSpecClicked).
		/// </summary>
		private void ShowProducts()
		{
			// Absent sides are filtered out, so a one-sided fitting shows one row and no products
			// gives an empty list. Each row is bound to the product's ProductStore.
			lstProducts.ItemsSource = new[] { Session.Instance.ActiveProductLeft, Session.Instance.ActiveProductRight }.Where(p => p != null).Select(p => p.ProductStore).ToList();
		}

		private void btnApplyInitialFit_Click(object sender, RoutedEventArgs e)
		{
			// With no active product on either side, the page shows a message and nothing else
			// happens.
			if (Session.Instance.ActiveProductLeft == null && Session.Instance.ActiveProductRight == null)
			{
				MessageBox.Show(_StringServiceManager.GetString(NO_PRODUCT).StringValue);
				return;
			}

			// Syncs both ears before any in-situ measurement or fit is attempted.
			WinSession.Instance.SyncSelectedProducts(EarSide.BOTH_EARS);
			if (InSituManager.DevicesAreConnected() && InSituManager.ShouldLaunchInSitu())
			{
				try
				{
					// The flag is raised for the whole dialog-and-follow-up sequence and is
					// lowered in the finally block, even if a step throws.
					InSituManager.InSituInProgress = true;
					InSituDialog dialog = new InSituDialog(_StringServiceManager);
					dialog.Owner = Application.Current.MainWindow;
					// Modal call; the saved curves and request flags are read only after the
					// dialog closes.
					dialog.ShowDialog();
					SysCurve leftACCurve = dialog.LeftSavedACCurve;
					SysCurve rightACCurve = dialog.RightSavedACCurve;
                    SysCurve leftUCLCurve = dialog.LeftSavedUCLCurve;
                    SysCurve rightUCLCurve = dialog.RightSavedUCLCurve;

					using (new OverrideCursor(Cursors.Wait))
					{
						// Programs are restarted after every dialog session, whether or not
						// anything was saved, with a wait cursor shown meanwhile.
						InSituManager.ReStartPrograms();
					}

					if (dialog.SaveRequested)
					{
                        if (InSituManager.DevicesNeedCleaning(rightACCurve, leftACCurve, rightUCLCurve, leftUCLCurve))
						{
							InSituManager.ShowCleaningMessage();
						}

						// The masking check is skipped when the dialog was force-closed. The
						// cleaning check above runs in both cases.
						if (!dialog.WasForcedClosed && InSituManager.IsMaskingNeeded(leftACCurve, rightACCurve))
						{
							InSituManager.ShowMaskingMessage();
						}

                        InSituManager.SaveInSituCurves(leftACCurve, rightACCurve, leftUCLCurve, rightUCLCurve);
					}

					if (dialog.ReConnectRequested)
					{
						WinSession.Instance.PromptForReconnect();
					}

					if (dialog.ApplyToFittingRequested)
					{
						InSituManager.ApplyToFitting();
					}

					// Only one ending runs. An auto-fit request goes to the fitting screen and
					// starts an express fit. Otherwise the user is asked to choose curves if
					// needed, or else the initial fit runs.
					if (dialog.AutoFitRequested)
					{
						WinSession.Instance.Navigate(NavigationIDs.RunFitting);
						WinSession.Instance.PerformExpressFit(true);
					}
					else if (InSituManager.ShouldPromptToSelectCurves())
					{
						PromptToSelectCurves();
					}
					else
					{
						PerformInitialFitAndNavigateToFitScreen();
					}
				}
				finally
				{
					InSituManager.InSituInProgress = false;
				}
			}
			else if (InSituManager.ShouldPromptToSelectCurves())
			{
				PromptToSelectCurves();
			}
			else
			{
				PerformInitialFitAndNavigateToFitScreen();
			}
		}

		public void ClearSubNavigationContent()
		{
			if (SelectSubFrame != null)
			{
				// Hosted sub-pages that hold resources are disposed before they are dropped from
				// the frame.
				if (SelectSubFrame.Content is IDisposable)
				{
					(SelectSubFrame.Content as IDisposable).Dispose();
				}

				SelectSubFrame.Content = null;
			}
		}
		/// <summary>
		/// For the two RECD/REUG IDs, the frame must hold a SelectPageRecdReug whose RemType
		/// matches the one CreateSubPageContent gives that ID. Unlisted IDs, an empty frame or a
		/// missing frame return false.
		/// </summary>
		public bool IsSubPageContent(NavigationIDs subPageId)
		{
			bool result = false;

			if (SelectSubFrame != null && SelectSubFrame.Content != null)
			{
				switch (subPageId)
				{
					case NavigationIDs.Audiograms:
						result = SelectSubFrame.Content is SelectPageAudiograms;
						break;
					case NavigationIDs.SelectSub_RecdLeftSide:
						if (SelectSubFrame.Content is SelectPageRecdReug lc)
						{
							result = lc.RemType == RemDataType.RECD;
						}
						break;
					case NavigationIDs.SelectSub_RecdRightSide:
						if (SelectSubFrame.Content is SelectPageRecdReug rc)
						{
							result = rc.RemType == RemDataType.REUG;
						}
						break;
				}
			}

			return result;
		}
		/// <summary>
		/// Returns the new view after showing it. An ID outside the three cases, or a missing
		/// frame, returns null and leaves the frame unchanged.
		/// </summary>
		public object CreateSubPageContent(NavigationIDs navSubId)
		{
			object result = null;

			if (SelectSubFrame != null)
			{
				switch (navSubId)
				{
					case NavigationIDs.Audiograms:
						result = new SelectPageAudiograms(_StringServiceManager);
						break;

					case NavigationIDs.SelectSub_RecdLeftSide:
						result = new SelectPageRecdReug()
						{
							RemType = RemDataType.RECD
						};
						break;

					case NavigationIDs.SelectSub_RecdRightSide:
						result = new SelectPageRecdReug()
						{
							RemType = RemDataType.REUG
						};
						break;
				}

				if (result != null)
				{
					SetNavigationContent(result);
				}
			}

			return result;
		}
		public void SetNavigationContent(object content)
		{
			if ((SelectSubFrame != null) && (content != null))
			{
				if (SelectSubFrame.Content != null)
				{
					// The old content is cleared first, so a disposable sub-page is disposed
					// before the new one replaces it.
					ClearSubNavigationContent();
				}

				SelectSubFrame.Navigate(content);
			}
		}

		private void PromptToSelectCurves()
		{
			// Continues to the initial fit only when the curve-selection prompt returns true.
			if (InSituManager.PromptToSelectCurves())
			{
				PerformInitialFitAndNavigateToFitScreen();
			}
		}

		private void PerformInitialFitAndNavigateToFitScreen()
		{
			// Navigation happens only when the initial fit reports success.
			if (WinSession.Instance.DoInitialFit())
			{
				WinSession.Instance.Navigate(NavigationIDs.RunFitting);
			}
		}

		private void btnChangeInstruments_Click(object sender, RoutedEventArgs e)
		{
			WinSession.Instance.SelectInstruments();
		}

		private void btnConvertTo_Click(object sender, RoutedEventArgs e)
		{
			WinSession.Instance.Reconfigure();
		}

		private void OnSpecClicked(object sender, RoutedEventArgs e)
		{
			Product product = (Product)(sender as Button).DataContext;
			WinSession.Instance.ShowProductSpecifications(product);
		}

		private void GetAudiograms()
		{
			// Looks up the audiogram control by name inside the sub-frame. When another view is
			// shown there, nothing is found and the method returns without doing anything.
			SelectPageAudiograms result_audiograms = WinSession.Instance.FindNamedVisualChild<SelectPageAudiograms>(SelectSubFrame, "SelectPageAudiogramsControl");
			if (result_audiograms == null)
			{
				return;
			}
			result_audiograms.UpdateExclamationPoints();
		}
	}
}

using System;
using System.Windows;
using CyveZo.Fuse.Common;
using CyveZo.Fuse.Config;
using CyveZo.Fuse.DomainSupport;
using CyveZo.Fuse.UI.FittingControls;
using CyveZo.Fuse.UI.FittingControls.Views;
using CyveZo.Fuse.UI.ExpressFit.Views;
using CyveZo.Fuse.UI.Satisfy.Views;

namespace CyveZo.Talrelio
{
	/// <summary>
	/// The window session's steps the pages start: connecting, choosing the instruments, the
	/// initial or express fit, the product specifications and the SatisFi dialog.
	/// </summary>
	public partial class WinSession
	{
		private static Window MainWindowIfLoaded
		{
			get
			{
				Window mainWindow = Application.Current?.MainWindow;
				return mainWindow != null && mainWindow.IsLoaded ? mainWindow : null;
			}
		}

		/// <summary>
		/// The start page's connect: the connection dialog, and where its result leads.
		/// </summary>
		public void ConnectionHelp()
		{
			HandleConnectionResults(ShowConnectionDialog(ConnectionWindowState.Connect));
		}

		/// <summary>
		/// The instrument selection dialog over the selected products; a new choice is simulated.
		/// </summary>
		public void SelectInstruments()
		{
			SelectHI dialog = new SelectHI(ConfigMan.Instance.StrServiceManager) { DataContext = this, Owner = MainWindowIfLoaded };
			dialog.ShowDialog();
			if (NeedsToSimulate())
			{
				DoSimulate();
			}
		}

		/// <summary>
		/// The initial fit of the sides that have a product (where the selection differs, once its
		/// simulation has completed); false, and no fit, where the audiograms have no data or no
		/// side has a product.
		/// </summary>
		public bool DoInitialFit()
		{
			if (!ValidateAudiograms())
			{
				return false;
			}
			if (NeedsToSimulate())
			{
				FuseWorkerCompletedEventHandler onSimulated = null;
				onSimulated = (sender, e) =>
				{
					FrameWorkControllerInstance.SimulateCompletedHandler -= onSimulated;
					PerformInitialFitOfActiveSides();
				};
				FrameWorkControllerInstance.SimulateCompletedHandler += onSimulated;
				DoSimulate();
				return true;
			}
			return PerformInitialFitOfActiveSides();
		}

		private bool PerformInitialFitOfActiveSides()
		{
			EarSide side = (_Session.ActiveProductLeft != null ? EarSide.LEFT_EAR : EarSide.NO_EARS) | (_Session.ActiveProductRight != null ? EarSide.RIGHT_EAR : EarSide.NO_EARS);
			if (side == EarSide.NO_EARS)
			{
				return false;
			}
			PerformInitialFit(side);
			return true;
		}

		/// <summary>
		/// The express fit dialog in the state the start page's choices give: with or
		/// without the feedback calibration and the AutoREM, at the power bands the PreferFitting
		/// preference names (all where it names none); where it closes leads as the connection
		/// dialog's results do. afterInSitu: the caller's in-situ measurement has just run (no file
		/// shows the dialog taking it).
		/// </summary>
		public void PerformExpressFit(bool afterInSitu)
		{
			ExpressFitWindowState state = CalibrateOnAutofit
				? (RunRemOnAutofit ? ExpressFitWindowState.ExpressFitFull : ExpressFitWindowState.ExpressFitNoAutoREM)
				: (RunRemOnAutofit ? ExpressFitWindowState.ExpressFitNoCalibration : ExpressFitWindowState.ExpressFitBasic);
			PowerBands powerBands;
			PreferenceEnum preferFitting = _Session.FindPreference(PreferenceIDs.PreferFitting) as PreferenceEnum;
			if (preferFitting?.Value == null || !Enum.TryParse(preferFitting.Value.ID, out powerBands))
			{
				powerBands = PowerBands.All;
			}
			IsAutofitting = true;
			try
			{
				ExpressFitDialog dialog = new ExpressFitDialog(_Session, FrameWorkControllerInstance, ConfigMan.Instance, ConfigMan.Instance.StrServiceManager, state, powerBands, new Size(), false) { Owner = MainWindowIfLoaded };
				dialog.ShowDialog();
				HandleConnectionResults(new ConnectionResult { ConnectionWindowResult = dialog.ConnectionWindowResult, FullFactoryRestoreSide = dialog.FullRestoreSide });
			}
			finally
			{
				IsAutofitting = false;
			}
		}

		/// <summary>
		/// The product's specifications (SpecItemDialog).
		/// </summary>
		public void ShowProductSpecifications(Product product)
		{
			if (product == null)
			{
				return;
			}
			SpecItemDialog dialog = new SpecItemDialog(_Session, ConfigMan.Instance.StrServiceManager, product) { Owner = MainWindowIfLoaded };
			dialog.ShowDialog();
		}

		/// <summary>
		/// The SatisFi dialog over the session and the controller.
		/// </summary>
		public void ShowSatisfyDialog()
		{
			SatisfyDialog dialog = new SatisfyDialog(_Session, FrameWorkControllerInstance, ConfigMan.Instance.StrServiceManager) { Owner = MainWindowIfLoaded };
			dialog.ShowDialog();
		}

		// The advanced features page's members: the fit page's combined features, the noise
		// tracker's PNR dialog and the end of a reconnect.

		/// <summary>
		/// Both ears' advanced features paired, made by the fit page.
		/// </summary>
		public CombinedFeatureManager CombinedFeatureManager { get; set; }

		/// <summary>
		/// A reconnect's connection dialog has closed (the instruments chosen again).
		/// </summary>
		public event EventHandler ReconnectSelectionCompleted;

		/// <summary>
		/// The noise tracker's per-environment noise reduction (PNRDialog).
		/// </summary>
		public void ShowEVFTPNRDialog()
		{
			PNRDialog dialog = new PNRDialog(_Session, ConfigMan.Instance.StrServiceManager) { Owner = MainWindowIfLoaded };
			dialog.ShowDialog();
		}
	}
}

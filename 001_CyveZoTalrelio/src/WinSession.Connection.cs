using System;
using System.Linq;
using System.Windows;
using CyveZo.Fuse.Common;
using CyveZo.Fuse.Config;
using CyveZo.Fuse.Domain;
using CyveZo.Fuse.DeviceManager.UI.Views;
using CyveZo.Fuse.DomainSupport;
using CyveZo.Fuse.Hosts;
using CyveZo.Fuse.UI.CustomControls;

namespace CyveZo.Talrelio
{
	/// <summary>
	/// The window session's start and close with the launcher and the host, and the connection
	/// dialog (ConnectionDialog) with what its results lead to.
	/// </summary>
	public partial class WinSession
	{
		private IHost _Host;

		/// <summary>
		/// The window message the smart launcher waits for when the program returns to it.
		/// </summary>
		public uint SmartFitReturnMessage { get; set; }

		/// <summary>
		/// The main fitting program to start again on return (the launch argument MainJALLERIX).
		/// </summary>
		public string MainJALLERIX { get; set; }

		/// <summary>
		/// Started from Noah: the launch argument's tokens hold -noah.
		/// </summary>
		public bool IsLaunchedFromNoah
		{
			get { return System.Environment.GetCommandLineArgs().Any((string a) => a.Split(';').Contains("-noah")); }
		}

		/// <summary>
		/// The host the launch arguments name (App.Main's): Noah's (NoahHost) for a <c>-noah</c> launch, the
		/// stand-alone database's otherwise.
		/// </summary>
		public static IHost CreateHost(string[] args)
		{
			return args.Any((string a) => a.Split(';').Contains("-noah")) ? new NoahHost() : (IHost)new StandAloneHost();
		}

		/// <summary>
		/// The host closed under the program; closing is then never held back.
		/// </summary>
		public bool HostLost { get; private set; }

		public void SignalFittingSoftwareStarting()
		{
			HostLost = false;
			WatchHost();
			FrameWorkControllerInstance.HandleFittingSoftwareStarting();
		}

		public void SignalFittingSoftwareClosing()
		{
			FrameWorkControllerInstance.HandleFittingSoftwareClosing();
		}

		/// <summary>
		/// True when a product ID given for a side is not the product active on that side.
		/// </summary>
		public bool MismatchedProductId(string rightProductID, string leftProductID)
		{
			return IdDiffers(rightProductID, _Session.ActiveProductRight) || IdDiffers(leftProductID, _Session.ActiveProductLeft);
		}

		private static bool IdDiffers(string productID, ActiveProduct active)
		{
			return !string.IsNullOrEmpty(productID) && (active == null || active.ProductStore == null || active.ProductStore.ProductID != productID);
		}

		/// <summary>
		/// The express fit needs an audiogram: without air-conduction data on either ear it says so
		/// and returns false.
		/// </summary>
		public bool ValidateAudiograms()
		{
			if (CheckIfAudiogramHasData())
			{
				return true;
			}
			MessageBoxDialog.ShowGeneralMessage(StringConst.NoDataAvailable, StringConst.Warning, MessageBoxButtonOptions.OK, DialogImages.Warning);
			return false;
		}

		/// <summary>
		/// Opens the connection dialog in that state (over the main window unless an owner is
		/// given): the products to simulate where it simulates, the wireless serial numbers to
		/// look for; returns how it closed.
		/// </summary>
		public ConnectionResult ShowConnectionDialog(ConnectionWindowState state, Window owner = null, Product leftProduct = null, Product rightProduct = null, string rightSerialNumber = null, string leftSerialNumber = null)
		{
			ConnectionDialog dialog = new ConnectionDialog(_Session, FrameWorkControllerInstance, ConfigMan.Instance.StrServiceManager, state, false);
			if (state == ConnectionWindowState.Simulate && (leftProduct != null || rightProduct != null))
			{
				dialog.SetProductsForSimulation(rightProduct, leftProduct);
			}
			if (!string.IsNullOrEmpty(leftSerialNumber) || !string.IsNullOrEmpty(rightSerialNumber))
			{
				dialog.SetPreselectedWirelessProducts(leftSerialNumber, rightSerialNumber);
			}
			Window mainWindow = Application.Current?.MainWindow;
			dialog.Owner = owner ?? (mainWindow != null && mainWindow.IsLoaded ? mainWindow : null);
			dialog.ShowDialog();
			return new ConnectionResult { ConnectionWindowResult = dialog.ConnectionWindowResult, FullFactoryRestoreSide = dialog.FullRestoreSide };
		}

		/// <summary>
		/// Simulates the products the smart launcher selected through the connection dialog.
		/// </summary>
		public ConnectionResult DoSimulateForSmartFit(Product rightProduct, Product leftProduct)
		{
			return ShowConnectionDialog(ConnectionWindowState.Simulate, null, leftProduct, rightProduct);
		}

		/// <summary>
		/// What the connection dialog closed asking for: the program closed, the accessories or
		/// in-situ page, or the factory restore of the side it names.
		/// </summary>
		public void HandleConnectionResults(ConnectionResult result)
		{
			if (result == null)
			{
				return;
			}
			switch (result.ConnectionWindowResult)
			{
				case ConnectionWindowResults.CloseFittingSoftware:
					Application.Current.MainWindow.Close();
					break;
				case ConnectionWindowResults.Accessories:
					Navigate(NavigationIDs.WirelessAccessory);
					break;
				case ConnectionWindowResults.Insitu:
					Navigate(NavigationIDs.Insitu);
					break;
				case ConnectionWindowResults.ResetToFactory:
					new ResetInstrumentDialog(_Session, ConfigMan.Instance.StrServiceManager, FrameWorkControllerInstance, result.FullFactoryRestoreSide, ConnectionWindowState.FactoryReset).ShowDialog();
					break;
			}
		}

		/// <summary>
		/// The control panel's hidden mute: each connected instrument's mute turned over.
		/// </summary>
		public void HandleHiddenMuteCommand()
		{
			foreach (ActiveProduct activeProduct in new[] { _Session.ActiveProductLeft, _Session.ActiveProductRight })
			{
				if (activeProduct != null && activeProduct.IsConnected)
				{
					activeProduct.Mute = !activeProduct.Mute;
				}
			}
		}

		/// <summary>
		/// In-situ asked for the instruments to be connected again.
		/// </summary>
		public void PromptForReconnect()
		{
			ConnectionResult result = ShowConnectionDialog(ConnectionWindowState.Connect);
			ReconnectSelectionCompleted?.Invoke(this, EventArgs.Empty);
			HandleConnectionResults(result);
		}

		/// <summary>
		/// The feedback (DFS) calibration, through the connection dialog's calibration flow.
		/// </summary>
		public void PerformCalibration()
		{
			HandleConnectionResults(ShowConnectionDialog(ConnectionWindowState.DfsCalibration));
		}

		/// <summary>
		/// A connection lost while a dialog without its own controller is open: the dialog closes
		/// and the connection dialog takes the lost connection.
		/// </summary>
		public void HandleDisconnectEvent(Window dialog)
		{
			dialog.Close();
			ConnectionResult result = ShowConnectionDialog(ConnectionWindowState.LostConnection);
			ReconnectSelectionCompleted?.Invoke(this, EventArgs.Empty);
			HandleConnectionResults(result);
		}

		private void WatchHost()
		{
			if (_Host != null)
			{
				_Host.HostClosing -= OnHostClosing;
			}
			_Host = _Session.Host;
			if (_Host != null)
			{
				_Host.HostClosing += OnHostClosing;
			}
		}

		/// <summary>
		/// The host closing closes the program, unasked.
		/// </summary>
		private void OnHostClosing(object sender, EventArgs e)
		{
			HostLost = true;
			ThreadManager.MainThread.BeginInvoke((Action)(() => Application.Current.MainWindow.Close()));
		}
	}
}

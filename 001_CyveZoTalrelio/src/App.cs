using System;
using System.Linq;
using System.Windows;
using CyveZo.Fuse.Common;
using CyveZo.Fuse.Config;
using CyveZo.Fuse.DeviceManager.UI.Views;
using CyveZo.Fuse.Domain;
using CyveZo.Fuse.FrameWorkController;
using CyveZo.Fuse.Support;
using CyveZo.Fuse.UI.CustomControls;

namespace CyveZo.Talrelio
{
	/// <summary>
	/// The Talrelio program's start: <c>CyveZo.Talrelio.exe ["-noah;PatientID=..;Connect|Simulate;Products=;Left=..;Right=..;..."]</c>.
	/// Started by the fitting program with its products argument, the window opens the fitting pages
	/// (the Noah launch); started with none, it opens the smart launcher's page.
	/// </summary>
	public class App : Application
	{
		public static LaunchMethodEnum LaunchMethod { get; set; }

		public static MainPage MainPage { get; set; }

		public static MenuCommands Commands { get; private set; }

		public static TalrelioMenuViewModel MenuViewModel { get; private set; }

		[STAThread]
		public static void Main(string[] args)
		{
			Logger.Initialize("Talrelio");
			// ConfigMan's settings name their data folders relative to the program's folder.
			System.Environment.CurrentDirectory = AppDomain.CurrentDomain.BaseDirectory;
			LaunchMethod = GetLaunchMethod(args);
			App app = new App();
			app.Properties["MainWindowTitle"] = ConfigMan.Instance.GetAppPreference("ProcessName");
			// The stand-alone page (SAContainerPage) finds its brushes, styles and images among the application's resources.
			app.Resources.MergedDictionaries.Add((ResourceDictionary)LoadComponent(new Uri("/CyveZo.Talrelio;component/src/StandaloneResources.xaml", UriKind.Relative)));
			// The controller asks its questions through the message boxes and saves through the save dialog; the window session
			// and the menus work through it.
			FrameWorkController.GeneralMessageHandler = (message, caption, buttons, image, defaultButton) => MessageBoxDialog.ShowGeneralMessage(message, caption, buttons, image, defaultButton: defaultButton);
			FrameWorkController.DeviceMessageHandler = (message, caption, buttons, state) => MessageBoxDialog.ShowDeviceMessage(message, caption, buttons, state);
			FrameWorkController.SaveDialogHandler = (controller, options) =>
			{
				SaveDialog saveDialog = new SaveDialog(controller, Session.Instance, ConfigMan.Instance.StrServiceManager, options);
				saveDialog.ShowDialog();
				return saveDialog.ConnectionWindowResult;
			};
			Session.Instance.Host = WinSession.CreateHost(args);
			Session.Instance.Host.OpenHost();
			WinSession.Instance.FrameWorkControllerInstance = new FrameWorkController(Session.Instance);
			Commands = new MenuCommands();
			MenuViewModel = new TalrelioMenuViewModel(Session.Instance, ConfigMan.Instance, Commands);
			app.Run(new TalrelioWin());
		}

		/// <summary>
		/// The fitting program passes its products argument (TalrelioWin reads it again); without one
		/// the program was started on its own.
		/// </summary>
		public static LaunchMethodEnum GetLaunchMethod(string[] args)
		{
			return args.Any((string x) => x.ToLower().Contains("products")) ? LaunchMethodEnum.Noah : LaunchMethodEnum.Standalone;
		}
	}
}

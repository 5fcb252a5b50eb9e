/*
 * Navigation node that prepares the wireless wizard window and corrects the selection after a
 * wireless dialog closes. Before the wizard shows, the node picks the opening tab and points the
 * page children under MyPreferences and Showroom at the wizard as their container. It then
 * registers the wizard as the session's wizard view, disposing any earlier one. When a dialog
 * closes with no product active on either side, a selection of MyPreferences or Showroom is moved
 * to DeviceConnection. Release disposes and clears the registered wizard.
 */
using System;
using System.Windows;
using Common = CyveZo.Fuse.Common;
using Controls = System.Windows.Controls;
using CustomControls = CyveZo.Fuse.UI.CustomControls;
using CyveZo.Fuse.UI.Support;
using CyveZo.Fuse.UI;
using CyveZo.Fuse.Domain;

namespace CyveZo.Talrelio
{
	public class WirelessNavObject : TalrelioNavObject
	{

		public WirelessNavObject(Common.ObjectName name, Object destination, TalrelioNavObject parent, Controls.ContentControl container)
			: base(name, destination, parent, container)
		{
		}
		/// <summary>
		/// Always returns true and never consults the base class; with no navigation root, nothing
		/// is prepared.
		/// </summary>
		protected override bool OnShowWindow(Window window, NavigationObject selectedChild)
		{
			TalrelioNavObject navObject = WinSession.Instance.NavigationRoot;

			// individual rules for each form launched
			if (navObject == null)
			{
				return true;
			}
			CustomControls.WirelessWizardWin wWizard = window as CustomControls.WirelessWizardWin;
			if (wWizard != null)
			{
				// selectedChild must be non-null whenever the window is the wizard.
				if (selectedChild.NavigationID == Common.NavigationIDs.WirelessHearingAid)
				{
					wWizard.TabName = CustomControls.WirelessNavigation.BluetoothSmartDevices;
				}
				else if (selectedChild.NavigationID == Common.NavigationIDs.WirelessCallano)
				{
					wWizard.TabName = CustomControls.WirelessNavigation.Accessories;
				}
				else
				{
					// Anything other than the hearing-aid entry opens the callano tab.
					wWizard.TabName = CustomControls.WirelessNavigation.Accessories;
				}
				//Set User Preferences Navigation Object container to the Wizard
				NavigationObject userPref = navObject.Children.FindNavigationObject(Common.NavigationIDs.MyPreferences);
				if (userPref != null)
				{
					NavigationObject userPos = userPref.Children.FindNavigationObject(Common.NavigationType.NavPage);
					if (userPos != null)
					{
						// Only the direct children of the NavPage node are rehosted, not deeper
						// descendants.
						foreach (NavigationObject child in userPos.Children)
						{
							child.Container = wWizard;
						}
					}
				}
				//Set Showroom Navigation Object container to the Wizard
				NavigationObject showRoom = navObject.Children.FindNavigationObject(Common.NavigationIDs.Showroom);
				if (showRoom != null)
				{
					NavigationObject showPos = showRoom.Children.FindNavigationObject(Common.NavigationType.NavPage);
					if (showPos != null)
					{
						foreach(NavigationObject child in showPos.Children)
						{
							child.Container = wWizard;
						}
					}
				}

				if (WinSession.Instance.WirelessWizardView != null)
				{
					// Only one wizard view is kept on the session; the earlier one is disposed
					// before the new one replaces it.
					IDisposable display = WinSession.Instance.WirelessWizardView as IDisposable;
					if (display != null)
					{
						display.Dispose();
					}
				}
				WinSession.Instance.WirelessWizardView = wWizard;
				// With the main window as owner, WPF keeps the wizard above it and closes it when
				// the main window closes.
				wWizard.Owner = System.Windows.Application.Current.MainWindow;
			}

			return true;
		}

		protected override void OnDialogClosed(Window window, NavigationObject selectedChild)
		{
			TalrelioNavObject navObject = WinSession.Instance.NavigationRoot;

			// individual rules for each form closed
			if (navObject == null)
			{
				return;
			}
			// Both sides must lack an active product; one connected side leaves the selection
			// unchanged.
			if (Session.Instance.ActiveProductRight == null  && Session.Instance.ActiveProductLeft == null)
			{
				// The root's SelectedChild must be non-null here.
				Common.NavigationIDs id = navObject.SelectedChild.NavigationID;
				if (Common.NavigationIDs.MyPreferences == id || Common.NavigationIDs.Showroom == id)
				{
					NavigationObject devConnect = navObject.Children.FindNavigationObject(Common.NavigationIDs.DeviceConnection);
					if (devConnect != null && devConnect.Parent != null)
					{
						//Make DeviceConnection the selected Item if the user does not connect to a
						//supported device.
						devConnect.Parent.Children.SelectNavigationObject(devConnect.ID);
					}
				}
			}
		}

		protected override void ReleaseManagedResources()
		{
			base.ReleaseManagedResources();

			if (WinSession.Instance.WirelessWizardView != null)
			{
				IDisposable display = WinSession.Instance.WirelessWizardView as IDisposable;
				if (display != null)
				{
					display.Dispose();
				}
				WinSession.Instance.WirelessWizardView = null;
			}
		}

	}
}

/*
 * Navigation node for measurement modules that guards the InSitu dialog and acts on what the user
 * asked for when it closes. Opening the dialog is refused while the shared
 * InSituManager.InSituInProgress flag is set or no devices are connected; otherwise the flag is
 * set. On close, the programs are restarted. The save, reconnect, apply-to-fitting, auto fit and
 * initial fit requests are then handled in that order. The flag is cleared in a finally block, or
 * on release.
 */
using System.Windows;
using Hosts = CyveZo.Fuse.Hosts;
using CustomControls = CyveZo.Fuse.UI.CustomControls;
using IO = System.IO;
using Globalization = System.Threading;
using CyveZo.Fuse.Common;
using CyveZo.Fuse.UI.Support;
using CyveZo.Fuse.InSitu;
using CyveZo.Fuse.Domain;
using System.Threading;

namespace CyveZo.Talrelio
{
	public class MeasureMentModulesNavObject : TalrelioNavObject
	{
		public MeasureMentModulesNavObject() : base() { }
		public MeasureMentModulesNavObject(ObjectName name, object destination, TalrelioNavObject parent, System.Windows.Controls.ContentControl container) : base (name, destination, parent, container) { }

		/// <summary>
		/// For an InSitu dialog the base class is not consulted, and returning false cancels the
		/// launch.
		/// </summary>
		protected override bool OnShowWindow(Window window, NavigationObject selectedChild)
		{
			// individual rules for each form launched
            if (window is InSituDialog)
            {
                if (InSituManager.InSituInProgress)
                {
                    return false; // someone forgot to get out of InSitu. we shouldn't be here
                }

                if (!InSituManager.DevicesAreConnected())
                {
                    InSituManager.WarnNotConnected();
                    return false; // Indicate that pressing the InSitu button should result in nothing. Not even a Waitcursor
                }

                // Set before the dialog opens; OnDialogClosed clears it again.
                InSituManager.InSituInProgress = true;
                return true;
            }

            return base.OnShowWindow(window, selectedChild); // default is to allow all moudles to show
		}

		protected override void OnDialogClosed(Window window, NavigationObject selectedChild)
		{
			base.OnDialogClosed(window, selectedChild);
			
			// handle InSitu save requests
			InSituDialog insituWindow = window as InSituDialog;
			if (insituWindow != null)
			{
				try
				{
					// Get hold of references to the saved curves before the programs are restarted
					var savedLeftAC = insituWindow.LeftSavedACCurve;
					var savedRightAC = insituWindow.RightSavedACCurve;
					var savedLeftUCL = insituWindow.LeftSavedUCLCurve;
					var savedRightUCL = insituWindow.RightSavedUCLCurve;

					// The restart runs under a wait cursor that is restored when the using block
					// disposes it.
					using (new OverrideCursor(System.Windows.Input.Cursors.Wait))
					{
						InSituManager.ReStartPrograms();

					}

					if (insituWindow.SaveRequested)
					{
						if (InSituManager.DevicesNeedCleaning(savedRightAC, savedLeftAC, savedRightUCL, savedLeftUCL))
						{
							InSituManager.ShowCleaningMessage();
						}

						// Cleaning is checked before masking, and a forced close skips only the
						// masking message; the curves are still saved.
						if (!insituWindow.WasForcedClosed && InSituManager.IsMaskingNeeded(savedLeftAC, savedRightAC))
						{
							InSituManager.ShowMaskingMessage();
						}

						InSituManager.SaveInSituCurves(savedLeftAC, savedRightAC, savedLeftUCL, savedRightUCL);
					}

					if (insituWindow.ReConnectRequested)
					{
						WinSession.Instance.PromptForReconnect();
					}

					if (insituWindow.ApplyToFittingRequested)
					{
						InSituManager.ApplyToFitting();
					}

					if (insituWindow.AutoFitRequested)
					{
						// Posting queues the navigation and express fit to run after this close
						// handler returns; Current must be non-null, as it is on a WPF UI thread.
						Globalization.SynchronizationContext context = Globalization.SynchronizationContext.Current;

						context.Post(delegate
						{
							WinSession.Instance.Navigate(NavigationIDs.EnvironmentsExpressFit);
							WinSession.Instance.PerformExpressFit(true);
						}, null);
					}

					if (insituWindow.InitialFitRequested)
					{
						// The left and right checks on the chosen side feed the refit message,
						// which is shown before the initial fit is queued.
						var sideToPerformInitialFit = insituWindow.SideToShowWarning;

						var isModuleHasError = sideToPerformInitialFit.ContainsSide(EarSide.LEFT_EAR);
						var isModuleSucceed = sideToPerformInitialFit.ContainsSide(EarSide.RIGHT_EAR);

						insituWindow.ShowRefitMessage(isModuleHasError, isModuleSucceed);

						Globalization.SynchronizationContext context = Globalization.SynchronizationContext.Current;
						context.Post(delegate
						{
							WinSession.Instance.PerformInitialFit(sideToPerformInitialFit);
						}, null);
					}
				}
				finally
				{
					// Runs even if a step above throws, so a failed close does not leave the next
					// InSitu launch blocked.
					InSituManager.InSituInProgress = false;
				}
			}

		}

		protected override void ReleaseManagedResources()
		{
			base.ReleaseManagedResources();

			// in case of epig faults while the InSitu Is up, we need to release the flag...
			InSituManager.InSituInProgress = false;
		}
	}
}

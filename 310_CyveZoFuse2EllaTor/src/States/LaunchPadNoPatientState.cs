/*
 * Shows the main web shell when no patient is loaded and then waits. On activation it navigates
 * the shell region, brings the main window to the front once per context and raises the context's
 * ready event. An external action then moves the state machine on to patient database selection.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using Prism.Regions;
using CyveZo.Fuse2.StateMachineCore;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse3.Logging.Interfaces;
using CyveZo.Fuse3.Theme.WPF.Controls;

namespace CyveZo.Fuse2.EllaTor.States
{
    public class LaunchPadNoPatientState : SystemState
    {
        private const string MainWebShell = "MainWebShell";
        private readonly IRegionManager _RegionManager;

        public LaunchPadNoPatientState(ISystemContext context, ICyveZoLogger logger, IRegionManager regionManager):base(context,logger)
        {
            _RegionManager = regionManager;
        }

        protected override SortedSet<Transition> BuildTransitions()
        {
            var transitions = new SortedSet<Transition>();
            transitions.Add(new Transition(1)
                { Condition = Transition.Always, State = typeof(PatientDatabaseSelectionState), TrailLog = "Launch Pad" });
            return transitions;
        }

        protected override async Task HandleStateActivation()
        {
            await base.HandleStateActivation().ConfigureAwait(false);
            // The HostExitWithoutPatient parameter is passed to the shell as the Reload navigation
            // parameter.
            var reload = Context.Parameters["HostExitWithoutPatient"].GetValueAs<bool>();
            _RegionManager.NavigateTo(MainWebShell)
                .In("ShellContent", new NavigationParameters() { { "Reload", reload } });

            // The flag is created as false on the first visit so that the indexer below finds it.
            if (!Context.Parameters.Has("HasBeenBroughtToFront"))
            {
                Context.Parameters.Add("HasBeenBroughtToFront", false);
            }

            var isBroughtToFront = Context.Parameters["HasBeenBroughtToFront"].GetValueAs<bool>();

            if (!isBroughtToFront)
            {
                // Runs on the UI thread at Send priority. Because it is awaited, the ready event
                // is raised only after the window work finishes.
                await Application.Current.Dispatcher.BeginInvoke(() =>
                {

                    if (Application.Current.MainWindow is FlatWindow flatWindow )
                    {
                        if (flatWindow.DataContext is IBaseViewModel baseViewModel)
                        {
                            baseViewModel.IsLoading = baseViewModel.IsLoadingAsync = false;
                        }
                        flatWindow.BringToFront();
                        // The flag is set only when the main window is a FlatWindow. Otherwise it
                        // stays false and the next activation tries again.
                        Context.Parameters["HasBeenBroughtToFront"].Value = true;
                    }
                }, System.Windows.Threading.DispatcherPriority.Send);
            }
                
            Context.RaiseReadyEvent();
        }

        protected override async Task OnExternalActionPerformed(ParameterCollection parameters)
        {
            await base.OnExternalActionPerformed(parameters);

            // Any external action leads to the single transition, which goes to
            // PatientDatabaseSelectionState.
            await this.PerformCurrentActiveTransition();
        }
    }
}

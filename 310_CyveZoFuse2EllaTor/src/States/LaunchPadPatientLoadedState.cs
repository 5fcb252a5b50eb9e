/*
 * Activates the patient-loaded state. Unless the context marks the launch as having no patient, it
 * posts a main-thread action that brings a FlatWindow main window to the front and clears its view
 * model's loading flags. It then asks the web page to show SessionHome, optionally reloading from
 * the host, and publishes PatientLoadedEvent. When FetchRfusMarket holds a market, it also
 * publishes RfuCheck with it. Context.Parameters carries the flags in and out:
 * ShouldReloadFromHost and FetchRfusMarket are consumed here, and HasBeenBroughtToFront is
 * recorded.
 */
using Prism.Events;
using Prism.Regions;
using CyveZo.Fuse2.StateMachineCore;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse2.UICommon.Interfaces;
using CyveZo.Fuse3.Logging.Interfaces;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using CyveZo.Fuse3.Theme.WPF.Controls;

namespace CyveZo.Fuse2.EllaTor.States
{
    public class LaunchPadPatientLoadedState : SystemState
    {
        private const string MainWebShell = "MainWebShell";

        private readonly IEventAggregator _EventAggregator;
        private readonly IRegionManager _RegionManager;
        private readonly IWebpageActionRequest _WebActionRequest;

        public LaunchPadPatientLoadedState(ISystemContext context, ICyveZoLogger logger, IEventAggregator eventAggregator,
            IRegionManager regionManager, IWebpageActionRequest webActionRequest) : base(context, logger)
        {
            _EventAggregator = eventAggregator;
            _RegionManager = regionManager;
            _WebActionRequest = webActionRequest;
        }

        protected override SortedSet<Transition> BuildTransitions()
        {
            return null;
        }

        protected override async Task HandleStateActivation()
        {
            await base.HandleStateActivation().ConfigureAwait(false);

            bool isNoPatientLaunch = Context.Parameters["IsNoPatientLaunch"].GetValueAs<bool>();
            if (!isNoPatientLaunch)
            {
                // The key is created with false so that the posted action can set its Value
                // without adding it.
                if (!Context.Parameters.Has("HasBeenBroughtToFront"))
                {
                    Context.Parameters.Add("HasBeenBroughtToFront", false);
                }

                var isAlreadyBroughtFront = Context.Parameters["HasBeenBroughtToFront"].GetValueAs<bool>();
                // BeginInvoke at Send priority is not awaited, so the web navigation and events
                // below may run before the window comes to the front.
                Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Send, (System.Action)(() =>
                {
                    // If the main window is not a FlatWindow, nothing happens and
                    // HasBeenBroughtToFront keeps its earlier value.
                    if (Application.Current.MainWindow is FlatWindow win)
                    {
                        win.BringToFront();
                        Context.Parameters["HasBeenBroughtToFront"].Value = true;
                        if (win.DataContext is IBaseViewModel viewModel)
                        {
                            viewModel.IsLoading = false;
                            viewModel.IsLoadingAsync = false;
                        }
                    }
                }));
            }

            // This checks presence, not value: an IsNoPatientLaunch key holding false still skips
            // the SessionHome navigation, while the block above does run.
            if (!Context.Parameters.Has("IsNoPatientLaunch"))
            {
                _WebActionRequest.NavigateTo(WebNavigation.SessionHome,
                    Context.Parameters["ShouldReloadFromHost"].GetValueAs<bool>());
            }

            // The flag is removed after use, so a later activation reloads only when it is set
            // again.
            Context.Parameters.Remove("ShouldReloadFromHost");

            _EventAggregator.GetEvent<PatientLoadedEvent>().Publish();
            PublishRFUs();
        }

        private void PublishRFUs()
        {
            var fetchRfuMarket = Context.Parameters["FetchRfusMarket"].GetValueAs<string>(); 
            if (!string.IsNullOrWhiteSpace(fetchRfuMarket))
            {
                // The key is removed before publishing, so a later activation publishes RfuCheck
                // again only if a new market is set. A blank or missing value publishes nothing.
                Context.Parameters.RemoveThese("FetchRfusMarket");

                _EventAggregator?.GetEvent<RfuCheck>()?.Publish(fetchRfuMarket);
            }
        }
    }
}

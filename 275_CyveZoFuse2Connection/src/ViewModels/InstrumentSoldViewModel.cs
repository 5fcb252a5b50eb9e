/*
 * Exposes a bindable flag for whether a sold button is available, plus a SoldCommand bound to
 * OnSoldRequested. Initialize runs once, guarded by IsInitialized: it registers the string IDs,
 * runs the subscription hook, calls Refresh and marks the model initialized. Dispose calls the
 * base disposal and then the unsubscription hook.
 */
using System.Windows.Input;
using Prism.Commands;
using Prism.Events;
using CyveZo.Fuse2.Connection.ViewModels.Interfaces;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse3.Presentation;
using CyveZo.Fuse3.Presentation.Interfaces;
using CyveZo.Fuse3.Shared.Common;
using CyveZo.XPlatform.Common;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;

namespace CyveZo.Fuse2.Connection.ViewModels
{
    public class InstrumentSoldViewModel : BaseViewModel, IInstrumentSoldViewModel
    {
        private readonly IEventAggregator _EventAggregator;
        private readonly IFittingAPISessionPropertiesHandler _SessionHandler;
        private bool _IsSoldButtonAvailable;

        public bool IsSoldButtonAvailable
        {
            get => _IsSoldButtonAvailable;
            set => SetProperty(ref _IsSoldButtonAvailable, value);
        }

        /// <summary>
        /// String-service IDs registered through AddStrings during Initialize.
        /// </summary>
        private static class RunTimeStrings
        {
            public const string Sold = "10320";
            public const string SoldToolTip = "10321";
        }

        public ICommand SoldCommand { get; }

        public InstrumentSoldViewModel(IStringServiceManager stringService, IFittingAPISessionPropertiesHandler sessionHandler, IEventAggregator eventAggregator)
            : base(stringService)
        {
            _SessionHandler = sessionHandler;
            _EventAggregator = eventAggregator;
            // The command is created in the constructor, so it can be bound before Initialize
            // runs.
            SoldCommand = new DelegateCommand(OnSoldRequested);
        }

        public override void Initialize()
        {
            // Repeat calls after the first successful Initialize are no-ops.
            if (!IsInitialized)
            {
                base.Initialize();
                AddStrings(typeof(RunTimeStrings));
                SubscribeToEvents();
                Refresh();
                IsInitialized = true;
            }
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            UnsubscribeToEvents();
        }

        private void Refresh()
        {
        }

        private void SubscribeToEvents()
        {
        }

        private void UnsubscribeToEvents()
        {
        }
           
        private void OnSoldRequested()
        {
        }
    }
}

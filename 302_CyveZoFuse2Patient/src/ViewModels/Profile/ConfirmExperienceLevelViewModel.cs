/*
 * Confirms a change of the patient's experience level: OK asks the programs handler to recalculate
 * for the new level, and any other way of closing puts the original level back. The dialog context
 * is expected to be a ConfirmRecalculateExperienceLevelDialogContext, and it carries both the
 * original and the new value. IsOK records whether OK ran, and Dispose uses it to decide whether
 * to roll back. Initialize subscribes to connection-status changes and Dispose unsubscribes. A
 * connection change closes the dialog, which is then undone like a cancel.
 */
using Prism.Commands;
using Prism.Events;
using Prism.Regions;
using Prism.Services.Dialogs;
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.Fuse2.Patient.Models;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse3.Dialogs.Interfaces;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.Fuse3.Logging.Interfaces;
using CyveZo.XPlatform.Common;
using System.Threading.Tasks;
using System.Windows.Input;

namespace CyveZo.Fuse2.Patient.ViewModels.Profile
{
    public class ConfirmExperienceLevelViewModel : BaseViewModel
    {
		#region String ids
		private static class RuntimeStrings
        {
            public const string PatientExperiencevelInformation = "3292";
            public const string RecalculateGainsAndTargets = "3294";
            public const string RecalculateTargetsOnly = "3295";
            public const string Ok = "7668";
            public const string Cancel = "2190";
        }
        #endregion


        private readonly IRegionManager _RegionManager;
        private readonly IFittingAPIProgramsHandler _ProgramsHandler;
        private readonly IFittingAPISessionPropertiesHandler _SessionHandler;
        private readonly ICyveZoLogger _Logger;
        private readonly IEventAggregator _EventAggregator;

        /// <summary>
        /// Starts true and is sent unchanged as the second argument of ReCalculateExperienceLevel.
        /// </summary>
        private bool _RecalculateGainsAndTargets = true;

        /// <summary>
        /// Only OnOk sets this, and it does so before the recalculation starts. While it stays
        /// false, Dispose reverts the patient's experience level.
        /// </summary>
        private bool IsOK = false;

        public bool RecalculateGainsTargets
        {
            get
            {
                return _RecalculateGainsAndTargets;
            }
            set
            {
                SetProperty(ref _RecalculateGainsAndTargets, value);
            }
        }


        public ConfirmExperienceLevelViewModel(IStringServiceManager stringServiceManager, ICyveZoDialogService cyvezoDialogService, IRegionManager regionManager, IFittingAPIProgramsHandler programsHandler, ICyveZoLogger logger, IFittingAPISessionPropertiesHandler sessionHandler, IEventAggregator eventsAggregator)
            : base(stringServiceManager, cyvezoDialogService)
        {
            _RegionManager = regionManager;
            _ProgramsHandler = programsHandler;
            _Logger = logger;
            _SessionHandler = sessionHandler;
            _EventAggregator = eventsAggregator;

            OkCommand = new DelegateCommand(() => OnOk().Await());
            CancelCommand = new DelegateCommand(() => OnCancel().Await());
        }

        public ICommand CancelCommand { get; }

        public ICommand OkCommand { get; }

        public override void Initialize()
        {
            base.Initialize();
            AddStrings(typeof(RuntimeStrings));
            _EventAggregator.GetEvent<ConnectionStatusChangedEvent>()?.Subscribe(OnConnectionStatusChanged);
        }

        public override void Dispose()
        {
            base.Dispose();

            // Any close that did not go through OK, including Cancel and a connection change,
            // restores the original level.
            if (!IsOK)
                OnCancelClose();
            _EventAggregator.GetEvent<ConnectionStatusChangedEvent>()?.Unsubscribe(OnConnectionStatusChanged);
        }

        private void OnConnectionStatusChanged(EarSide obj)
        {
            // The ear side is ignored, so a status change on any side closes the dialog without
            // recalculating. IsOK stays false, so Dispose then restores the original level.
            RaiseRequestClose().Await();
        }

        private void OnCancelClose()
        {
            // Does nothing when the context is of another type or no patient is loaded. Otherwise
            // both the patient and the context are set back to OriginalValue.
            if (DialogContext is ConfirmRecalculateExperienceLevelDialogContext dialogContext)
            {
                if (_SessionHandler?.Patient != null)
                {
                    _SessionHandler.Patient.ExperienceLevel = dialogContext.OriginalValue;
                    dialogContext.ReturnToOriginalValue(dialogContext.OriginalValue);
                }
            }
        }

        private Task OnCancel()
        {
            return RaiseRequestClose();
        }

        private async Task OnOk()
        {
            // Set first so that Dispose, which can run once the dialog closes, does not roll back
            // the level the recalculation is based on.
            IsOK = true;
            await Recalculate().ConfigureAwait(false);
            await RaiseRequestClose();
        }


        private async Task Recalculate()
        {
            // Without the expected context there is no new value to apply, so nothing is
            // recalculated and OnOk still closes the dialog.
            if ((DialogContext is ConfirmRecalculateExperienceLevelDialogContext dialogContext) == false)                
                return;

            var result= await _ProgramsHandler.ReCalculateExperienceLevel(dialogContext.NewValue, RecalculateGainsTargets, false).ConfigureAwait(true);
            // A failed recalculation is only logged. The dialog still closes, and because IsOK is
            // already true, no rollback happens.
            if (!result)
            {
                _Logger.Log("Couldn`t recalculate experience level");
            }
        }

    }
}

/*
 * Submits patient consent that was downloaded from the cloud but not yet submitted, then lets the
 * save state machine continue. OnNavigatedTo captures the state machine context from the "Context"
 * navigation parameter, and InitializeAsync relies on it afterwards. The cached consent is used
 * only when its cloud status is Downloaded. It is sent through the patient consent services with
 * the patient's cloud id, the session patient and both instrument models. On a non-empty result
 * the session patient's cloud fields are refreshed and UserConsentedEvent is published. Errors are
 * logged rather than thrown, and the context is always told the action was performed.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Threading.Tasks;
using Prism.Events;
using Prism.Regions;
using CyveZo.Fuse2.Config;
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.Fuse2.StateMachineCore;
using CyveZo.Fuse2.StatemachinePresentation.ViewModels;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse3.Component;
using CyveZo.Fuse3.Component.Interfaces;
using CyveZo.Fuse3.Configuration.Interfaces;
using CyveZo.Fuse3.Dialogs.Interfaces;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.Fuse3.Logging.Interfaces;
using CyveZo.Fuse3.Presentation;
using CyveZo.Fuse3.Presentation.Interfaces;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.Helpers;
using CyveZo.Fuse2.RemoteFineTuning;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse3.Shared.Common;
using CyveZo.XPlatform.CloudCommonData;
using CyveZo.XPlatform.CloudCommonData.Models;
using CyveZo.XPlatform.CloudAgentDesktop.Models;
using CyveZo.XPlatform.Logging.Interfaces;
using CyveZo.Fuse2.Save.ViewModels.Interfaces;

namespace CyveZo.Fuse2.Save.ViewModels
{
    /// <summary>
    /// View model for the Submit consent dialog
    /// </summary>
    public class SubmitConsentViewModel : FullScreenViewModel, ISubmitConsentViewModel
    {
        #region Fields
        private readonly IFittingAPISessionPropertiesHandler _SessionHandler;
        private readonly IStatemachinePresentationFactory _PresentationFactory;
        private readonly IAuthenticationServices _AuthenticationService;
        private readonly ICyveZoLogger _Logger;
        private readonly IEventAggregator _EventAggregator;
        /// <summary>
        /// Performs the actual consent submission, called with the patient's existing cloud id.
        /// </summary>
        private readonly IPatientConsentServices _PatientConsentServices;

        private readonly string _Language;
        /// <summary>
        /// Assigned in OnNavigatedTo and dereferenced in InitializeAsync, so navigation must happen
        /// first.
        /// </summary>
        private IFuseContext _Context;
        private bool _IsConsentSkipped;
        private ConsentResultModel _ConsentResultModel;
        #endregion Fields

        #region Construction and Destruction

        /// <summary>
        /// Initializes a new instance of the <see cref="SubmitConsentViewModel"/> class.
        /// </summary>
        /// <param name="stringService">The string service.</param>
        /// <param name="cyvezoDialogService">The cyvezo dialog service.</param>
        /// <param name="screenLayout">The screen layout.</param>
        /// <param name="sessionHandler">The fitting API session properties handler.</param>
        /// <param name="presentationFactory">The presentation factory.</param>
        /// <param name="logger">The logger.</param>
        /// <param name="authenticationServices">The authentication services.</param>
        /// <param name="eventAggregator">The event aggregator.</param>
        public SubmitConsentViewModel(IStringServiceManager stringService,
                                        ICyveZoDialogService cyvezoDialogService,
                                        IFullScreenLayout screenLayout,
                                        IFittingAPISessionPropertiesHandler sessionHandler,
                                        IStatemachinePresentationFactory presentationFactory,
                                        ICyveZoLogger logger,
                                        IAuthenticationServices authenticationServices,
                                        IEventAggregator eventAggregator,
                                        IPatientConsentServices patientConsentServices)
            : base(stringService, cyvezoDialogService, screenLayout)
        {
            _Language = stringService?.Language ?? string.Empty;
            _SessionHandler = sessionHandler;
            _PresentationFactory = presentationFactory;
            _AuthenticationService = authenticationServices;
            _Logger = logger;
            _EventAggregator = eventAggregator;
            _PatientConsentServices = patientConsentServices;
        }

        #endregion Construction and Destruction

        #region Method handling

        /// <inheritdoc/>
        public override async Task InitializeAsync()
        {
            await base.InitializeAsync();

            AddStrings(typeof(RuntimeStrings));
            // Submission fully finishes, whether it succeeds or its failure is logged, before the
            // context is notified.
            await SubmitConsentAsync();
            // Runs on every path, so the state machine advances whether or not anything was
            // submitted.
            await _Context.RaiseActionPerformed(null);
        }

        /// <inheritdoc/>
        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            _Context = navigationContext?.Parameters["Context"] as IFuseContext;
        }

        /// <inheritdoc/>
        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            return true;
        }

        /// <inheritdoc/>
        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
            // Not in use
        }

        private async Task SubmitConsentAsync()
        {
            try
            {
                string consentId = null;
                ConsentResultModel consent = _AuthenticationService.CachedConsent;
                // A null cached consent or any status other than Downloaded skips the submission
                // and leaves the session patient unchanged.
                if (consent != null && consent.CloudStatus == ConsentCloudStatus.Downloaded)
                {
                    _Logger.Log("Patient consent has been downloaded but not submitted. Calling _AuthenticationServices to update Patient information.", Category.ProcessStep);

                    HearingInstrumentDataModel modelRight = _SessionHandler.GetHearingInstrumentDataModel(EarSide.Right);
                    HearingInstrumentDataModel modelLeft = _SessionHandler.GetHearingInstrumentDataModel(EarSide.Left);

                    // The instrument models are passed right first, then left, together with the
                    // existing patient cloud id.
                    consentId = await _PatientConsentServices?.SubmitConsent(_SessionHandler.Patient.PatientCloudId, _SessionHandler.Patient, modelRight, modelLeft);

                    // A null or empty id leaves the session untouched and publishes no event.
                    if (!string.IsNullOrEmpty(consentId))
                    {
                        // The session is updated before publishing, so the patient already carries
                        // the new id when subscribers are notified.
                        UpdateSessionPatientData(consentId);
                        _EventAggregator.GetEvent<UserConsentedEvent>().Publish(true);
                    }

                    _Logger.Log("Back from _AuthenticationServices to submit consent with updated patient information.", Category.ProcessStep);
                }
            }
            catch (ServiceException ex)
            {
                // Neither catch rethrows, so InitializeAsync goes on to raise the action-performed
                // call after any failure.
                _Logger.LogXPlatformException(ex);
            }
            catch (Exception ex)
            {
                _Logger.LogException(ex);
            }
        }

        /// <summary>
        /// Update session patient information on PatientCloudId, CloudProductInfoLeft and CloudProductInfoRight
        /// </summary>
        /// <param name="patientId"></param>
        private void UpdateSessionPatientData(string patientId)
        {
            // With no session patient this does nothing.
            if (_SessionHandler.Patient != null)
            {
                // Marks the patient as no longer fresh, stores the returned id, and refreshes both
                // per-side product strings from the session.
                _SessionHandler.Patient.IsFreshCloudPatient = false;
                _SessionHandler.Patient.PatientCloudId = patientId;
                _SessionHandler.Patient.CloudProductInfoLeft = _SessionHandler.GetProductIdentificationString(EarSide.Left);
                _SessionHandler.Patient.CloudProductInfoRight = _SessionHandler.GetProductIdentificationString(EarSide.Right);
            }
        }

        /// <summary>
        /// string ids
        /// </summary>
        private static class RuntimeStrings
        {
            /// <summary>
            /// Waiting message string
            /// </summary>
            public const string WaitingMessage = "9815";
        }
        #endregion
    }
}

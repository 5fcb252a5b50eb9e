/*
 * Registers a patient in the cloud using consent that was cached before saving, then lets the save
 * state machine continue. OnNavigatedTo captures the state machine context from the "Context"
 * navigation parameter, and InitializeAsync later relies on it, so navigation must come first.
 * Submission happens only when the context carries "UserConsented" and the session patient has no
 * cloud id yet. In that case a patient model is built from session data, the store id from the
 * serialized token and both instrument models, and it is submitted. The returned id is written to
 * the session patient, and UserConsentedEvent is published when the id is non-empty. Whether or
 * not a submission happens or fails, the context is told the action was performed.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading.Tasks;
using DRANOZA.Fitting.Preferences;
using Prism.Events;
using Prism.Regions;
using CyveZo.Fuse2.Config;
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.Fuse2.Save.ViewModels.Interfaces;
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
using CyveZo.Fuse3.Theme;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.Helpers;
using CyveZo.Fuse2.RemoteFineTuning;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse3.Shared.Common;
using CyveZo.XPlatform.CloudCommonData;
using CyveZo.XPlatform.CloudCommonData.Models;
using CyveZo.XPlatform.CloudAgentDesktop.Models;
using CyveZo.XPlatform.Logging.Interfaces;

namespace CyveZo.Fuse2.Save.ViewModels
{
    /// <summary>
    /// View model for the Pre-consent dialog
    /// </summary>
    public class PreConsentSaveViewModel : FullScreenViewModel, IPreConsentSaveViewModel
    {
        #region Fields
        private readonly IFittingAPISessionPropertiesHandler _SessionHandler;
        private readonly IStatemachinePresentationFactory _PresentationFactory;
        private readonly IAuthenticationServices _AuthenticationService;
        private readonly ICyveZoLogger _Logger;
        private readonly IEventAggregator _EventAggregator;

        /// <summary>
        /// Captured once at construction and sent as LanguageCode. It is empty when the string
        /// service or its Language is null.
        /// </summary>
        private readonly string _Language;
        /// <summary>
        /// Assigned in OnNavigatedTo and dereferenced in InitializeAsync, so it must be set before
        /// initialization.
        /// </summary>
        private IFuseContext _Context;
        private bool _IsConsentSkipped;
        /// <summary>
        /// Filled from the authentication service's cached consent in InitializeAsync.
        /// SubmitConsentAsync reads its Consent and attaches the built patient model to it.
        /// </summary>
        private ConsentResultModel _ConsentResultModel;
        #endregion Fields

        #region Construction and Destruction

        /// <summary>
        /// Initializes a new instance of the <see cref="PreConsentSaveViewModel"/> class.
        /// </summary>
        /// <param name="stringService">The string service.</param>
        /// <param name="cyvezoDialogService">The cyvezo dialog service.</param>
        /// <param name="screenLayout">The screen layout.</param>
        /// <param name="sessionHandler">The fitting API session properties handler.</param>
        /// <param name="presentationFactory">The presentation factory.</param>
        /// <param name="logger">The logger.</param>
        /// <param name="authenticationServices">The authentication services.</param>
        /// <param name="eventAggregator">The event aggregator.</param>
        public PreConsentSaveViewModel(IStringServiceManager stringService,
                                ICyveZoDialogService cyvezoDialogService,
                                IFullScreenLayout screenLayout,
                                IFittingAPISessionPropertiesHandler sessionHandler,
                                IStatemachinePresentationFactory presentationFactory,
                                ICyveZoLogger logger,
                                IAuthenticationServices authenticationServices,
                                IEventAggregator eventAggregator)
            : base(stringService, cyvezoDialogService, screenLayout)
        {
            _Language = stringService?.Language ?? string.Empty;
            _SessionHandler = sessionHandler;
            _PresentationFactory = presentationFactory;
            _AuthenticationService = authenticationServices;
            _Logger = logger;
            _EventAggregator = eventAggregator;
        }

        #endregion Construction and Destruction

        #region Method handling

        /// <inheritdoc/>
        public override async Task InitializeAsync()
        {
            await base.InitializeAsync();

            AddStrings(typeof(RuntimeStrings));

            // Only the presence of the key matters here, not its value.
            if (_Context.Parameters.Has("UserConsented"))
            {
                // A patient that already carries a cloud id is not submitted again; only the final
                // action-performed call runs.
                if (_SessionHandler.Patient?.PatientCloudId == null)
                {
                    _ConsentResultModel = _AuthenticationService.CachedConsent;
                    _Logger.Log($"Consent type: {_ConsentResultModel?.Consent?.ConsentType}", Category.Information);

                    await SubmitConsentAsync();
                }
            }

            // Reached on every path, including a skipped or failed submission, so the state
            // machine always moves on.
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

        /// <summary>
        /// Returns the consent id from the service. It returns null when there is no cached consent
        /// or when an exception is thrown before the service call returns.
        /// </summary>
        private async Task<string> SubmitConsentAsync()
        {
            string consentId = null;

            try
            {
                if (_ConsentResultModel?.Consent != null)
                {
                    _Logger.Log("Calling _AuthenticationServices to register Patient for pre-consented devices", Category.ProcessStep);

                    var modelRight = _SessionHandler.GetHearingInstrumentDataModel(EarSide.Right);
                    var modelLeft = _SessionHandler.GetHearingInstrumentDataModel(EarSide.Left);

                    // The store id is null when the token is null.
                    var storeId = (await _AuthenticationService.GetSerializedToken())?.StoreId;
                    var model = CreateConsentPatientModel(storeId, modelLeft, modelRight);
                    _ConsentResultModel.PatientModel = model;

                    // ConfigureAwait(true) resumes on the captured context, so the patient update
                    // and the event publish run there.
                    consentId = await _AuthenticationService.SubmitPatientConsent(model).ConfigureAwait(true);
                    // Receives whatever the service returned, including null or empty; only the
                    // event below depends on the id being non-empty.
                    _SessionHandler.Patient.PatientCloudId = consentId;

                    if (!string.IsNullOrEmpty(consentId))
                    {
                        _EventAggregator.GetEvent<UserConsentedEvent>().Publish(true);
                    }

                    _Logger.Log("Back from _AuthenticationServices to register Patient with consentId:" + consentId, Category.ProcessStep);
                }
            }
            catch (ServiceException ex)
            {
                // Neither catch rethrows, so the caller continues; consentId keeps whatever value
                // it had when the exception occurred.
                _Logger.LogXPlatformException(ex);
            }
            catch (Exception ex)
            {
                _Logger.LogException(ex);
            }

            return consentId;
        }

        /// <summary>
        /// The pre consent save dialog
        /// Creates a patient model with only details that can be collected when 
        /// specified in the consent form.
        /// If a field is not there PatientId is null as its filled by Cloud
        /// </summary>
        /// <param name="storeId">The store identifier.</param>
        /// <param name="modelLeft">The model left.</param>
        /// <param name="modelRight">The model right.</param>
        /// <returns></returns>
        private PatientModel CreateConsentPatientModel(string storeId, HearingInstrumentDataModel modelLeft, HearingInstrumentDataModel modelRight)
        {
            // Only the always-shared fields are filled here. PatientID is left null for the cloud
            // to assign, and HearingInstruments lists left before right.
            var model = new PatientModel()
            {
                PatientID = null,
                FirstName = _SessionHandler.Patient.FirstName,
                LastName = _SessionHandler.Patient.LastName,
                LanguageCode = _Language,
                Email = _SessionHandler.Patient.Email,
                StoreID = storeId,
                Consent = _ConsentResultModel.Consent,
                HearingInstruments = new List<HearingInstrumentDataModel>() { modelLeft, modelRight }
            };

            // The optional fields are filled only when OptionalConsents contains bool.TrueString
            // ("True"). A null OptionalConsents counts as not granted, through the null-coalescing
            // false.
            if (_ConsentResultModel.Consent.OptionalConsents?.Contains(bool.TrueString) ?? false)
            {
                if (_SessionHandler.Patient.BirthDate.HasValue)
                {
                    try
                    {
                        // The stored ticks are reused with a zero offset, so the date is taken as
                        // UTC without conversion; for example, midnight on a birth date becomes
                        // midnight +00:00. Any exception leaves DateOfBirth at its default.
                        model.DateOfBirth = new DateTimeOffset(_SessionHandler.Patient.BirthDate.Value.Ticks, TimeSpan.Zero);
                    }
                    catch { }
                }

                // Negative maps to UnKnown, 0 to Male and any positive value to Female; for example
                // -1 gives UnKnown and 2 gives Female.
                model.Gender = _SessionHandler.Patient.Gender < 0 ? GenderType.UnKnown : (_SessionHandler.Patient.Gender == 0 ? GenderType.Male : GenderType.Female);

                // Word-recognition, SNR and experience values are copied per ear only under the
                // optional consent.
                model.WRNLeft = _SessionHandler.Patient.WRNLeft;
                model.WRNRight = _SessionHandler.Patient.WRNRight;

                model.SNRLeft = _SessionHandler.Patient.SNRLeft;
                model.SNRRight = _SessionHandler.Patient.SNRRight;

                model.UserExperienceLevel = _SessionHandler.Patient.ExperienceLevel;

            }

            return model;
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

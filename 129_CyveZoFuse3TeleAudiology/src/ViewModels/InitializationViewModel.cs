/*
 * Starts a tele-audiology session by gathering patient details and a handshake record, marking the
 * session active and handing that data to the state machine context. The constructor builds the
 * handshake from assembly and runtime versions and the handler's TSG setting. Initialize then
 * disables the start button and the Home menu, builds the patient's display name and picture,
 * flags the session as in progress and publishes the session event. Only after that publish is the
 * action raised with PatientName, PatientPicture and JALLERIXHandShakeInfo.
 */
using DRANOZA.Fitting.Preferences;
using Prism.Events;
using CyveZo.Fuse2.ContextClient;
using CyveZo.Fuse2.Domain.Interfaces;
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.Fuse2.StateMachineCore;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse3.Bindable.Interfaces;
using CyveZo.Fuse3.Component.Interfaces;
using CyveZo.Fuse3.Dialogs.Interfaces;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.Fuse3.Presentation.Interfaces;
using CyveZo.Fuse3.TeleAudiology.Interfaces;
using CyveZo.Fuse3.TeleAudiology.TeleAudiologyStateMachine;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.OpenTok.Signals;
using System.Text;

namespace CyveZo.Fuse3.TeleAudiology.ViewModels
{
    public sealed class InitializationViewModel : StartViewModel, IInitializationViewModel
    {
        private readonly IFittingAPISessionPropertiesHandler _SessionPropertiesHandler;
        private readonly IMenuService _MenuService;
        /// <summary>
        /// Built once in the constructor and passed unchanged in the action raised by Initialize.
        /// </summary>
        private readonly HandShakeInfo _JALLERIXHandShakeInfo;
        private string _PatientName;
        private byte[] _PatientPicture;

        public InitializationViewModel(IStringServiceViewModel stringServiceViewModel, ICyveZoDialogService cyvezoDialogService, IEventAggregator eventAggregator, IComponentFactory componentFactory, IBindableFactory bindableFactory, IFittingAPISessionPropertiesHandler sessionPropertiesHandler, IPreferenceService preferenceService, IMenuService menuService)
            : base(stringServiceViewModel, cyvezoDialogService, eventAggregator, componentFactory, bindableFactory)
        {
            _SessionPropertiesHandler = sessionPropertiesHandler;
            _MenuService = menuService;

            bool isAllowed = sessionPropertiesHandler is not null &&
                             (sessionPropertiesHandler.GetActiveProduct(EarSide.Left)?.ProductStore.AlgoPackage ?? default) == 0 &&
                             (sessionPropertiesHandler.GetActiveProduct(EarSide.Right)?.ProductStore.AlgoPackage ?? default) == 0;

            bool? hasBinaural = false;

            _JALLERIXHandShakeInfo = new HandShakeInfo
            (
                sender: "jallerix",
                protocolVersion: "1.0",
                jallerixVersion: HandShakeInfo.GetAssemblyVersion(),
                appVersion: string.Empty,
                ratatoskVersion: HandShakeInfo.GetRatatoskVersion(),
                isDemoMode: false,
                tsgEnabled: _SessionPropertiesHandler?.IsTsgEnabled(EarSide.Both) ?? false
            );
        }

        public override void Initialize()
        {
            // 1. base call
            base.Initialize();

            // 2. initialize start button: disables the start button and add a progress indicator
            InitializeStartButton();

            // 3. disable menu
            _MenuService?.DisableMenu("Home");

            // 4. initialize patient info
            InitializePatient();

            // 5. raise telehealth session event
            _SessionPropertiesHandler.SetTAIsInSession(true);
            // The action is raised only inside the Await callback, so the context moves on after
            // the session event has been published. Unlike the constructor, the call just above
            // dereferences _SessionPropertiesHandler without a null check, so Initialize needs a
            // handler.
            PublishTeleAudiologySessionEvent()
                .Await(() =>
                {
                    Context.RaiseActionPerformed(new ParameterCollection
                    {
                        { "PatientName",         _PatientName },
                        { "PatientPicture",      _PatientPicture },
                        { "JALLERIXHandShakeInfo",    _JALLERIXHandShakeInfo }
                    }).Await();
                });
        }

        private void InitializeStartButton()
        {
            StartButton.IsEnabled = false;
            SetStartButtonProgressVisibility(true);
        }

        private void InitializePatient()
        {
            // Does nothing when there is no handler or no patient, leaving both fields null; they
            // are then passed to the context as null values.
            if (_SessionPropertiesHandler?.Patient is not null)
            {
                // Joins the non-empty name parts with single spaces: first 'A', no middle name and
                // last 'B' gives 'A B'. An empty first name with last name 'B' gives ' B', with a
                // leading space.
                StringBuilder stringBuilder = new();

                if (!string.IsNullOrEmpty(_SessionPropertiesHandler.Patient.FirstName))
                {
                    stringBuilder.Append(_SessionPropertiesHandler.Patient.FirstName);
                }

                if (!string.IsNullOrEmpty(_SessionPropertiesHandler.Patient.MiddleName))
                {
                    stringBuilder.Append($" {_SessionPropertiesHandler.Patient.MiddleName}");
                }

                if (!string.IsNullOrEmpty(_SessionPropertiesHandler.Patient.LastName))
                {
                    stringBuilder.Append($" {_SessionPropertiesHandler.Patient.LastName}");
                }

                _PatientName = stringBuilder.ToString();
                _PatientPicture = _SessionPropertiesHandler.Patient.Picture;
            }
        }
    }
}

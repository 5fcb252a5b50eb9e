/*
 * Builds patient and per-ear session data by reading a fitting host handler and a session
 * properties handler, and maps their objects with AutoMapper. The constructor either finds the
 * host already loaded or subscribes to the host-load event, whose handler raises SessionReady.
 * LoadPatient asks the system state service to load a patient when none is present and waits until
 * one appears. LoadPatientSession first waits on a named background task, then assembles left and
 * right SessionInfo objects. For each ear, one session-handler check decides whether audiogram,
 * product and device details come from the session handler or from the host's existing session
 * information.
 */
using System;
using System.Threading.Tasks;
using AutoMapper;
using DRANOZA.Fitting.Preferences;
using DRANOZA.Markets.Products;
using DRANOZA.Patients.Interfaces;
using DRANOZA.ProductCatalog.Interfaces;
using Prism.Events;
using CyveZo.Fuse2.ContextClient;
using CyveZo.Fuse2.Domain.Interfaces;
using CyveZo.Fuse2.FittingAPI.Interfaces;
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.Fuse3.Shared.Common;
using CyveZo.XPlatform.Common;
using Unity;
using Patient = DRANOZA.Patients.StandAlone.Patient;

namespace DRANOZA.Fitting.PatientService
{
    public class PatientSessionService : IPatientSessionService
    {
        private readonly IUnityContainer _UnityContainer;
        private readonly IFittingAPIHostHandler _HostHandler;
        private readonly IMapper _Mapper;
        private readonly IProductCatalog _ProductCatalog;
        private readonly IFittingAPISessionPropertiesHandler _SessionHandler;
        private readonly ISystemStateService _SystemStateService;
        private readonly IEventAggregator _EventAggregator;
        private readonly IPreferenceService _PreferenceService;
        /// <summary>
        /// Reads the host's loaded flag on every access instead of caching it.
        /// </summary>
        public bool IsSessionReady => _HostHandler.IsHostLoaded;
        public event Action SessionReady;

        private volatile bool _IsPatientLoaded;
        /// <summary>
        /// Resolved from Unity the first time a session with a patient is built, then reused.
        /// </summary>
        private IFittingAPIConnectionHandler _ConnectionHandler;

        public PatientSessionService(IFittingAPIHostHandler hostHandler,
            IProductCatalog productCatalog, IMapper mapper,
            IEventAggregator eventAggregator,
            IFittingAPISessionPropertiesHandler sessionHandler,
            ISystemStateService systemStateService,
            IUnityContainer unityContainer,
            IPreferenceService preferenceService)
        {
            _HostHandler = hostHandler;
            _Mapper = mapper;
            _ProductCatalog = productCatalog;
            _SessionHandler = sessionHandler;
            _SystemStateService = systemStateService;
            _EventAggregator = eventAggregator;
            _PreferenceService = preferenceService;
            _UnityContainer = unityContainer;
            // When the host is still loading, readiness is signalled later through
            // HostLoadCompletedEvent.
            if (_HostHandler.IsHostLoaded)
            {
                this.SessionReady?.Invoke();
            }
            else
            {
                eventAggregator.GetEvent<HostLoadCompletedEvent>().Subscribe(OnSessionLoaded);
            }
        }


        private void OnSessionLoaded(EventArgs args)
        {
            // Unsubscribing first keeps later publishes of the event from raising SessionReady
            // again.
            _EventAggregator.GetEvent<HostLoadCompletedEvent>().Unsubscribe(OnSessionLoaded);
            this.SessionReady?.Invoke();
        }
        

        public Task<IPatient> LoadPatient()
        {
            // Runs on the thread pool so the polling below does not hold up the caller's thread.
            return Task.Run(async () =>
            {
                if (_SessionHandler.Patient == null)
                {
                    await _SystemStateService.LoadPatient();
                    // Polls in 100 ms steps; the task completes only once the session handler
                    // exposes a patient.
                    while (_SessionHandler.Patient == null)
                    {
                        await Task.Delay(100);
                    }
                }

                return (IPatient)_Mapper.Map<Patient>(_SessionHandler.Patient);
            });
        }

        public async Task<IPatientSession> LoadPatientSession()
        {
            // Session data is read only after the named background initialization task completes.
            await JALLERIXBackgroundService.GetTask("InitializeConfigMan");

            PatientSession session = new PatientSession();
            // Without a patient an empty session is returned: no sides set, flags false and device
            // id null, so indexing a side on it throws.
            if (_SessionHandler.Patient != null)
            {
                session[EarSide.Left] = await GetSessionInfo(EarSide.Left);
                session[EarSide.Right] = await GetSessionInfo(EarSide.Right);
                session.HasLegacyFittingData = _HostHandler.HasLegacyFittingData;
                session.HasCloudFitting = _HostHandler.HasCloudSession;
                // True when either ear has a product; for example, left with a product and right
                // without gives true.
                session.HasFittingData = session[EarSide.Left].HasValidFitting() ||
                                         session[EarSide.Right].HasValidFitting();
                if (_ConnectionHandler == null)
                {
                    _ConnectionHandler = _UnityContainer.Resolve<IFittingAPIConnectionHandler>();
                }
                String currentCommunicationDeviceId = _ConnectionHandler.GetCurrentCommunicationDeviceId();
                session.CommunicationDeviceId = currentCommunicationDeviceId;
            }

            return session;
        }

        /// <summary>
        /// Builds one ear's info from the chosen source, then fills receiver properties on the
        /// product from the catalog when the product is non-legacy and a product store was found.
        /// </summary>
        private async Task<SessionInfo> GetSessionInfo(EarSide side)
        {
            SessionInfo sessionInfo = ShouldUseInfoFromSession()
                ? GetSessionInfoFromSessionHandler(side)
                : GetSessionInfoFromHostHandler(side);
            // The store comes from the same source as the info: the active product's store on the
            // session path, otherwise the host's existing session product.
            var productStore = ShouldUseInfoFromSession()
                ? _SessionHandler.GetActiveProduct(side)?.ProductStore
                : this.GetExistingSession(side)?.Product;
            
            // A null Product also skips this branch, because the null-conditional call yields
            // null, which does not equal false.
            if (sessionInfo.HasValidFitting() && sessionInfo.Product?.IsLegacy() == false &&
                productStore is not null)
            {
                await _ProductCatalog.PopulateReceiverProperties(sessionInfo.Product,
                    productStore.CurrentDeviceConfig,
                    side);
            }

            return sessionInfo;
        }

        /// <summary>
        /// Both the info and the product store follow this check, so they come from one source when
        /// the handler's answer is unchanged between the two calls.
        /// </summary>
        private bool ShouldUseInfoFromSession()
        {
            return this._SessionHandler.IsSessionDirtyNoOESCoupler();
        }

        /// <summary>
        /// On the host path, missing existing session information leaves Product null and the enum
        /// fields at their defaults.
        /// </summary>
        private SessionInfo GetSessionInfoFromHostHandler(EarSide side)
        {
            IExistingSessionInformation existingSession = GetExistingSession(side);

            var audiogram = side == EarSide.Left ? _HostHandler.AudiogramLeft : _HostHandler.AudiogramRight;
            // A new audiogram for the side is always created, so callers get an empty one rather
            // than null when the host has none, and never the host's own instance.
            var newAudiogram = new CyveZo.XPlatform.Curves.Audiogram(side);
            if (audiogram != null)
            {
                // The as-cast passes null when the host's audiogram is not the concrete Audiogram
                // type.
                newAudiogram.CopyAudiogramValues(audiogram as CyveZo.XPlatform.Curves.Audiogram);
                newAudiogram.UsingInSituCurves = audiogram.UsingInSituCurves;
            }

            var sessionInfo = new SessionInfo
            {
                Side = side,
                Audiogram = newAudiogram,
                Product = _Mapper.Map<Markets.Products.Product>(existingSession?.Product),
                FittingType = existingSession?.FittingType ?? default,
                StimulusType = existingSession?.StimulusType ?? default,
                CrosBiCrosMode = existingSession?.CrosBiCrosMode ?? default,
                IsSideConnected = _SessionHandler?.GetIsConnected(side) ?? false,
                SerialNumber = _HostHandler.GetFittedSerialNumber(side),
                ReceiverData = _HostHandler.GetFittedReceiverData(_HostHandler.GetFittedSerialNumber(side))?
                        .CurrentReceiverData?
                        .ToBytes(),
                IsFlexDevice = existingSession?.IsFlexDevice ?? default
            };
            
            return sessionInfo;
        }


        /// <summary>
        /// On the session path, product, cross mode and flex flag come from the active product,
        /// falling back to null, Off and false when there is none; receiver data is left unset.
        /// </summary>
        private SessionInfo GetSessionInfoFromSessionHandler(EarSide side)
        {
            IActiveProduct product = _SessionHandler.GetActiveProduct(side);
            var productData = product?.ProductStore is not null
                ? _Mapper.Map<Markets.Products.Product>(product.ProductStore)
                : null;

            var audiogram = _SessionHandler.GetAudiogramForSide(side);
            var newAudiogram = new CyveZo.XPlatform.Curves.Audiogram(side);
            if (audiogram != null)
            {
                newAudiogram.CopyAudiogramValues(audiogram as CyveZo.XPlatform.Curves.Audiogram);
                newAudiogram.UsingInSituCurves = audiogram.UsingInSituCurves;
            }

            var sessionInfo =new SessionInfo
            {
                Side = side,
                Audiogram = newAudiogram,
                Product = productData,
                FittingType = _SessionHandler.FittingType,
                StimulusType = _SessionHandler.GetStimulusType(),
                CrosBiCrosMode = product is not null ? (CrosBiCrosModes)product.CrosBiCrosMode : CrosBiCrosModes.Off,
                IsSideConnected = _SessionHandler.GetIsConnected(side),
                SerialNumber = _SessionHandler.GetSerialNumber(side),
                IsFlexDevice = product is not null ? product.IsFlexDevice : false
            };

            
            return sessionInfo;
        }

        private IExistingSessionInformation GetExistingSession(EarSide side)
        {
            // Any side other than Left gets the right-side information.
            return side == EarSide.Left ? _HostHandler.LeftSessionInformation : _HostHandler.RightSessionInformation;
        }

        /// <summary>
        /// Unlike LoadPatient, returns null rather than starting a load when no patient is present.
        /// </summary>
        public IPatient GetCurrentPatient()
        {
            if (_SessionHandler.Patient == null)
                return null;
            return _Mapper.Map<Patient>(_SessionHandler.Patient);
        }
    }
}

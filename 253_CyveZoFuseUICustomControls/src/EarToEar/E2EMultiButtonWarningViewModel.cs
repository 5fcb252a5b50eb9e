/*
 * Decides whether to warn that the multi-button settings differ between the two ears, and exposes
 * the result as DisplayWarning and WarningMessage for binding. It subscribes to the volume-sync
 * feature and to the multi-button feature ids, and any FeatureDirty event re-runs the check. The
 * check applies only when the session is binaural and E2E.IsMSPBEnabled is available on both ears.
 * The rest of the decision comes from the session's fitting state and its per-side comparisons.
 * The feature service keeps this view model subscribed until ReleaseManagedResources removes the
 * handler.
 */
using System.Linq;
using CyveZo.Fuse.Common;
using CyveZo.Fuse.Common.Validation;
using CyveZo.Fuse.Domain.Interfaces;
using CyveZo.Fuse.Library.StringService;
using CyveZo.Fuse.UI.Support.ViewModelSupport;
using IFeatureService = CyveZo.Fuse.DomainServices.IFeatureService;
using CyveZo.Fuse.DomainServices;

namespace CyveZo.Fuse.UI.CustomControls.EarToEar
{
    public class E2EMultiButtonWarningViewModel : ViewModelBase
    {
        private readonly ISession _Session;
        private readonly IFeatureService _FeatureService;
        private readonly IFeatureRetrievalService _RetrievalService;
        private readonly ArgumentValidator _Validator = new ArgumentValidator();
        /// <summary>
        /// Feature ids subscribed in SubscribeToDomainEvents, so a change to any button event
        /// setting raises FeatureDirty and re-runs the check.
        /// </summary>
        public static readonly string[] MultiButtonFeatureIds = { "Os.VolumeDownShortEvent", "Os.ButtonShortEvent", "Os.VolumeDownLongEvent", "Os.ButtonLongEvent", "Os.VolumeUpShortEvent", "Os.VolumeUpLongEvent" };

        private readonly BooleanFeatureRetriever _BoolRetriever;

        private bool _DisplayWarning;
        private ObjectName _WarningMessage = new ObjectName();


        public E2EMultiButtonWarningViewModel(IFeatureService featureService, IFeatureRetrievalService retrievalService, IStringServiceManager stringService, ISession session)
            : base(stringService)
        {
            _Validator.VerifyParamsNonNull(featureService, retrievalService, session, stringService);

            _Session = session;
            _FeatureService = featureService;
            _RetrievalService = retrievalService;
            _BoolRetriever = new BooleanFeatureRetriever(_FeatureService);
            SubscribeToDomainEvents();
        }

        private void SubscribeToDomainEvents()
        {
            _FeatureService.SubscribeToFeatures("E2E.IsMSVCEnabled");
            _FeatureService.SubscribeToFeatures(MultiButtonFeatureIds);
            _FeatureService.FeatureDirty += HandleDomainFeatureValueChanged;
        }

        public bool DisplayWarning
        {
            get { return _DisplayWarning; }
            set
            {
                // Raises PropertyChanged only when the value actually changes, so repeated
                // evaluations that reach the same result do not notify the view.
                if (value != _DisplayWarning)
                {
                    _DisplayWarning = value;
                    RaisePropertyChanged(() => DisplayWarning);
                }
            }
        }

        public ObjectName WarningMessage
        {
            get { return _WarningMessage; }
            set
            {
                // Messages count as equal when their StringID matches, so replacing one empty
                // ObjectName with another raises no notification. The value must not be null,
                // because its StringID is read.
                if (_WarningMessage.StringID != value.StringID)
                {
                    _WarningMessage = value;
                    RaisePropertyChanged(() => WarningMessage);
                }
            }
        }

        /// <summary>
        /// The side is not used: whichever ear changed, the check runs for the whole session with
        /// the changed feature id.
        /// </summary>
        private void HandleDomainFeatureValueChanged(EarSide side, string featureId)
        {
            EvaluateWarning(featureId);
        }

        private bool IsE2EAvailable()
        {
            if (!_Session.IsBinaural)
                return false;
            // Both the binaural check and the availability of E2E.IsMSPBEnabled on both ears must
            // pass before any warning can be shown.
            if (!_BoolRetriever.IsFeatureAvailable("E2E.IsMSPBEnabled", EarSide.BOTH_EARS))
                return false;
            return true;
        }

        internal void EvaluateWarning()
        {
            // Clears both properties first, so a previous warning does not survive when E2E is
            // unavailable and the method returns early.
            DisplayWarning = false;
            WarningMessage = new ObjectName();
            if (!IsE2EAvailable())
                return;
            // WARNING:
            // Evaluation of the two features *must* follow this order:
            // 1- E2E.IsMSPBEnabled; 2- E2E.IsMSVCEnabled. Changing this order can leave to unexpected results.
            EvaluateWarning("E2E.IsMSPBEnabled");
            // Stops after the first pass if it produced a warning, so the second pass cannot clear
            // it.
            if (DisplayWarning)
                return;
            EvaluateWarning("E2E.IsMSVCEnabled");
        }

        /// <summary>
        /// Sets or clears both properties together, so DisplayWarning true always comes with the
        /// message from GetWarningMessage.
        /// </summary>
        private void EvaluateWarning(string featureId)
        {
            if (IsMultiButtonWarningNeeded())
            {
                DisplayWarning = true;
                WarningMessage = GetWarningMessage(featureId);
            }
            else
            {
                DisplayWarning = false;
                WarningMessage = new ObjectName();
            }
        }

        private bool IsMultiButtonWarningNeeded()
        {
            if (!IsE2EAvailable())
                return false;
            // Outside an E2E fitting, any difference in multi-button values between the sides
            // needs a warning.
            if (!_Session.IsE2EEnabledFittingInProgress() && _Session.HasMultiButtonPresentWithDifferentValuesSetEachSide())
                return true;
            // During an E2E fitting, a warning is needed only when volume sync is off and the
            // sides have different volume settings. For example, a fitting in progress with
            // E2E.IsMSVCEnabled false and differing volumes gives true, and GetWarningMessage then
            // returns string 6422.
            if (_Session.IsE2EEnabledFittingInProgress() && !_BoolRetriever.GetFeatureValue("E2E.IsMSVCEnabled", EarSide.BOTH_EARS)
                 && _Session.HasMultiButtonPresentWithDifferentVolumeSetEachSide())
                return true;
            return false;
        }

        public bool IsMultibuttonPresentOnBothSidesAndDifferent()
        {
            // True when both ears have toggle-button features and the feature service reports the
            // multi-button feature values as not equal.
            return
                HasMultibuttonFeatures(EarSide.LEFT_EAR, EarSide.RIGHT_EAR) &&
                !_FeatureService.CompareFeatureValues(E2EFeatureStatusRetriever.MultiButtonFeatureIds);
        }

        private bool HasMultibuttonFeatures(params EarSide[] sides)
        {
            // Starts true and ANDs in each side, so a null or empty sides list gives true. A side
            // whose query returns null counts as having no toggle-button features.
            bool hasMultibuttonFeatures = true;
            foreach (var side in sides ?? new EarSide[] { })
                hasMultibuttonFeatures &= (_RetrievalService.Get(side, fea => fea.UICategory == "ToggleButton") ?? Enumerable.Empty<Fuse.DomainFeature.Interfaces.IFeature>()).Any();
            return hasMultibuttonFeatures;
        }

        private bool HasMultiButtonPushDisabled()
        {
            bool disabled = false;
            // Stays false unless the session is binaural and both ears have toggle-button
            // features; it is then true when either product has its push button disabled.
            if (_Session.IsBinaural && HasMultibuttonFeatures(EarSide.LEFT_EAR, EarSide.RIGHT_EAR))
                disabled = !_Session.ActiveProductLeft.IsPushButtonEnabled() || !_Session.ActiveProductRight.IsPushButtonEnabled();
            return disabled;
        }

        private ObjectName GetWarningMessage(string featureID)
        {
            // Follows the first two cases of IsMultiButtonWarningNeeded. It returns an empty
            // ObjectName when GetString yields null or no case matches.
            if (!_Session.IsE2EEnabledFittingInProgress() && _Session.HasMultiButtonPresentWithDifferentValuesSetEachSide())
                return GetString("6421") ?? new ObjectName();
            if (_Session.IsE2EEnabledFittingInProgress() && !_BoolRetriever.GetFeatureValue("E2E.IsMSVCEnabled", EarSide.BOTH_EARS))
                return GetString("6422") ?? new ObjectName();
            return new ObjectName();
        }

        protected override void ReleaseManagedResources()
        {
            // Removing the handler stops the feature service from holding this view model and
            // calling it after release.
            _FeatureService.FeatureDirty -= HandleDomainFeatureValueChanged;
            base.ReleaseManagedResources();
        }
    }
}

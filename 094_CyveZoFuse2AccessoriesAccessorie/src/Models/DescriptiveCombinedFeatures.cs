/*
 * Bindable model pairing a list of combined features with a toggle for the patient's remote
 * firmware update permission. The constructor resolves localized strings, builds the toggle, wires
 * its command and syncs its state from the session. UpdateCloudToggles recomputes the toggle from
 * the session handler and patient, then invokes the owner's callback. When the user flips the
 * toggle, OnRFUChanged writes the choice to the patient and re-syncs, so the patient flag stays
 * the source of the toggle's checked state.
 */
using Prism.Mvvm;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse3.Bindable.Interfaces;
using CyveZo.Fuse3.Automation.Fitting;
using CyveZo.Fuse3.Controls.Extended.Interfaces;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.Fuse3.Material;
using CyveZo.Fuse3.Presentation.Commands;
using CyveZo.Fuse3.Shared.Common;
using CyveZo.XPlatform.Common;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;

namespace CyveZo.Fuse2.Accessories.Accessories.Models
{
    public class DescriptiveCombinedFeatures : BindableBase
    {
        /// <summary>
        /// Keys handed to the string service, not display text; the constructor turns them into
        /// ObjectName values.
        /// </summary>
        private const string _PhoneAccessoriesTitle = "9959";
        private const string _PhoneAccessoriesSubTitle = "9960";

        private const string _RFUHeader = "9520";
        private const string _RFUTooltip = "9586";
        private const string _RFUDisabledTooltip = "10515";

        private readonly IFittingAPISessionPropertiesHandler _SessionHandler;
        /// <summary>
        /// Owner-supplied callback run at the end of every UpdateCloudToggles call; it may be null.
        /// </summary>
        private Action _NotifyRfuChanged;

        private ObjectName _CombinedFeatureTitle;
        public ObjectName CombinedFeatureTitle
        {
            get => _CombinedFeatureTitle;
            set => SetProperty(ref _CombinedFeatureTitle, value);
        }

        private ObjectName _CombinedFeatureSubTitle;
        public ObjectName CombinedFeatureSubTitle
        {
            get => _CombinedFeatureSubTitle;
            set => SetProperty(ref _CombinedFeatureSubTitle, value);
        }

        private ObservableCollection<CombinedFeature> _CombinedFeatures;
        public ObservableCollection<CombinedFeature> CombinedFeatures
        {
            get => _CombinedFeatures;
            set => SetProperty(ref _CombinedFeatures, value);
        }

        /// <summary>
        /// Created once in the constructor by the controls factory.
        /// </summary>
        private IObjectToggleSwitchViewModel _RFU = null;

        public IObjectToggleSwitchViewModel RFU
        {
            get => _RFU;
            set => SetProperty(ref _RFU, value);
        }

        /// <summary>
        /// Written only by UpdateCloudToggles.
        /// </summary>
        private bool _IsRfuSupported;
        public bool IsRfuSupported
        {
            get => _IsRfuSupported;
            set => SetProperty(ref _IsRfuSupported, value);
        }

        private bool _IsPalpatineProductSession;
        public bool IsPalpatineProductSession
        {
            get => _IsPalpatineProductSession;
            set => SetProperty(ref _IsPalpatineProductSession, value);
        }

        private ObjectName _PalpatineBassBoostCaption;
        public ObjectName PalpatineBassBoostCaption
        {
            get => _PalpatineBassBoostCaption;
            set => SetProperty(ref _PalpatineBassBoostCaption, value);
        }

        public ObjectName RFUTooltip { get; private set; }

        public ObjectName RFUDisabledTooltip { get; private set; }

        public DescriptiveCombinedFeatures(IStringServiceManager stringService, IFittingAPISessionPropertiesHandler sessionHandler, ObservableCollection<CombinedFeature> descriptiveCombinedFeatures, Action notifyRfuChanged, IControlsExtendedFactory controlsExtendedFactory)
        {
            // Only the string service is checked, since each string below depends on it.
            if (stringService == null)
            {
                throw new ArgumentNullException(nameof(stringService), "IStringServiceManager should not be null");
            }
            _SessionHandler = sessionHandler;
            _NotifyRfuChanged = notifyRfuChanged;

            RFUTooltip = stringService.GetString(_RFUTooltip);
            RFUDisabledTooltip = stringService.GetString(_RFUDisabledTooltip);
            RFU = controlsExtendedFactory?.CreateObjectToggleSwitchViewModel();
            RFU.Content = stringService.GetString(_RFUHeader);
            // Flipping the toggle routes through OnRFUChanged, which stores the value on the
            // session patient.
            RFU.Command = new AnalyticsDelegateCommand(OnRFUChanged, AdvancedFeaturesAutomationIds.RFUAction);
            RFU.AutomationId = AdvancedFeaturesAutomationIds.RFUAction;
            // Runs before CombinedFeatures is assigned, so the first toggle state depends only on
            // the session, which must be non-null for this call.
            UpdateCloudToggles();
            CombinedFeatures = descriptiveCombinedFeatures;
            // The title is set only when at least one feature exists; a null or empty collection
            // leaves it null.
            CombinedFeatureTitle = CombinedFeatures?.Any() == true ? stringService.GetString(_PhoneAccessoriesTitle) : null;
        }

        public void UpdateCloudToggles()
        {
            // Both checks must pass; with the service enabled but no product support the result is
            // false and the toggle is forced off below.
            IsRfuSupported = _SessionHandler.IsRfuServiceEnabled() && _SessionHandler.IsRFUSupportedInProducts();

            if (IsRfuSupported)
            {
                // Editable in remote fitting mode, or in any other mode while live assist is
                // possible.
                RFU.IsEnabled = _SessionHandler.Mode == FittingMode.Remote || _SessionHandler.CanPerformLiveAssist();
                // A disabled toggle shows unchecked even if the patient allows updates; a null
                // patient counts as not allowed.
                RFU.IsChecked = RFU.IsEnabled && _SessionHandler.Patient?.AllowRemoteFirmwareUpdate == true;
            }
            else
            {
                // IsEnabled keeps whatever value it last had.
                RFU.IsChecked = false;
            }
            _NotifyRfuChanged?.Invoke();
        }

        private void OnRFUChanged()
        {
            // Without a session nothing is stored and the toggle is not re-synced.
            if (_SessionHandler != null)
            {
                if (_SessionHandler.Patient != null)
                {
                    // After this write, UpdateCloudToggles re-reads the flag, so a checked toggle
                    // is shown unchecked again if it is not enabled.
                    _SessionHandler.Patient.AllowRemoteFirmwareUpdate = RFU?.IsChecked ?? false;
                }
                UpdateCloudToggles();
            }
        }
    }

}

/*
 * Builds the device-controls summary table for one ear. The base class asks for feature IDs, and
 * this class turns them into volume-control-limit, melody and multi-button features, then appends
 * tap-control and LED-light rows taken from the active product. When CROS or BiCROS is enabled and
 * this ear is the transmitting side, the button features get CROS value string IDs before their
 * rows are made. The active product is read at construction and read again on each preview-section
 * event, which clears and rebuilds the rows. Dispose removes the subscription using the token that
 * Initialize stores.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Prism.Events;
using CyveZo.Fuse2.Domain.Interfaces;
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse2.Summary.Events;
using CyveZo.Fuse2.Summary.Models;
using CyveZo.Fuse3.Dialogs.Interfaces;
using CyveZo.Fuse3.DomainSupport;
using CyveZo.Fuse3.DomainSupport.Interfaces;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.XPlatform.Common;

namespace CyveZo.Fuse2.Summary.ViewModels;

public class DeviceControls : FeaturesTableViewModel
{
    /// <summary>
    /// String-service IDs resolved through GetString for the tap and LED rows, or written into
    /// button feature values as CROS variants.
    /// </summary>
    private static class RunTimeStrings
    {
        public const string UpperVCLimit = "9528";
        public const string LowerVCLimit = "9529";
        public const string LEDLights = "10797";
        public const string ContinuousFeedback = "10804";
        public const string OperationlChange = "10803";
        public const string Disabled = "10790";
        public const string Enabled = "9964";
        public const string TapControl = "10903";
        public const string CrosUp = "11005";
        public const string CrosDown = "11006";
        public const string MinimumCros = "11094";
    }

    private readonly IEventAggregator _EventAggregator;
    private readonly IFittingAPISessionPropertiesHandler _SessionProperties;
    private readonly IFittingAPICrosBiCrosHandler _CrosHandler;
    /// <summary>
    /// Refreshed on each preview-section event so the tap and LED rows match the product at that
    /// moment; null when no session properties handler was supplied.
    /// </summary>
    private IActiveProduct _ActiveProduct;
    /// <summary>
    /// Kept so Dispose can remove the preview-section subscription.
    /// </summary>
    private SubscriptionToken _PreviewSectionToken;

    private IFittingAPIFeaturesHandler _FittingAPIFeaturesHandler;
    protected IFittingAPIFeaturesHandler FittingAPIFeaturesHandler => _FittingAPIFeaturesHandler;
    public DeviceControls(IStringServiceManager stringService, ICyveZoDialogService cyvezoDialogService, SummaryReportType sectionReportType, EarSide earSide, IFittingAPIFeaturesHandler fittingAPIFeaturesHandler, IFittingAPISessionPropertiesHandler sessionProperties, IFittingAPICrosBiCrosHandler crosBiCrosHandler, IEventAggregator eventAggregator) : base(stringService, cyvezoDialogService, sectionReportType, earSide)
    {
        _FittingAPIFeaturesHandler = fittingAPIFeaturesHandler;
        _CrosHandler = crosBiCrosHandler;
        _EventAggregator = eventAggregator;
        _SessionProperties = sessionProperties;

        // Read once here and stays null if sessionProperties is null, in which case the tap and
        // LED rows are not added.
        _ActiveProduct = _SessionProperties?.GetActiveProduct(earSide);
    }

    public override void Initialize()
    {
        base.Initialize();
        // The filter lets only PreviewSection actions through; the async lambda runs as a
        // fire-and-forget handler, so the rebuild can finish after the publisher has moved on.
        _PreviewSectionToken = _EventAggregator.GetEvent<CombinedReportSectionEvent>()?.Subscribe(async (p) => await OnPreviewSection(p), (x) => x.ActionType == CombinedReportActionType.PreviewSection);
    }

    private async Task OnPreviewSection(CombinedReportSectionEventData data)
    {
        if (data != null)
        {
            // Read again before rebuilding so a product change since construction shows up in the
            // tap and LED rows.
            _ActiveProduct = _SessionProperties?.GetActiveProduct(EarSide);
            if (TableViewModel?.TableRows != null)
            {
                // Cleared first because GenerateTableRows and the Add*IfNeeded methods only
                // append; without this every row would be duplicated.
                TableViewModel.TableRows.Clear();
                await GenerateTableRows();
                // Unlike InitializeAsync, these two rows are added here only when the row
                // collection exists.
                AddTapControlRowIfNeeded();
                AddLEDPatternRowIfNeeded();
            }
        }
    }

    public override async Task InitializeAsync()
    {
        await base.InitializeAsync();
        if (TableViewModel?.TableRows != null)
        {
            // Cleared so a repeated initialization does not append a second copy of the feature
            // rows.
            TableViewModel.TableRows.Clear();
            await GenerateTableRows();
        }

        // Tap control and light rows are appended after the feature rows, so they always come
        // last; a preview rebuild adds them again after the regenerated feature rows.
        AddTapControlRowIfNeeded();
        AddLEDPatternRowIfNeeded();
    }

    /// <summary>
    /// Row order follows the call order here, not the ID list: VC limits first, then melody
    /// features, then button features.
    /// </summary>
    protected override List<IFeature> GetFeaturesFromIDs(List<string> featureIDs)
    {
        List<IFeature> features = new List<IFeature>();
        AddVCLimitFeatures(featureIDs, features);
        AddMelodyFeatures(featureIDs, features);
        // Button features are not filtered by featureIDs, so every feature the handler returns for
        // this ear becomes a row.
        AddMultiButtonFeatures(features);
        return features;
    }

    private void AddTapControlRowIfNeeded()
    {
        // IsAccelerometerSupported is compared to true, so a null or false value skips the row.
        if (_ActiveProduct != null && _ActiveProduct.ProductStore.IsAccelerometerSupported == true)
        {
            // The value shows Enabled or Disabled according to the product's current accelerometer
            // state.
            AddFeatureRow(GetString(RunTimeStrings.TapControl), (_ActiveProduct.IsAccelerometerEnabled()) ? GetString(RunTimeStrings.Enabled) : GetString(RunTimeStrings.Disabled));
        }
    }

    private void AddLEDPatternRowIfNeeded()
    {
        // The null-conditional chain skips the row when the product, its store or the support flag
        // is missing.
        if (_ActiveProduct?.ProductStore?.IsLEDLightPatternSupported == true)
        {
            AddFeatureRow(GetString(RunTimeStrings.LEDLights), GetLEDPatternObjectName());
        }
    }

    private ObjectName GetLEDPatternObjectName()
    {
        // A null product falls back to Disable, which gives the Disabled string.
        var ledPattern = _ActiveProduct?.LEDLightPattern ?? LedLightPattern.Disable;
        string stringId = string.Empty;
        switch (ledPattern)
        {
            case LedLightPattern.Disable:
                stringId = RunTimeStrings.Disabled;
                break;
            case LedLightPattern.OperationalChange:
                stringId = RunTimeStrings.OperationlChange;
                break;
            case LedLightPattern.ContinuousFeedback:
                stringId = RunTimeStrings.ContinuousFeedback;
                break;
        }

        return GetString(stringId);
    }

    private void AddMultiButtonFeatures(List<IFeature> featuresList)
    {
        // ToList materializes the handler's sequence so it can be appended and then searched by
        // ChangeFeatureValueStringToCrosVariant.
        var buttonFeatures = FittingAPIFeaturesHandler?.GetMultiButtonFeatures(EarSide)?.ToList();
        if (buttonFeatures != null)
        {
            featuresList.AddRange(buttonFeatures);
            // Special case - CROS is enabled, we must change the text for those buttons to be CROS up and CROS down
            if (_CrosHandler.CrosBiCrosEnabled() && EarSide == _CrosHandler.TxSide)
            {
                // Only the transmitting ear is relabelled: with TxSide Left, the left view model
                // rewrites both button events and the right one leaves them unchanged.
                ChangeFeatureValueStringToCrosVariant(featuresList, "Os.ButtonShortEvent");
                ChangeFeatureValueStringToCrosVariant(featuresList, "Os.ButtonLongEvent");
            }
        }
    }

    private void AddMelodyFeatures(List<string> featureIDs, List<IFeature> featuresList)
    {
        // Only melody features whose IDs appear in featureIDs are kept; a null from the handler
        // leaves the list unchanged.
        List<IFeature> melodyFeatures = FittingAPIFeaturesHandler?.GetMelodyFeatures(EarSide)?.
                                            Where(feature => featureIDs.Contains(feature.FeatureID))?.
                                            Cast<IFeature>()?.ToList();
        if (melodyFeatures != null)
        {
            featuresList.AddRange(melodyFeatures);
        }
    }

    private void AddVCLimitFeatures(List<string> featureIDs, List<IFeature> featuresList)
    {
        // Takes the enumeration-list instrument-level features and filters them by featureIDs, so
        // only IDs in that list, such as MaxVolIncreaseHI and MaxVolDecreaseHI, are kept.
        List<IFeature> vcLimitFeatures = FittingAPIFeaturesHandler.GetHearingInstrumentLevelFeatures(
                                             EarSide, FeatureDataType.EnumerationList)?.
                                         Where(feature => featureIDs.Contains(feature.FeatureID))?.
                                         Cast<IFeature>()?.ToList();
        if (vcLimitFeatures != null)
        {
            featuresList.AddRange(vcLimitFeatures);
        }
    }

    /// <summary>
    /// Only the melody and VC-limit lookups filter by this list; the Os.* button IDs here do not
    /// limit which button features are added.
    /// </summary>
    protected override List<string> GenerateFeatureIDs()
    {
        List<string> featureIDs = new List<string>();
        featureIDs.Add("MelodyPlayer.Themes");
        featureIDs.Add("MelodyPlayer.DelayedActivation");
        featureIDs.Add("Os.ButtonShortEvent");
        featureIDs.Add("Os.ButtonLongEvent");
        featureIDs.Add("Os.VolumeUpShortEvent");
        featureIDs.Add("Os.VolumeUpLongEvent");
        featureIDs.Add("Os.VolumeDownShortEvent");
        featureIDs.Add("Os.VolumeDownLongEvent");
        featureIDs.Add("MaxVolIncreaseHI");
        featureIDs.Add("MaxVolDecreaseHI");
        return featureIDs;
    }

    private void ChangeFeatureValueStringToCrosVariant(List<IFeature> features, string featureId)
    {
        // Acts on the first feature with the given ID, and only when it and its value are the
        // concrete Feature and FeatureValue types; otherwise nothing changes.
        if (features.FirstOrDefault(f => f.FeatureID == featureId) is Feature originalFeature)
        {
            if (originalFeature.FeatureValue is FeatureValue originalFeatureValue)
            {
                // Only the VolumeDown, VolumeUp and MinimumVolume value IDs are remapped, and
                // other button actions keep their string ID. The object in the features list is
                // changed, so a row that later reads FeatureValueStringId shows the CROS text.
                if (originalFeatureValue.FeatureValueId == "VolumeDown")
                {
                    // CROS Volume down
                    originalFeatureValue.FeatureValueStringId = RunTimeStrings.CrosDown;
                }
                else if (originalFeatureValue.FeatureValueId == "VolumeUp")
                {
                    originalFeatureValue.FeatureValueStringId = RunTimeStrings.CrosUp;
                }
                else if (originalFeatureValue.FeatureValueId == "MinimumVolume")
                {
                    originalFeatureValue.FeatureValueStringId = RunTimeStrings.MinimumCros;
                }
            }
        }
    }

    public override void Dispose()
    {
        base.Dispose();
        // Removes the preview-section handler with the token stored in Initialize, so later
        // previews no longer rebuild this table.
        _EventAggregator.GetEvent<CombinedReportSectionEvent>()?.Unsubscribe(_PreviewSectionToken);
        RemoveStrings(typeof(TableSectionViewModel.RunTimeStringIDs));
        IsInitialized = false;
    }
}

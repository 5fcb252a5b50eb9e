/*
 * Builds the list of feature statuses shown when the user is asked to confirm turning off
 * device-to-device features, and decides whether an extra multi-button warning row is shown. The
 * constructor checks its dependencies, loads design-time or run-time string IDs, creates the Yes
 * and No commands and then fills the list once, so the list is complete as soon as construction
 * finishes. Yes and No pass true or false to CloseWindow. The owning window reads
 * DisplayMultiButtonWarning after construction to size itself.
 */
using System;
using System.Linq;
using System.Windows;
using CyveZo.Fuse.Common;
using CyveZo.Fuse.Common.Validation;
using CyveZo.Fuse.DeviceManager.UI.ViewModels;
using CyveZo.Fuse.DomainServices;
using CyveZo.Fuse.DomainSupport;
using CyveZo.Fuse.Library.StringService;
using CyveZo.Fuse.UI.Support;
using ISession = CyveZo.Fuse.Domain.Interfaces.ISession;

namespace CyveZo.Fuse.UI.CustomControls.EarToEar;

public class E2EDisableConfirmViewModel : BaseViewModel
{
    public static readonly DependencyProperty AvailableWarningsProperty =
        DependencyProperty.Register("AvailableWarnings", typeof(ObservableList<E2EFeatureStatus>),
            typeof(E2EDisableConfirmViewModel));

    public static readonly DependencyProperty DisplayMultiButtonWarningProperty =
        DependencyProperty.Register("DisplayMultiButtonWarning", typeof(bool), typeof(E2EDisableConfirmViewModel),
            new UIPropertyMetadata(false));

    /// <summary>
    /// The one-pixel default keeps the warning row collapsed until EvaluateFeatures switches it to
    /// Auto.
    /// </summary>
    public static readonly DependencyProperty MultiButtonWarningRowHeightProperty =
        DependencyProperty.Register("MultiButtonWarningRowHeight", typeof(GridLength), typeof(E2EDisableConfirmViewModel),
            new UIPropertyMetadata(new GridLength(1, GridUnitType.Pixel)));

    private readonly CyveZo.Fuse.Common.Validation.ArgumentValidator _Validator = new();
    private readonly E2EFeatureStatusRetriever _Assembler;
    private readonly IFeatureService _FeatureService;
    private readonly IFeatureRetrievalService _RetrievalService;
    private readonly ISession _Session;

    public E2EDisableConfirmViewModel(E2EFeatureStatusRetriever assembler, IFeatureService featureService,
        IFeatureRetrievalService retrievalService, IStringServiceManager stringService, DelegateCommand closeCommand,
        ISession session) : base(stringService, closeCommand)
    {
        // closeCommand is not checked here; it goes straight to the base constructor.
        _Validator.VerifyParamsNonNull(assembler, featureService, retrievalService, stringService, session);

        _Assembler = assembler;

        _FeatureService = featureService;

        _RetrievalService = retrievalService;

        _Session = session;

        // In design mode the strings carry literal text; at run time they are numeric string IDs.
        if (IsInDesignMode)
        {
            InitializeDesignFields();
        }
        else
        {
            InitializeRunTimeFields();
        }

        CreateCommands();

        // This must run after the fields above are assigned, because it reads the session, the
        // assembler and both services.
        EvaluateFeatures();
    }

    public ObservableList<E2EFeatureStatus> AvailableWarnings
    {
        get => (ObservableList<E2EFeatureStatus>)GetValue(AvailableWarningsProperty);
        set => SetValue(AvailableWarningsProperty, value);
    }

    public bool DisplayMultiButtonWarning
    {
        get => (bool)GetValue(DisplayMultiButtonWarningProperty);
        set => SetValue(DisplayMultiButtonWarningProperty, value);
    }

    public GridLength MultiButtonWarningRowHeight
    {
        get => (GridLength)GetValue(MultiButtonWarningRowHeightProperty);
        set => SetValue(MultiButtonWarningRowHeightProperty, value);
    }

    private void EvaluateFeatures()
    {
        // A new list replaces any earlier one. The order of the Add calls below is the order of
        // the entries.
        AvailableWarnings = new ObservableList<E2EFeatureStatus>();

        // Both ActiveProductLeft and ActiveProductRight are dereferenced without a null check, so
        // both sides need an active product. If either side is CustomBass3, the E2E.IsMSPBEnabled
        // and AdaptiveDirectionality entries are left out.
        bool isCustomBass3 = (_Session.ActiveProductLeft.ProductStore.IsCustomBass3 || _Session.ActiveProductRight.ProductStore.IsCustomBass3);

        if (!isCustomBass3)
        {
            AvailableWarnings.Add(_Assembler.BuildFeatureStatus("E2E.IsMSPBEnabled"));
        }

        if (IsClassifierSyncVisible())
        {
            AvailableWarnings.Add(_Assembler.BuildFeatureStatus("E2E.EVFT.Synchronized"));
        }

        AvailableWarnings.Add(_Assembler.BuildFeatureStatus("E2E.SynchronizedAutosteering"));

        AvailableWarnings.Add(_Assembler.BuildFeatureStatus("NaturalDirectionality"));

        AvailableWarnings.Add(_Assembler.BuildFeatureStatus("E2E.IsMSVCEnabled"));

        AvailableWarnings.Add(_Assembler.BuildFeatureStatus("E2E.TSG.EnvironmentalSynchronized"));

        if (!isCustomBass3)
        {
            AvailableWarnings.Add(_Assembler.BuildFeatureStatus("AdaptiveDirectionality"));
        }

        AvailableWarnings.Add(_Assembler.BuildFeatureStatus("AutoPhoneLevel"));

        AvailableWarnings.Add(_Assembler.BuildFeatureStatus("Satisfy.SyncEnabled"));

        // This only ever turns the warning on; nothing here sets it back to false.
        if (IsMultiButtonWarningNeeded())
        {
            DisplayMultiButtonWarning = true;

            // Auto lets the row grow to fit the warning text instead of the one-pixel default.
            MultiButtonWarningRowHeight = new GridLength(1, GridUnitType.Auto);
        }
    }

    private bool IsClassifierSyncVisible()
    {
        // The entry is hidden only when the preference exists as a PreferenceBool whose Value is
        // true. A missing preference, or one of another type, leaves it visible.
        return _Session.FindPreference("DoNotShowClassifierSync") is not PreferenceBool doNotShow || !doNotShow.Value;
    }

    /// <summary>
    /// This returns true when both ears have toggle-button features and CompareFeatureValues
    /// returns false for the multi-button feature IDs. For example, if either side has no toggle
    /// buttons, the result is false without any comparison.
    /// </summary>
    public bool IsMultiButtonWarningNeeded()
    {
        bool hasMultiButton = IsMultiButtonSupportedOnBothSides();

        return (hasMultiButton && !_FeatureService.CompareFeatureValues(E2EFeatureStatusRetriever.MultiButtonFeatureIds));
    }

    private bool IsMultiButtonSupportedOnBothSides()
    {
        return (HasMultibuttonFeatures(EarSide.RIGHT_EAR) && HasMultibuttonFeatures(EarSide.LEFT_EAR));
    }

    private bool HasMultibuttonFeatures(EarSide side)
    {
        // If Get returns null, the ?. makes the count null, and null > 0 is false, so that side
        // counts as having no toggle-button features.
        return _RetrievalService.Get(side, f => f.UICategory == "ToggleButton")?.Count() > 0;
    }

    private void InitializeDesignFields()
    {
        AddStrings(typeof(DesignTimeStringIDs));
    }

    private void InitializeRunTimeFields()
    {
        AddStrings(typeof(RunTimeStringIDs));
    }

    private void CreateCommands()
    {
        // Yes passes true to CloseWindow and No passes false. The window that opens this dialog
        // reads DialogResult as the confirmation.
        YesCommand = new DelegateCommand(o => { ExecuteYesNoCommand(true); });

        NoCommand = new DelegateCommand(o => { ExecuteYesNoCommand(false); });
    }

    private void ExecuteYesNoCommand(bool value)
    {
        CloseWindow(value);
    }

    public DelegateCommand YesCommand { get; private set; }

    public DelegateCommand NoCommand { get; private set; }

    /// <summary>
    /// These are the numeric string IDs registered through AddStrings at run time.
    /// </summary>
    internal static class RunTimeStringIDs
    {
        public const string DialogTitle = "6958";
        public const string AreYouSureMsg = "6959";
        public const string MultiBtnMsg = "6967";
        public const string NoUndo = "6979";
        public const string Yes = "840";
        public const string No = "841";
    }

    /// <summary>
    /// At design time each entry pairs a lookup key with literal display text.
    /// </summary>
    internal static class DesignTimeStringIDs
    {
        public static readonly Tuple<string, ObjectName> Yes = new Tuple<string, ObjectName>("Yes", new ObjectName(-1, "Yes"));
        public static readonly Tuple<string, ObjectName> No = new Tuple<string, ObjectName>("No", new ObjectName(-1, "No"));
        public static readonly Tuple<string, ObjectName> WindowCaption = new Tuple<string, ObjectName>("NoUndo", new ObjectName(-1, "These actions cannot be undone."));
        public static readonly Tuple<string, ObjectName> PasteSource = new Tuple<string, ObjectName>("MultiBtnMsg", new ObjectName(-1, "It is highly recommended that Multi-Function buttons be the same on both sides when device-to-device communication is disabled"));
        public static readonly Tuple<string, ObjectName> PasteTarget = new Tuple<string, ObjectName>("AreYouSureMsg", new ObjectName(-1, "Are you sure you want to disable the device-to-device communication features?"));
        public static readonly Tuple<string, ObjectName> DialogTitle = new Tuple<string, ObjectName>("DialogTitle", new ObjectName(-1, "Warning"));
    }
}

/*
 * Presents a dialog where the user picks one of three deactivation choices: the current curve
 * values, the end-point values or the start-point values, each paired with a localized label.
 * Initialize registers the string IDs, builds the option list and selects its first entry. Every
 * selection is copied into the dialog context when that context is a SatisfyDeactivationContext,
 * which is how the caller receives the choice. Save closes the dialog with ButtonResult.Yes and
 * Cancel closes it with ButtonResult.Cancel; neither adds any data of its own to the close
 * request.
 */
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows.Input;
using Prism.Commands;
using Prism.Regions;
using Prism.Services.Dialogs;
using CyveZo.Fuse2.Satisfy.Models;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse3.Dialogs.Interfaces;
using CyveZo.Fuse3.Logging.Interfaces;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.Logging.Interfaces;

namespace CyveZo.Fuse2.Satisfy.ViewModels;

public class SatisfyDeactivateViewModel : BaseViewModel
{
    private readonly ICyveZoLogger _Logger;
    /// <summary>
    /// Filled by InitializeDeactivateOptions in a fixed order: Current, EndNone, Start. Index 0 is
    /// therefore the Current entry.
    /// </summary>
    private ObservableCollection<Tuple<SatisfyCurves, ObjectName>> _SatisfyDeactivateOptions = new ObservableCollection<Tuple<SatisfyCurves, ObjectName>>();
    public ObservableCollection<Tuple<SatisfyCurves, ObjectName>> SatisfyDeactivateOptions { get => _SatisfyDeactivateOptions; set => _SatisfyDeactivateOptions = value; }

    private Tuple<SatisfyCurves, ObjectName> _SelectedSatisfyDeactivateOption;
    private Tuple<SatisfyCurves, ObjectName> _DefaultSatisfyDeactivateOption;
    public Tuple<SatisfyCurves, ObjectName> SelectedSatisfyDeactivateOption
    {
        get => _SelectedSatisfyDeactivateOption;
        set
        {
            SetProperty(ref _SelectedSatisfyDeactivateOption, value);
            // The type pattern already rules out null. For any other context type, or no context
            // at all, the selection stays local to this view model.
            if (DialogContext is not null and SatisfyDeactivationContext)
            {
                (DialogContext as SatisfyDeactivationContext).Context = _SelectedSatisfyDeactivateOption;
            }
        }
    }
    public Tuple<SatisfyCurves, ObjectName> DefaultSatisfyDeactivateOption { get => _DefaultSatisfyDeactivateOption; set => SetProperty(ref _DefaultSatisfyDeactivateOption, value); }

    public ICommand SaveCommand { get; }
    public ICommand CancelCommand { get; }



    public SatisfyDeactivateViewModel(IStringServiceManager stringService, ICyveZoDialogService cyvezoDialogService, ICyveZoLogger logger, RegionManager regionManager)
       : base(stringService, cyvezoDialogService)
    {
        _Logger = logger;
        // Both commands wrap an async close request in Await(), so the command handlers themselves
        // stay synchronous.
        SaveCommand = new DelegateCommand(() => OnSave().Await());
        CancelCommand = new DelegateCommand(() => OnCancel().Await());
    }

    public override void Initialize()
    {
        base.Initialize();

        // Design mode registers DesignTimeStringIDs instead of the runtime IDs.
        if (IsInDesignMode)
        {
            AddStrings(typeof(DesignTimeStringIDs));
        }
        else
        {
            AddStrings(typeof(RunTimeStringIDs));
        }

        // Must run before the next line, which indexes element 0 and would throw on an empty list.
        InitializeDeactivateOptions();

        // Assigning through the property, not the field, also pushes the first option into the
        // dialog context when one is already set.
        SelectedSatisfyDeactivateOption = SatisfyDeactivateOptions[0]; //Do this to set initial state of SegmentedControl
    }

    private Task OnSave()
    {
        return RaiseRequestClose(new DialogResult(ButtonResult.Yes), null);
    }

    private Task OnCancel()
    {
        return RaiseRequestClose(new DialogResult(ButtonResult.Cancel), null);
    }

    private void InitializeDeactivateOptions()
    {
        // Kept in a local so DefaultSatisfyDeactivateOption refers to the same tuple instance as
        // the first list entry.
        var currentValues = new Tuple<SatisfyCurves, ObjectName>(SatisfyCurves.Current, GetString(RunTimeStringIDs.CurrentValuesText));
        SatisfyDeactivateOptions.Add(currentValues);
        SatisfyDeactivateOptions.Add(new Tuple<SatisfyCurves, ObjectName>(SatisfyCurves.EndNone, GetString(RunTimeStringIDs.EndPointValuesText)));
        SatisfyDeactivateOptions.Add(new Tuple<SatisfyCurves, ObjectName>(SatisfyCurves.Start, GetString(RunTimeStringIDs.StartPointValuesText)));
        DefaultSatisfyDeactivateOption = currentValues;

        _Logger.Log("Opening Satisfy deactivate dialog.", Category.Debug);
    }

    /// <summary>
    /// Each entry pairs the name of a RunTimeStringIDs constant with an ObjectName built from -1L
    /// and that same name.
    /// </summary>
    internal static class DesignTimeStringIDs
    {
        public static readonly Tuple<string, ObjectName> SetTheGainToMatchText = new Tuple<string, ObjectName>(nameof(RunTimeStringIDs.SetTheGainToMatchText), new ObjectName(-1L, nameof(RunTimeStringIDs.SetTheGainToMatchText)));
        public static readonly Tuple<string, ObjectName> CurrentValuesText = new(nameof(RunTimeStringIDs.CurrentValuesText), new ObjectName(-1L, nameof(RunTimeStringIDs.CurrentValuesText)));
        public static readonly Tuple<string, ObjectName> EndPointValuesText = new(nameof(RunTimeStringIDs.EndPointValuesText), new ObjectName(-1L, nameof(RunTimeStringIDs.EndPointValuesText)));
        public static readonly Tuple<string, ObjectName> StartPointValuesText = new(nameof(RunTimeStringIDs.StartPointValuesText), new ObjectName(-1L, nameof(RunTimeStringIDs.StartPointValuesText)));
    }

    /// <summary>
    /// IDs resolved through GetString. Save and Cancel are not read by the code in this class.
    /// </summary>
    internal static class RunTimeStringIDs
    {
        public const string SetTheGainToMatchText = "7976"; // "Set the gain to match..."
        public const string CurrentValuesText = "7977";
        public const string EndPointValuesText = "7978";
        public const string StartPointValuesText = "7979";
        public const string Save = "2184"; // "Save"
        public const string Cancel = "2190"; // "Cancel"
    }
}

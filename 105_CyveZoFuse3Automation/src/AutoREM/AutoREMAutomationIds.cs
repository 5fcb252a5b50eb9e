/*
 * Defines automation ids for the AutoREM screens and their sub-views. The screen ids Preparation,
 * TubeCalibration, UnaidedGain, InsertionGain and AdjustGain go through the navigation builder.
 * The chart, mute and exit-notification ids go through the general builder under the AutoREM class
 * name. The other classes here forward to AutoREMAutomationIds.ConstructAutomationId with their
 * own class name as a parent id, so their ids sit one level below the AutoREM scope. Each combo
 * box has a pair of fields: one id for the list and one base for per-item ids.
 */
using System;
using System.Runtime.CompilerServices;

namespace CyveZo.Fuse3.Automation.AutoREM;

public static class AutoREMAutomationIds
{
    // ------------------
    // Media Ids

    // Preparation
    public static readonly string Preparation = ConstructNavigationAutomationId();

    // TubeCalibration
    public static readonly string TubeCalibration = ConstructNavigationAutomationId();

    // UnaidedGain
    public static readonly string UnaidedGain = ConstructNavigationAutomationId();

    // InsertionGain
    public static readonly string InsertionGain = ConstructNavigationAutomationId();

    // AdjustGain
    public static readonly string AdjustGain = ConstructNavigationAutomationId();

    // Charts Id
    public static readonly string RightChart = ConstructAutomationId();
    public static readonly string LeftChart = ConstructAutomationId();

    // ------------------
    // Notification Actions

    // Mute Actions
    public static readonly string RightMuteAction = ConstructAutomationId();
    public static readonly string LeftMuteAction = ConstructAutomationId();

    // Exit
    public static readonly string ContinueAction = ConstructAutomationId();
    public static readonly string SaveAndCloseAction = ConstructAutomationId();
    public static readonly string SaveAction = ConstructAutomationId();
    public static readonly string CloseAction = ConstructAutomationId();

    // ------------------
    // Methods

    // ReSharper disable once NullableWarningSuppressionIsUsed
#pragma warning disable CS8625
    private static string ConstructNavigationAutomationId([CallerMemberName] string id = "")
#pragma warning restore CS8625
    {
        // The field name comes first and the class name second, so for example the navigation
        // builder receives ("TubeCalibration", "AutoREMAutomationIds").
        return NavigationAutomationIds.ConstructAutomationId(id, nameof(AutoREMAutomationIds));
    }

    // ReSharper disable once NullableWarningSuppressionIsUsed
#pragma warning disable CS8625
    internal static string ConstructAutomationId([CallerMemberName] string id = "", params string[] parentIds)
#pragma warning restore CS8625
    {
        return CyveZo.Fuse3.Automation.Automation.ConstructAutomationId(nameof(AutoREMAutomationIds), id, parentIds);
    }
}

public static class InsertionGainAutomationIds
{
    public static readonly string LowAction = ConstructAutomationId();
    public static readonly string MediumAction = ConstructAutomationId();
    public static readonly string HighAction = ConstructAutomationId();

    // ComboBox Fitting Type
    public static readonly string FittingTypeItems = ConstructAutomationId();
    /// <summary>
    /// This id serves only as the base for the per-item ids from GetFittingTypeItemsAutomationIds,
    /// while FittingTypeItems names the list itself.
    /// </summary>
    public static readonly string FittingTypeItemsAutomationIds = ConstructAutomationId();

    public static string GetFittingTypeItemsAutomationIds(string item)
    {
        // The first argument is the built base id, not its name, so each item id carries the full
        // scoped path of the combo box.
        return Automation.ConstructAutomationId(FittingTypeItemsAutomationIds, item);
    }

    // ComboBox Program
    public static readonly string ProgramItems = ConstructAutomationId();
    public static readonly string ProgramItemsAutomationIds = ConstructAutomationId();

    public static string GetProgramItemsAutomationIds(string item)
    {
        return Automation.ConstructAutomationId(ProgramItemsAutomationIds, item);
    }

    // ComboBox Signal Type
    public static readonly string SignalTypeItems = ConstructAutomationId();
    public static readonly string SignalTypeItemsAutomationIds = ConstructAutomationId();

    public static string GetSignalTypeItemsAutomationIds(string item)
    {
        return Automation.ConstructAutomationId(SignalTypeItemsAutomationIds, item);
    }


    // ReSharper disable once NullableWarningSuppressionIsUsed
#pragma warning disable CS8625
    private static string ConstructAutomationId([CallerMemberName] string id = "")
#pragma warning restore CS8625
    {
        // The caller's member name must be forwarded explicitly, because otherwise the inner
        // CallerMemberName would be this method's own name. For example, HighAction becomes the
        // general builder call ("AutoREMAutomationIds", "HighAction",
        // ["InsertionGainAutomationIds"]).
        return AutoREMAutomationIds.ConstructAutomationId(id, nameof(InsertionGainAutomationIds));
    }
}

/// <summary>
/// Preparation screen: ear selection and device type lists, each with a per-item helper.
/// </summary>
public static class PreparationAutomationIds
{
    public static readonly string EarSelectionItems = ConstructAutomationId();
    public static readonly string EarSelectionItemsAutomationIds = ConstructAutomationId();

    public static string GetEarSelectionItemsAutomationIds(string item)
    {
        return Automation.ConstructAutomationId(EarSelectionItemsAutomationIds, item);
    }

    public static readonly string DeviceTypeItems = ConstructAutomationId();
    public static readonly string DeviceTypeItemsAutomationIds = ConstructAutomationId();

    public static string GetDeviceTypeItemsAutomationIds(string item)
    {
        return Automation.ConstructAutomationId(DeviceTypeItemsAutomationIds, item);
    }

    // ReSharper disable once NullableWarningSuppressionIsUsed
#pragma warning disable CS8625
    private static string ConstructAutomationId([CallerMemberName] string id = "")
#pragma warning restore CS8625
    {
        // Same forwarding as in InsertionGainAutomationIds, with this class name as the parent id.
        return AutoREMAutomationIds.ConstructAutomationId(id, nameof(PreparationAutomationIds));
    }
}

public static class TubeCalibrationAutomationIds
{
    /// <summary>
    /// Single action id for the tube calibration step.
    /// </summary>
    public static readonly string Action = ConstructAutomationId();

    // ReSharper disable once NullableWarningSuppressionIsUsed
#pragma warning disable CS8625
    private static string ConstructAutomationId([CallerMemberName] string id = "")
#pragma warning restore CS8625
    {
        return AutoREMAutomationIds.ConstructAutomationId(id, nameof(TubeCalibrationAutomationIds));
    }
}

public static class UnaidedGainAutomationIds
{
    /// <summary>
    /// The field name Action is the same as in TubeCalibrationAutomationIds, so only the class name
    /// passed as parent id tells the two apart.
    /// </summary>
    public static readonly string Action = ConstructAutomationId();

    // ReSharper disable once NullableWarningSuppressionIsUsed
#pragma warning disable CS8625
    private static string ConstructAutomationId([CallerMemberName] string id = "")
#pragma warning restore CS8625
    {
        return AutoREMAutomationIds.ConstructAutomationId(id, nameof(UnaidedGainAutomationIds));
    }
}

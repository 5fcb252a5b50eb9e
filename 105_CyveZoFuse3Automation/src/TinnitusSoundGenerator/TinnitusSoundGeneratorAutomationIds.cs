/*
 * Builds tinnitus sound generator ids as "TinnitusSoundGeneratorAutomationIds" plus the field
 * name. Most groups pair an OnOff field with matching On and Off fields. One helper extends any
 * action id it is given with item parts.
 */
namespace CyveZo.Fuse3.Automation.TinnitusSoundGenerator;

public static class TinnitusSoundGeneratorAutomationIds
{
    /// <summary>
    /// Parent ids would go between the prefix and the field name; none are passed here.
    /// </summary>
    internal static string ConstructAutomationId([System.Runtime.CompilerServices.CallerMemberName] string id = "", params string[] parentIds)
        => Automation.ConstructAutomationId(nameof(TinnitusSoundGeneratorAutomationIds), id, parentIds);

    /// <summary>
    /// action is the prefix and the items follow it in order, with no suffix. Action OnOffAction
    /// with item "a" gives "TinnitusSoundGeneratorAutomationIds.OnOffAction.a". A blank action with
    /// no items gives string.Empty.
    /// </summary>
    public static string GetParameterizedAutomationIds(string action, params string[] items) => Automation.ConstructAutomationId(action, null, items);

    // OnOff Actions
    public static readonly string OnOffAction = ConstructAutomationId();
    public static readonly string OnAction = ConstructAutomationId();
    public static readonly string OffAction = ConstructAutomationId();

    // MicOnOff Actions
    public static readonly string MicOnOffAction = ConstructAutomationId();
    public static readonly string MicOnAction = ConstructAutomationId();
    public static readonly string MicOffAction = ConstructAutomationId();

    // NatucyveZosOnOff Actions
    public static readonly string NatucyveZosOnOffAction = ConstructAutomationId();
    public static readonly string NatucyveZosOnAction = ConstructAutomationId();
    public static readonly string NatucyveZosOffAction = ConstructAutomationId();

    // SyncOnOff Actions
    public static readonly string SyncOnOffAction = ConstructAutomationId();
    public static readonly string SyncOnAction = ConstructAutomationId();
    public static readonly string SyncOffAction = ConstructAutomationId();

    // Advanced Actions
    public static readonly string RightAdvancedOnOffAction = ConstructAutomationId();
    /// <summary>
    /// Right and left each have their own OnOff id, while AdvancedOnAction and AdvancedOffAction
    /// are single ids with no side.
    /// </summary>
    public static readonly string LeftAdvancedOnOffAction = ConstructAutomationId();
    public static readonly string AdvancedOnAction = ConstructAutomationId();
    public static readonly string AdvancedOffAction = ConstructAutomationId();

    // Others Actions
    public static readonly string AmplitudeModulationAction = ConstructAutomationId();
    public static readonly string NatucyveZosAction = ConstructAutomationId();
    public static readonly string NatucyveZosAdvancedAction = ConstructAutomationId();
}

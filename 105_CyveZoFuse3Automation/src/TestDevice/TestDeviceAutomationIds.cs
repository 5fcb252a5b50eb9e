/*
 * Builds test-device ids by passing each field name and "TestDeviceAutomationIds" to
 * ConnectionAutomationIds.ConstructAutomationId. A helper extends the program base id with items
 * and a side.
 */
using System.Runtime.CompilerServices;
using CyveZo.Fuse3.Automation.Connection;

namespace CyveZo.Fuse3.Automation.TestDevice;

public static class TestDeviceAutomationIds
{
    internal static string ConstructAutomationId([CallerMemberName] string id = "") => ConnectionAutomationIds.ConstructAutomationId(id, nameof(TestDeviceAutomationIds));

    /// <summary>
    /// side is the suffix, so it comes last: side "R" with item "a" gives the
    /// TestDeviceProgramAutomationIds value followed by ".a.R". Blank parts are dropped, and the
    /// base field is read at call time.
    /// </summary>
    public static string GetTestDeviceProgramAutomationIds(string side, params string[] items) => Automation.ConstructAutomationId(TestDeviceProgramAutomationIds, side, items);

    // Actions
    public static readonly string BackAction = ConstructAutomationId();

    public static readonly string IUnderstandAction = ConstructAutomationId();
    public static readonly string FinishTestingAction = ConstructAutomationId();
    public static readonly string UnsavedChangesExitAction = ConstructAutomationId();
    public static readonly string UnsavedChangesSaveAction = ConstructAutomationId();
    public static readonly string UnsavedChangesContinueAction = ConstructAutomationId();
    public static readonly string PatientSettingsRestoredAction = ConstructAutomationId();
    public static readonly string PatientSettingsRestoreErrorAction = ConstructAutomationId();
    public static readonly string TelecoilOnOffAction = ConstructAutomationId();
    /// <summary>
    /// ChangeTestProgram has no Action ending, but its id is built the same way from its field
    /// name.
    /// </summary>
    public static readonly string ChangeTestProgram = ConstructAutomationId();

    // TestDeviceProgramAutomationIds
    public static readonly string TestDeviceProgramAutomationIds = ConstructAutomationId();
}

/*
 * Builds the ids for the program strip: fixed ones from field names under the root
 * ProgramStripAutomationIds, and per-program ones made at call time. The call-time methods take a
 * base id, either Environments, ProgramSlot, SideSelectorAction or a caller-given command id. They
 * then add a program index and an environment name stripped of spaces, hyphens and plus signs.
 */
using System.Runtime.CompilerServices;

namespace CyveZo.Fuse3.Automation.Fitting;

public static class ProgramStripAutomationIds
{
    public static string ProgramEnvironmentsAutomationIds(string slot, string? envName)
    {
        // The slot gets a "P" prefix, and null envName becomes an empty string. For example, slot
        // "2" with envName "Speech in Noise+" sends "P2" and "SpeechinNoise".
        return Automation.ConstructAutomationId(Environments, "P" + slot, envName?.Replace(" ", string.Empty).Replace("-", string.Empty).Replace("+", string.Empty) ?? string.Empty);
    }

    public static string ProgramSlotsAutomationIds(string item)
    {
        return Automation.ConstructAutomationId(ProgramSlot, "P" + item);
    }

    /// <summary>
    /// envName defaults to an empty string, and null also becomes empty, so callers may leave out
    /// the environment.
    /// </summary>
    public static string GetProgramSlotCommandsIds(string programCommand, string programIndex, string? envName = "")
    {
        return Automation.ConstructAutomationId(programCommand, "P" + programIndex, envName?.Replace(" ", string.Empty).Replace("-", string.Empty).Replace("+", string.Empty) ?? string.Empty);
    }

    /// <summary>
    /// Puts side before programIndex, which is passed as given, and the cleaned envName last.
    /// </summary>
    public static string GetSideSelectorIds(string side, string programIndex, string? envName)
    {
        return Automation.ConstructAutomationId(SideSelectorAction, side, programIndex, envName?.Replace(" ", string.Empty).Replace("-", string.Empty).Replace("+", string.Empty) ?? string.Empty);
    }

    internal static string ConstructAutomationId([CallerMemberName] string id = "", params string[] parentIds)
    {
        return Automation.ConstructAutomationId(nameof(ProgramStripAutomationIds), id, parentIds);
    }

    /// <summary>
    /// Environments and ProgramSlot are the bases for the two slot methods above. Like every field
    /// here, each holds its own name passed as the id.
    /// </summary>
    public static readonly string Environments = ConstructAutomationId();
    public static readonly string ProgramSlot = ConstructAutomationId();
    public static readonly string AddPhoneNowAction = ConstructAutomationId();
    public static readonly string AddProgramAction = ConstructAutomationId();
    public static readonly string RemoveProgramAction = ConstructAutomationId();
    public static readonly string AutoRelate = ConstructAutomationId();

    public static readonly string LeftSelectAction = ConstructAutomationId();

    public static readonly string RightSelectAction = ConstructAutomationId();

    public static readonly string BothSelectAction = ConstructAutomationId();

    public static readonly string ProgramCommands = ConstructAutomationId();

    public static readonly string RemoveProgramSlot = ConstructAutomationId();

    public static readonly string SideSelectorAction = ConstructAutomationId();

    public static readonly string RemoveContextMenuAction = ConstructAutomationId();

    public static readonly string RecalculateContextMenuAction = ConstructAutomationId();

    public static readonly string CopyContextMenuAction = ConstructAutomationId();

    public static readonly string PasteContextMenuAction = ConstructAutomationId();
}

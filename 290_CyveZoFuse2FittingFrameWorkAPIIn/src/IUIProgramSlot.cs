/*
 * Describes one program slot as the UI sees it: its side, index, slot type, whether a program
 * occupies it and the program itself, plus an editable display name and environment selection.
 */
using System.Collections.Generic;
using CyveZo.Fuse2.Domain.Interfaces;
using CyveZo.Fuse3.Shared.Common;
using CyveZo.XPlatform.Common;

namespace CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;

public interface IUIProgramSlot
{
    /// <summary>
    /// Keys are short environment ids, the same type as EnvironmentId, each mapped to a string.
    /// </summary>
    Dictionary<short, string> AvailableEnvironments { get; }
    string EnvironmentDescriptionStringId { get; set; }
    short EnvironmentId { get; set; }
    bool HasProgramOnSlot { get; }
    string ProgramDisplayName { get; set; }
    int ProgramDisplayNameLength { get; }
    int ProgramIndex { get; }
    EarSide Side { get; }
    IUIProgram UIProgram { get; }
    UIProgramSlotType SlotType { get; }

    /// <summary>
    /// Get the translated Longname string.  Probably only for UI use.
    /// </summary>
    /// <returns></returns>
    string GetDisplayNameIdFromEnvironment();
}

/*
 * Defines a device handler for device programs per ear side: creating, fetching, starting,
 * deleting and synchronizing program wrappers, plus per-program blackboard properties and several
 * side-level settings. Reading, starting and synchronizing are asynchronous and return tasks,
 * while creation and lookup return IProgramWrapper objects synchronously.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using CyveZo.Fuse3.Shared.Common;
using CyveZo.XPlatform.Common;
using CyveZo.Fuse2.DeviceAccessLayer.Common;

namespace CyveZo.Fuse2.DeviceAccessLayer.Interfaces
{
    public interface IDevicePrograms : IDeviceHandler
    {
        bool IsDfsProgramRunning { get; }
        Task SynchronizeOffline();
        /// <summary>
        /// When programIndex is omitted the caller passes -1; a second overload below selects the
        /// program by ProgramWrapperType instead of by index.
        /// </summary>
        IProgramWrapper CreateProgram(EarSide side, int programIndex = -1);

        IProgramWrapper CreateTestProgram(EarSide side, int programIndex, string testName);
        IProgramWrapper CreateProgram(EarSide side, ProgramWrapperType programType);
        IProgramWrapper GetProgram(EarSide side, int index);
        IProgramWrapper GetMainProgram(EarSide side);
        /// <summary>
        /// forceRemove defaults to false, so callers must pass true explicitly to opt in.
        /// </summary>
        void DeleteProgram(IProgramWrapper program, bool forceRemove = false);
        void DeleteAllPrograms(EarSide side);
        Task<bool> FinalProgramAsync();
        Task<bool> ReadProgramsAsync(EarSide side = EarSide.Both);
        /// <summary>
        /// With no arguments both sides are started with right and left index 1; the two indexes
        /// are separate parameters, so each ear can be given a different program.
        /// </summary>
        Task<bool> StartProgramsAsync(EarSide side = EarSide.Both, int rightIndex = 1, int leftIndex = 1);
        Task<bool> StartProgramsAsync(EarSide side, ProgramWrapperType programType);
        void ResetRunningProgram(EarSide side);
        Task Synchronize();

        int GetActiveSlotCount(EarSide side, ProgramPresetMode presetMode);
        void RemoveExtraPrograms(EarSide side, ProgramPresetMode type);
        void MarkProgramsPresetModeOnLine(EarSide side, bool markDeviceExclusivePrograms = false);
        void MarkProgramsPresetModeOffline(EarSide side);
        List<IProgramWrapper> GetPrograms(EarSide side, bool setProgramIndex = true);
        void SyncronizeGNStandardFeatures(EarSide side, int programIndex, short envId = 0, bool dnrOn = false);
        void UpdateAssistPassCode(EarSide side, byte[] passcodeHash);
        void UpdateRemoteCtrlFlagsEnabledInGatt(EarSide side, bool isRFUEnabled, bool isRFTAllowed);
        bool GetRFUEnabledFromGatt(EarSide side);
        string UpdateBrandNameFromGatt(EarSide side);
        Task ReadPrograms(EarSide side);
        void UpdateLeaOtherIdInGatt(EarSide side, string leaOtherId, string leaOwnId);
        void ClearLeaIdsInGatt(EarSide side);
        void ClearBimodalPairing(EarSide side);
        void RemoveUnusedExtraPrograms(EarSide side);
        bool HasMaRIEWarning(EarSide side, int programIndex);
        Dictionary<string, string> GetDetectableReceiverLoggingProperties(EarSide side, int programIndex);
        void SetMuted(EarSide side, bool muted);
        /// <summary>
        /// The struct constraint limits this generic setter to value types; strings go through the
        /// separate string setter, which returns a bool where this one returns nothing.
        /// </summary>
        void SetProgramBlackboardProperty<T>(EarSide side, int programIndex, string propName, T propValue) where T : struct;
        bool SetProgramBlackboardPropertyString(EarSide side, int programIndex, string propName, string propValue);
        string GetProgramBlackboardPropertyString(EarSide side, int programIndex, string propName);
        IProgramWrapper GetDFSProgram(EarSide side);
        EarSide GetDFSProgramRunningSide();
    }
}

/*
 * Keeps a list of ProgramWrapper objects for each ear. The wrappers mirror the sound processing,
 * DFS and other programs of the hearing instruments in the fitting session, and the class uses
 * them to read, start, create, delete and final-program those programs through the session, the
 * device communicator and DeviceTask. Each side has its own lock object, which guards that side's
 * wrapper list, running-program cache and persisted slot counts; methods that change a list take
 * the lock and then fetch the list with useLock false. ReadPrograms rebuilds the wrappers from the
 * instrument, and FinalProgram marks flagged wrappers as presets, drops the rest, persists,
 * recounts slots and takes presets offline again. Other members edit GATT entries and blackboard
 * properties in memory, among them packing filtered BLE command values into per-program slices of
 * GNAllStdFeatures, which needs the feature lists that Initialize fills.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using CyveZo.Ratatosk.Fitting;
using CyveZo.Ratatosk.Product;
using CyveZo.Fuse2.DeviceAccessLayer.Interfaces;
using CyveZo.Ratatosk.NvramLayout;
using CyveZo.Ratatosk.Communication;
using CyveZo.Ratatosk.Numeric;
using CyveZo.Ratatosk;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.Logging.Interfaces;
using CyveZo.Fuse3.Logging;
using CyveZo.Fuse2.DeviceAccessLayer.Common;
using CyveZo.Fuse3.Shared.Common;
using CyveZo.XPlatform.Helpers;
using CyveZo.XPlatform.BleIdentifier;

namespace CyveZo.Fuse2.DeviceAccessLayer
{
    /// <summary>
    /// Manages the programs of the connected hearing instruments
    /// </summary>
    class DevicePrograms : DeviceHandler, Interfaces.IDevicePrograms
    {
        #region Fields

        #region variables

        /// <summary>
        /// Per-side lock objects. Methods choose one with side == Left ? left : right, so any side
        /// value other than Left, including Both, takes the right lock.
        /// </summary>
        private object _leftLockObject = new object();
        private object _rightLockObject = new object();

        /// <summary>
        /// Live per-side wrapper lists. GetProgramCollection returns these references rather than
        /// copies, so code that adds or removes entries holds the side lock for the whole change.
        /// ReadPrograms empties the list in place, and SetProgramCollection can replace the
        /// reference.
        /// </summary>
        private List<ProgramWrapper> _ProgramCollectionRight = new List<ProgramWrapper>();
        private List<ProgramWrapper> _ProgramCollectionLeft = new List<ProgramWrapper>();

        /// <summary>
        /// Program last recorded as running on each side by StartProgramsAsync. It is null after
        /// ResetRunningProgram, and GetDFSProgramRunningSide reads it to decide whether a DFS
        /// program runs.
        /// </summary>
        private CyveZo.Ratatosk.Product.HearingInstrumentProgram _RunningProgramLeft;
        private CyveZo.Ratatosk.Product.HearingInstrumentProgram _RunningProgramRight;

        /// <summary>
        /// Normal slot counts cached by ReadPersistedSlotCount from the instrument's readable
        /// ProgramsForPreset. They are 0 until the first read, and GetActiveSlotCount returns them
        /// under the side lock.
        /// </summary>
        private int _RightPersistedNormalProgramCount = 0;
        private int _LeftPersistedNormalProgramCount = 0;

        /// <summary>
        /// Accessory slot counts, cached the same way from the instrument's readable AutoPrograms.
        /// </summary>
        private int _RightPersistedAccessoryProgramCount = 0;
        private int _LeftPersistedAccessoryProgramCount = 0;


        /// <summary>
        /// Feature-name lists filled only by InitializeBleFeatures. FilterBleCommandsForInputMode
        /// uses them to decide which BLE commands go into a program's GNAllStdFeatures slice. The
        /// streamer list names the features that SetBleCommandOffsets leaves blank for program 6 on
        /// Dooku1-or-later platforms.
        /// </summary>
        private List<string> _BleStreamerRestrictedFeatures = new List<string>();
        private List<string> _BleRestrictedFeatures = new List<string>();
        private List<string> _BleNonRestrictedFeatures = new List<string>();

        #endregion

        #region consts

        /// <summary>
        /// Blackboard keys used by SetCurrentEnvironmentId and HasMaRIEWarning. The warning value
        /// "Full" is compared without regard to case.
        /// </summary>
        private const string _CurrentEnvironmentId = "CurrentEnvironmentId";
        private const string _MieWarning = "MieWarning";
        private const string _MieWarningValue = "Full";
        /// <summary>
        /// Key of the BLE command whose value takes the place of Pnr.Mode in the
        /// Bass7BilateralBeamformer input mode when dnrOn stays set.
        /// </summary>
        private const string _DeepNeuralNetworkNoiseReductionMode = "XDeepNeuralNetworkNoiseReductionModeRecipe";
        /// <summary>
        /// Divisors that NumberOfPrograms applies to the size of GNAllStdFeatures: 9 on
        /// Dooku1-or-later platforms, 8 otherwise. The 8 also bounds program indices to 1..8
        /// throughout the class, and DeleteProgram treats index 8 as independent.
        /// </summary>
        private const int _P6StdFeaturesCount = 8;
        private const int _DookuStdFeaturesCount = 9;

        /// <summary>
        /// Blackboard property names that GetDetectableReceiverLoggingProperties collects, in this
        /// order.
        /// </summary>
        private readonly List<string> _DETECTABLE_RECEIVER_LOGGING_PROPERTIES = new List<string>{"MieWarning",
                                                                                                           "MieBlendingFactorOwn",
                                                                                                           "MieBlendingFactorOther"};

        #endregion

        #endregion

        #region Constructors

        /// <summary>
        /// Constructor used by _DeviceManager
        /// </summary>
        /// <param name="deviceManager"></param>
        internal DevicePrograms(DeviceManager deviceManager)
            : base(deviceManager)
        { }

        #endregion

        #region Methods

        /// <summary>
        /// Initialize the class
        /// </summary>
        public override void Initialize()
        {
            // The base handler is set up first. The BLE feature lists are then filled here and
            // nowhere else, so BLE command filtering depends on Initialize having run.
            base.Initialize();
            InitializeBleFeatures();
        }

        #region interface members

        /// <summary>
        /// Finalizes the programs and saves settings to the device
        /// </summary>
        /// <returns></returns>
        public async Task<bool> FinalProgramAsync()
        {
            CyveZoLogger.Instance.Log("FinalProgram:: Begin", Category.Debug);
            // Becomes true only when the whole device lambda completes. If the lambda throws, the
            // exception leaves the method after the finally block, so the caller never sees false
            // for a failure inside the transfer.
            bool finalProgramResult = false;
            // Without a connected side or a device communicator the method does no device traffic
            // and returns false.
            if ((FittingSession.IsLeftConnected || FittingSession.IsRightConnected) &&
                 DeviceManager.DeviceFittingSession.DeviceCommunicator != null)
            {
                try
                {
                    // Info space, then patient consent, then final programming all run inside one
                    // data transfer on the connected side. FinalProgram logs exceptions from
                    // FinalProgramming instead of throwing, so a true result does not prove the
                    // instruments stored the data.
                    await DeviceTask.Run(() =>
                    {
                        DeviceManager.DeviceFittingSession.DeviceCommunicator.BeginDataTransfer(DeviceConnect.ConnectedSide.ToRatatoskSide());

                        // Write info space data to device
                        DeviceInfoSpace.WriteInfoSpaceData(EarSide.Both);

                        // Write patient consent data to device
                        DevicePatientConsent.WriteConsentData();

                        FinalProgram();

                        finalProgramResult = true;
                    }, "FinalProgramAsync", EarSide.None).ConfigureAwait(false);
                }
                finally
                {
                    // FinalizeDataTransfer runs even when the task throws, which closes the
                    // transfer opened by BeginDataTransfer.
                    this.DeviceManager.DeviceFittingSession.DeviceCommunicator.FinalizeDataTransfer(DeviceConnect.ConnectedSide.ToRatatoskSide());
                }
            }
            CyveZoLogger.Instance.Log("FinalProgram:: End", Category.Debug);
            return finalProgramResult;
        }

        /// <summary>
        /// Reads the programs from the device and pupulates
        /// the program collection.
        /// </summary>
        public Task<bool> ReadProgramsAsync(EarSide side = EarSide.Both)
        {
            // Runs on the thread pool. It returns false without opening a transfer when side is
            // None, when the connected side does not contain the requested side, or when device
            // communication is unavailable.
            return Task.Run(async () =>
            {
                bool result = false;
                if (side != EarSide.None &&
                    DeviceConnect.ConnectedSide.ContainsSide(side) &&
                    DeviceCommunication.IsAvailable())
                {
                    try
                    {
                        this.DeviceManager.DeviceFittingSession.DeviceCommunicator.BeginDataTransfer(side.ToRatatoskSide());
                        if (side.ContainsSide(EarSide.Right))
                        {
                            // The right side is read before the left, and both reads share the
                            // single transfer opened above. Each ReadPrograms call rebuilds that
                            // side's wrapper list.
                            await ReadPrograms(EarSide.Right);
                        }

                        if (side.ContainsSide(EarSide.Left))
                        {
                            await ReadPrograms(EarSide.Left);
                        }

                        // After the read, the info space of the read sides is reset to its cached
                        // data. The finally block closes the transfer even if a read throws, and
                        // the exception then faults the returned task.
                        DeviceInfoSpace.ResetToCachedInfoSpaceData(side);
                        result = true;
                    }
                    finally
                    {
                        this.DeviceManager.DeviceFittingSession.DeviceCommunicator.FinalizeDataTransfer(side.ToRatatoskSide());
                    }
                }
                return result;
            });
        }

        public async Task<bool> StartProgramsAsync(EarSide side = EarSide.Both,
            int rightIndex = 1, int leftIndex = 1)
        {
            // Starts as true, so the method also returns true when there is no session, no
            // connected side, or no program matched the indices.
            bool startProgramResult = true;
            if (FittingSession != null)
            {
                if (FittingSession.IsLeftConnected || FittingSession.IsRightConnected)
                {
                    HearingInstrumentProgram rightHiProgram = null;
                    // Programs are looked up by wrapper ProgramIndex. An index of 0 or below, or a
                    // side with no instrument, leaves that side's program null.
                    if (side.ContainsSide(EarSide.Right) && FittingSession.RightInstrument != null && rightIndex > 0)
                    {
                        rightHiProgram = GetProgramCollection(EarSide.Right).FirstOrDefault(p => p.ProgramIndex == rightIndex)?.Program;
                    }

                    HearingInstrumentProgram leftHiProgram = null;
                    if (side.ContainsSide(EarSide.Left) && FittingSession.LeftInstrument != null && leftIndex > 0)
                    {
                        leftHiProgram = GetProgramCollection(EarSide.Left).FirstOrDefault(p => p.ProgramIndex == leftIndex)?.Program;
                    }

                    // Narrows the target to the sides that actually found a program. For example,
                    // if right index 2 is found and left index 3 is not, the start runs for Right
                    // only and the left program is passed as null.
                    side = rightHiProgram != null ? (leftHiProgram != null ? EarSide.Both : EarSide.Right) :
                                (leftHiProgram != null ? EarSide.Left : EarSide.None);

                    if (side != EarSide.None)
                    {
                        // The mute decision is made once for the narrowed side, before the
                        // retries.
                        bool shouldMuteWhenStartingProgram = ShouldMuteWhenStartingProgram(side);

                        // Makes up to two start attempts. An exception is logged and marks the
                        // attempt failed. Each failure, including the second, is followed by a
                        // 3000 ms pause before the loop continues or ends.
                        for (int attempt = 0; attempt < 2; attempt++)
                        {
                            startProgramResult = true;
                            try
                            {
                                await DeviceTask.Run(() =>
                                {
                                    CyveZoLogger.Instance.Log($"StartProgram: SoundProcessing for {side}, rightIndex: {rightIndex}, leftIndex {leftIndex}", Category.Debug);
                                    FittingSession.StartProgram(new StartProgramOptions()
                                    {
                                        ShouldMuteWhenStartingProgram = shouldMuteWhenStartingProgram,
                                        ProgramType = ProgramType.SoundProcessing,
                                        Side = side.ToSide(),
                                        RightHearingInstrumentProgram = rightHiProgram,
                                        LeftHearingInstrumentProgram = leftHiProgram
                                    });
                                }, "StartProgramsAsync", EarSide.Both).ConfigureAwait(false);
                            }
                            catch (Exception ex)
                            {
                                CyveZoLogger.Instance.LogException(ex);
                                startProgramResult = false;
                            }
                            if (startProgramResult)
                            {
                                break;
                            }

                            await Task.Delay(3000);
                        }
                    }

                    // The running-program cache is updated after the attempts for every side that
                    // found a program. IsDfsProgramRunning and GetDFSProgramRunningSide read this
                    // cache.
                    if (rightHiProgram != null)
                    {
                        SetRunningProgram(EarSide.Right, rightHiProgram);
                    }

                    if (leftHiProgram != null)
                    {
                        SetRunningProgram(EarSide.Left, leftHiProgram);
                    }
                }
            }
            return startProgramResult;
        }

        /// <summary>
        /// Starts the program of the specified type in the fitting session
        /// on the sides that hold such a program.
        /// </summary>
        /// <param name="side"></param>
        /// <param name="programType"></param>
        /// <returns></returns>
        public async Task<bool> StartProgramsAsync(EarSide side, ProgramWrapperType programType)
        {
            bool startProgramResult = true;
            if (FittingSession.IsLeftConnected || FittingSession.IsRightConnected)
            {
                // Converts between the two enums by numeric value, so ProgramWrapperType members
                // must keep the same underlying values as ProgramType.
                ProgramType ratatoskProgramType = (ProgramType)programType;

                HearingInstrumentProgram rightHiProgram = null;
                if (side.ContainsSide(EarSide.Right) && FittingSession.RightInstrument != null)
                {
                    // Takes the first wrapper on each side whose program has the requested type,
                    // whatever its index.
                    rightHiProgram = GetProgramCollection(EarSide.Right).FirstOrDefault(p => p.Program.ProgramType == ratatoskProgramType)?.Program;
                }

                HearingInstrumentProgram leftHiProgram = null;
                if (side.ContainsSide(EarSide.Left) && FittingSession.LeftInstrument != null)
                {
                    leftHiProgram = GetProgramCollection(EarSide.Left).FirstOrDefault(p => p.Program.ProgramType == ratatoskProgramType)?.Program;
                }

                side = rightHiProgram != null ? (leftHiProgram != null ? EarSide.Both : EarSide.Right) :
                            (leftHiProgram != null ? EarSide.Left : EarSide.None);

                if (side != EarSide.None)
                {
                    // Muting is forced when the fitting-session node of the narrowed side reports
                    // a platform name starting with "C6". Otherwise the same rule applies as in
                    // the index-based overload.
                    bool shouldMuteWhenStartingProgram = DeviceDetect.GetFittingSessionNode(side)?.Platform?.Name.StartsWith("C6") == true || ShouldMuteWhenStartingProgram(side);

                    for (int attempt = 0; attempt < 2; attempt++)
                    {
                        startProgramResult = true;
                        try
                        {
                            await DeviceTask.Run(() =>
                            {
                                CyveZoLogger.Instance.Log($"StartProgram: Start {ratatoskProgramType} for {side}", Category.Debug);
                                FittingSession.StartProgram(new StartProgramOptions()
                                {
                                    ShouldMuteWhenStartingProgram = shouldMuteWhenStartingProgram,
                                    ProgramType = ratatoskProgramType,
                                    Side = side.ToSide(),
                                    RightHearingInstrumentProgram = rightHiProgram,
                                    LeftHearingInstrumentProgram = leftHiProgram
                                });
                                CyveZoLogger.Instance.Log($"StartProgram: started {ratatoskProgramType} for {side}", Category.Debug);
                            }, "StartProgramsAsync", EarSide.Both).ConfigureAwait(false);
                        }
                        catch (Exception ex)
                        {
                            CyveZoLogger.Instance.LogException(ex);
                            startProgramResult = false;
                        }
                        if (startProgramResult)
                        {
                            break;
                        }

                        await Task.Delay(3000);
                    }

                    if (rightHiProgram != null)
                    {
                        SetRunningProgram(EarSide.Right, rightHiProgram);
                    }

                    if (leftHiProgram != null)
                    {
                        SetRunningProgram(EarSide.Left, leftHiProgram);
                    }
                }
            }

            return startProgramResult;
        }

        /// <summary>
        /// Synchronizes the programs in the participating the FittingSession.
        /// </summary>
        /// <returns></returns>
        public async Task Synchronize()
        {
            if (FittingSession != null)
            {
                if (FittingSession.IsLeftConnected || FittingSession.IsRightConnected)
                {
                    try
                    {
                        // Binaural dynamic synchronization runs through DeviceTask. A failure is
                        // logged, with the inner exception's message preferred, and is not
                        // rethrown, so callers get no signal of it.
                        await DeviceTask.Run(() =>
                        {
                            FittingSession.Synchronize(Ratatosk.Product.SynchronizationType.BinauralDynamic);
                        }, "Synchronize", EarSide.None);
                    }
                    catch (Exception ex)
                    {
                        CyveZoLogger.Instance.Log("FittingSession.Synchronize exception: " + (ex.InnerException?.Message ?? ex.Message), Category.Error);
                    }
                }
            }
        }

        /// <summary>
        /// True while a DFS program runs on either side.
        /// </summary>
        public bool IsDfsProgramRunning => GetDFSProgramRunningSide() != EarSide.None;

        /// <summary>
        /// Returns the side of the currently running DFS program
        /// </summary>
        /// <returns></returns>
        public EarSide GetDFSProgramRunningSide()
        {
            // Checks each side's cached running program for DfsInitialization. Sides with no
            // program started since the last ResetRunningProgram never count.
            EarSide side = EarSide.None;
            side.IncludeIf(() => { return GetRunningProgram(EarSide.Left)?.ProgramType == ProgramType.DfsInitialization; }, EarSide.Left);
            side.IncludeIf(() => { return GetRunningProgram(EarSide.Right)?.ProgramType == ProgramType.DfsInitialization; }, EarSide.Right);
            return side;
        }

        /// <summary>
        /// Returns the active simple non streaming program slots on the device
        /// </summary>
        /// <param name="side"></param>
        /// <param name="presetMode"></param>
        /// <returns></returns>
        public int GetActiveSlotCount(EarSide side, ProgramPresetMode presetMode)
        {
            // Returns the cached count without reading the device. Any side other than Right or
            // Left, and any mode other than Normal or AutoProgram, gives 0.
            int ret = 0;

            if (side == EarSide.Right)
            {
                lock (_rightLockObject)
                {
                    if (presetMode == ProgramPresetMode.Normal)
                    {
                        ret = _RightPersistedNormalProgramCount;
                    }
                    else if (presetMode == ProgramPresetMode.AutoProgram)
                    {
                        ret = _RightPersistedAccessoryProgramCount;
                    }
                }
            }
            else if (side == EarSide.Left)
            {
                lock (_leftLockObject)
                {
                    if (presetMode == ProgramPresetMode.Normal)
                    {
                        ret = _LeftPersistedNormalProgramCount;
                    }
                    else if (presetMode == ProgramPresetMode.AutoProgram)
                    {
                        ret = _LeftPersistedAccessoryProgramCount;
                    }
                }
            }

            return ret;
        }

        /// <summary>
        /// Removes the extra programs from the in memory Hearing Instruments.
        /// </summary>
        /// <param name="side">Side</param>
        public void RemoveExtraPrograms(EarSide side, ProgramPresetMode type)
        {
            // Acts only on a single side. AutoProgram removes accessory presets other than preset
            // 4; every other mode removes unflagged normal wrappers.
            if (side.IsMonaural())
            {
                if (type == ProgramPresetMode.AutoProgram)
                {
                    RemoveExtraAccessoryPrograms(side);
                }
                else
                {
                    RemoveExtraNormalPrograms(side);
                }
            }
        }

        /// <summary>
        /// Resets the cached program that is currently running in the
        /// function space
        /// </summary>
        /// <param name="side"></param>
        public void ResetRunningProgram(EarSide side)
        {
            // Clears the running-program cache for each side the value contains, so Both clears
            // both sides.
            if (side.ContainsSide(EarSide.Right))
            {
                SetRunningProgram(EarSide.Right, null);
            }

            if (side.ContainsSide(EarSide.Left))
            {
                SetRunningProgram(EarSide.Left, null);
            }
        }

        /// <summary>
        /// Returns the collection of program wrappers, respectively
        /// for Right and Left
        /// </summary>
        /// <returns>List<IProgramWrapper></returns>
        public List<IProgramWrapper> GetPrograms(EarSide side, bool setProgramIndex = true)
        {
            try
            {
                // For a side that is not a single ear the collection is null, and the method falls
                // through to return null.
                List<ProgramWrapper> collection = GetProgramCollection(side);
                if (collection != null)
                {
                    // Sorting uses the indices as they are before the reassignment below, so the
                    // returned order reflects the old indices.
                    List<ProgramWrapper> programs = collection.Where(p => p.Program != null && p.Program.ProgramType == ProgramType.SoundProcessing)
                        .OrderBy(p => p.ProgramIndex).ToList();

                    if (setProgramIndex)
                    {
                        // The wrappers are the same objects held in the side's collection, so the
                        // new index sticks. For example, a program with PresetNumber 2 gets index
                        // 3. Programs with NoPreset keep their current index.
                        programs?.ForEach(program =>
                        {
                            if (program.Program.PresetType != PresetType.NoPreset)
                            {
                                program.ProgramIndex = program.Program.PresetNumber + 1;
                            }
                        });

                    }
                    return programs.Cast<Interfaces.IProgramWrapper>().ToList();
                }
            }
            catch (Exception ex)
            {
                CyveZoLogger.Instance.LogException(ex);
            }
            // Null is returned on exceptions and for non-monaural sides; callers must handle it.
            return null;
        }

        /// <summary>
        /// Syncronizes GN standard feature values into the specified program.
        /// </summary>
        /// <param name="side">The side.</param>
        /// <param name="programIndex">The program program.</param>
        public void SyncronizeGNStandardFeatures(EarSide side, int programIndex, short envId = 0, bool dnrOn = false)
        {
            if (side.IsMonaural())
            {
                // Works only on a single side, and only if a sound processing wrapper with this
                // index exists. Each missing prerequisite below (GATT item in the fitting block, a
                // DSP synchronizer with BLE commands, the GNAllStdFeatures entry) makes the method
                // return silently.
                ProgramWrapper programWrapper = GetProgram(side, programIndex) as ProgramWrapper;
                if (programWrapper != null)
                {
                    HearingInstrumentProgram hiProgram = programWrapper.Program;
                    // The GATT layout comes from the program's blackboard storage layout, not from
                    // the instrument-level layout used by the passcode and remote-control methods.
                    GattDatabaseLayoutItem gattItem = hiProgram.Blackboard.StorageLayout.LayoutItems.Values.FirstOrDefault(l => l is GattDatabaseLayoutItem && l.IsInFittingBlock) as GattDatabaseLayoutItem;
                    if (gattItem == null)
                    {
                        return;
                    }

                    DspCommandSynchronizer dspSync = hiProgram.Blackboard.Synchronizers.Values.FirstOrDefault(s => s is DspCommandSynchronizer) as DspCommandSynchronizer;
                    if (dspSync == null || dspSync.BleCommands == null || !dspSync.BleCommands.Any())
                    {
                        return;
                    }

                    GattEntry stdFeatures = gattItem.Entries.FirstOrDefault(e => e.Name == "GNAllStdFeatures");
                    if (stdFeatures == null)
                    {
                        return;
                    }

                    // Program 1 resets the whole entry to 0xFF, which wipes every other program's
                    // slice. Programs synchronized before program 1 in the same pass lose their
                    // bytes. For example, a 72-byte entry becomes 72 bytes of 0xFF.
                    if (programIndex == 1)
                    {
                        byte[] defaultData = Enumerable.Repeat((byte)0xFF, (int)stdFeatures.Size).Take((int)stdFeatures.Size).ToArray();
                        stdFeatures.Value = defaultData;
                    }
                    // Writes this program's slice of filtered BLE command values into the entry;
                    // see SetBleCommandOffsets for how the offsets are chosen.
                    SetBleCommandOffsets(hiProgram, programIndex, dspSync, stdFeatures, side, dnrOn);

                    // An envId of 0 leaves CurrentEnvironmentId untouched.
                    if (envId != 0)
                    {
                        SetCurrentEnvironmentId(hiProgram, envId);
                    }
                }
            }
        }

        /// <summary>
        /// Gets the detectable receiver logging properties from the program Blackboard
        /// </summary>
        /// <param name="side"></param>
        /// <param name="programIndex"></param>
        /// <returns></returns>
        public Dictionary<string, string> GetDetectableReceiverLoggingProperties(EarSide side, int programIndex)
        {
            ProgramWrapper programWrapper = GetProgram(side, programIndex) as ProgramWrapper;
            HearingInstrumentProgram hiProgram = programWrapper?.Program;
            // Logs an error and returns null when the wrapper, program, blackboard or property map
            // is missing. This differs from the empty dictionary a caller might expect.
            if (hiProgram?.Blackboard?.Properties == null)
            {
                CyveZoLogger.Instance.Log($"GetDetectableReceiverLoggingProperties failed, programIndex={programIndex}, program={programWrapper}, hiProgram={hiProgram}", Category.Error);
                return null;
            }

            var detectableReceiverLoggingProperties = new Dictionary<string, string>();
            // GetProgramBlackboardProperty returns an empty string rather than null for a missing
            // key. So every listed name gets an entry, with an empty value when the property is
            // absent.
            foreach (var logProperty in _DETECTABLE_RECEIVER_LOGGING_PROPERTIES)
            {
                var propValue = GetProgramBlackboardProperty(hiProgram, logProperty);
                if (propValue != null)
                    detectableReceiverLoggingProperties.Add(logProperty, propValue);
            }

            return detectableReceiverLoggingProperties;
        }

        private string GetProgramBlackboardProperty(HearingInstrumentProgram hiProgram, string propName)
        {
            // Returns an empty string when the program, blackboard or key is missing. It returns a
            // single space when the stored property or its value is null.
            var propValue = string.Empty;
            if (hiProgram?.Blackboard?.Properties?.ContainsKey(propName) == true)
            {
                propValue = hiProgram.Blackboard.Properties[propName]?.Value?.ToString() ?? " ";
            }

            return propValue;
        }

        /// <summary>
        /// Sets the program blackboard property.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="side">The side.</param>
        /// <param name="programIndex">Index of the program.</param>
        /// <param name="propName">Name of the property.</param>
        /// <param name="propValue">The property value.</param>
        public void SetProgramBlackboardProperty<T>(EarSide side, int programIndex, string propName, T propValue)
            where T : struct
        {
            ProgramWrapper programWrapper = GetProgram(side, programIndex) as ProgramWrapper;
            if (programWrapper != null)
            {
                // The struct is boxed into the blackboard value. An unknown key leaves the
                // blackboard unchanged and gives no signal.
                HearingInstrumentProgram hiProgram = programWrapper.Program;
                if (hiProgram?.Blackboard?.Properties?.ContainsKey(propName) == true)
                {
                    hiProgram.Blackboard.Properties[propName].Value = propValue;
                }
            }
        }

        public bool SetProgramBlackboardPropertyString(EarSide side, int programIndex, string propName, string propValue)
        {
            // Returns true only when the wrapper exists and the key is present, which means the
            // value was written.
            bool ret = false;
            ProgramWrapper programWrapper = GetProgram(side, programIndex) as ProgramWrapper;
            if (programWrapper != null)
            {
                HearingInstrumentProgram hiProgram = programWrapper.Program;
                if (hiProgram?.Blackboard?.Properties?.ContainsKey(propName) == true)
                {
                    hiProgram.Blackboard.Properties[propName].Value = propValue;
                    ret = true;
                }
            }

            return ret;
        }

        public string GetProgramBlackboardPropertyString(EarSide side, int programIndex, string propName)
        {
            // Returns an empty string when the wrapper or key is missing; otherwise returns the
            // stored value's string form.
            string ret = string.Empty;
            ProgramWrapper programWrapper = GetProgram(side, programIndex) as ProgramWrapper;
            if (programWrapper != null)
            {
                HearingInstrumentProgram hiProgram = programWrapper.Program;
                if (hiProgram?.Blackboard?.Properties?.ContainsKey(propName) == true)
                {
                    ret = hiProgram.Blackboard.Properties[propName].Value.ToString();
                }
            }

            return ret;
        }

        public bool HasMaRIEWarning(EarSide side, int programIndex)
        {
            ProgramWrapper programWrapper = GetProgram(side, programIndex) as ProgramWrapper;
            HearingInstrumentProgram hiProgram = programWrapper?.Program;
            // A missing property reads as an empty string and so counts as no warning. The
            // comparison with "Full" upper-cases both sides, so "full" also matches.
            var propValue = GetProgramBlackboardProperty(hiProgram, _MieWarning);
            CyveZoLogger.Instance.Log("DFSCalibration:: ***HasMaRIEWarning: MieWarning for Side: " + side.ToString() + " Program " + programIndex.ToString() + " Value: " + propValue, Category.Debug);
            return propValue.ToUpper().Equals(_MieWarningValue.ToUpper());
        }

        private void SetCurrentEnvironmentId(HearingInstrumentProgram hiProgram, short envId)
        {
            if (hiProgram?.Blackboard?.Properties != null && envId != 0)
            {
                // Both values go through Convert.ToInt16, and the property is written only when
                // its key exists and the stored value differs.
                if (hiProgram.Blackboard.Properties.ContainsKey(_CurrentEnvironmentId) &&
                    Convert.ToInt16(hiProgram.Blackboard.Properties[_CurrentEnvironmentId].Value) != Convert.ToInt16(envId))
                {
                    hiProgram.Blackboard.Properties[_CurrentEnvironmentId].Value = Convert.ToInt16(envId);
                }
            }
        }

        /// <summary>
        /// Updates the passcode in gatt to assit adjust own voice function.
        /// </summary>
        /// <param name="side">The side: left or right.</param>
        /// <param name="passcodeHash">The passcode hash.</param>
        public void UpdateAssistPassCode(EarSide side, byte[] passcodeHash)
        {
            if (side.IsMonaural())
            {
                // Uses the instrument-level storage layout. The hash array is stored as given, and
                // a missing GNPassCode entry is skipped without notice.
                HearingInstrument hi = DeviceSession.GetHearingInstrument(side);
                if (hi != null)
                {
                    GattDatabaseLayoutItem gattItem = hi.StorageLayout.LayoutItems.Values.FirstOrDefault(l => l is GattDatabaseLayoutItem && l.IsInFittingBlock) as GattDatabaseLayoutItem;
                    if (gattItem == null)
                    {
                        return;
                    }

                    GattEntry passCodeEntry = gattItem.Entries.FirstOrDefault(e => e.Name == "GNPassCode");
                    if (passCodeEntry != null)
                    {
                        passCodeEntry.Value = passcodeHash;
                    }
                }
            }
        }

        public void UpdateRemoteCtrlFlagsEnabledInGatt(EarSide side, bool isRFUEnabled, bool isRFTAllowed)
        {
            try
            {
                if (side.IsMonaural())
                {
                    HearingInstrument hi = DeviceSession.GetHearingInstrument(side);

                    if (hi == null)
                    {
                        return;
                    }

                    GattDatabaseLayoutItem gattItem = hi.StorageLayout.LayoutItems.Values.FirstOrDefault(l => l is GattDatabaseLayoutItem && l.IsInFittingBlock) as GattDatabaseLayoutItem;

                    if (gattItem == null)
                    {
                        return;
                    }

                    GattEntry remoteFlagsEntry = gattItem.Entries.FirstOrDefault(e => e.Name == "GNRemoteCtrl");
                    if (remoteFlagsEntry != null)
                    {
                        // Two-byte layout: byte 0 holds the RFT-allowed flag and byte 1 the
                        // RFU-enabled flag, each as 1 for true and 0 for false via Convert.ToByte.
                        byte[] data = new byte[2];

                        data[0] = Convert.ToByte(isRFTAllowed);
                        data[1] = Convert.ToByte(isRFUEnabled);

                        remoteFlagsEntry.Value = data;
                    }
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        public bool GetRFUEnabledFromGatt(EarSide side)
        {
            // Defaults to true when the side is not a single ear, the instrument is missing, or
            // the GNRemoteCtrl entry is absent. A missing GATT item instead returns false.
            bool isRFUEnabled = true;

            try
            {
                if (side.IsMonaural())
                {
                    HearingInstrument hi = DeviceSession.GetHearingInstrument(side);
                    if (hi != null)
                    {
                        GattDatabaseLayoutItem gattItem = hi.StorageLayout.LayoutItems.Values.FirstOrDefault(l => l is GattDatabaseLayoutItem && l.IsInFittingBlock) as GattDatabaseLayoutItem;

                        if (gattItem == null)
                        {
                            return false;
                        }

                        GattEntry remoteFlagsEntry = gattItem.Entries.FirstOrDefault(e => e.Name == "GNRemoteCtrl");
                        if (remoteFlagsEntry != null)
                        {
                            byte[] data = remoteFlagsEntry.Value as byte[];
                            // Reads byte 1 of the layout written by
                            // UpdateRemoteCtrlFlagsEnabledInGatt. For example, [0, 1] gives true
                            // and [1, 0] gives false.
                            isRFUEnabled = Convert.ToBoolean(data[1]);
                        }
                    }
                }
            }
            catch (Exception)
            {
                throw;
            }

            return isRFUEnabled;
        }

        /// <summary>
        /// Gets the brand name from main program and update catched brand name.
        /// It will be cleared out when device is cleared out with withBrand=true.
        /// </summary>
        /// <param name="side">The side: left or right.</param> MONAURAL CLIENT CALL ONLY
        public string UpdateBrandNameFromGatt(EarSide side)
        {
            // Both and None are rejected with an exception, so the IsMonaural check below is
            // always true here.
            if (side == EarSide.Both || side == EarSide.None)
            {
                throw new Exception("GetBrandNameFromGatt method only handles monaural client call");
            }

            string brandName = string.Empty;
            if (side.IsMonaural())
            {
                // GetMainProgram may add a wrapper with index -1 for the instrument's main program
                // as a side effect.
                ProgramWrapper programWrapper = GetMainProgram(side) as ProgramWrapper;
                if (programWrapper != null)
                {
                    HearingInstrumentProgram hiProgram = programWrapper.Program;
                    GattDatabaseLayoutItem gattItem = hiProgram.Blackboard.StorageLayout.LayoutItems.Values.FirstOrDefault(l => l is GattDatabaseLayoutItem && l.IsInFittingBlock) as GattDatabaseLayoutItem;
                    if (gattItem == null)
                    {
                        return brandName;
                    }

                    GattEntry manufactureName = gattItem.Entries.FirstOrDefault(e => e.Name == "DevInfoManufacturerName");
                    if (manufactureName != null)
                    {
                        // The brand stays an empty string when there is no main program, GATT item
                        // or entry. It becomes null when the entry's value is null.
                        brandName = manufactureName.Value?.ToString();
                    }
                }
            }

            // The brand is cached in the device session and copied into the Brand property of
            // every program wrapper on that side.
            if (side == EarSide.Left)
            {
                DeviceSession.LeftDeviceBrandCache = brandName;
                UpdateBrandName(_ProgramCollectionLeft, brandName);
            }
            else if (side == EarSide.Right)
            {
                DeviceSession.RightDeviceBrandCache = brandName;
                UpdateBrandName(_ProgramCollectionRight, brandName);
            }
            return brandName;
        }

        /// <summary>
        /// Updates Lea's own / other id in gatt.
        /// </summary>
        /// <param name="side">The side.</param>
        /// <param name="leaOtherId">The LEA OTHER id.</param>
        /// <param name="leaOwnId">The LEA OWN id.</param>
        public void UpdateLeaOtherIdInGatt(EarSide side, string leaOtherId, string leaOwnId)
        {
            if (side.IsMonaural())
            {
                // Each id is Base64-decoded and then stored in its GATT entry as a UTF-8 string. A
                // null or empty argument leaves its entry as it was; ClearLeaIdsInGatt is the way
                // to blank the entries.
                byte[] otherId = !string.IsNullOrEmpty(leaOtherId) ?
                    ConversionHelpers.GetBytesFromBase64EncodedString(leaOtherId) : null;

                byte[] ownId = !string.IsNullOrEmpty(leaOwnId) ?
                    ConversionHelpers.GetBytesFromBase64EncodedString(leaOwnId) : null;
               
                HearingInstrument hi = DeviceSession.GetHearingInstrument(side);
                if (hi != null)
                {
                    GattDatabaseLayoutItem gattItem = hi.StorageLayout.LayoutItems.Values.FirstOrDefault(l => l is GattDatabaseLayoutItem && l.IsInFittingBlock) as GattDatabaseLayoutItem;
                    if (gattItem != null)
                    {
                        GattEntry leaOtherIdEntry = gattItem.Entries.FirstOrDefault(e => e.Name == "LEAOtherID");
                        if (leaOtherIdEntry != null && otherId != null)
                        {
                            leaOtherIdEntry.Value = Encoding.UTF8.GetString(otherId);
                        }
                        GattEntry leaOwnIdEntry = gattItem.Entries.FirstOrDefault(e => e.Name == "LEAOwnID");
                        if (leaOwnIdEntry != null && ownId != null)
                        {
                            leaOwnIdEntry.Value = Encoding.UTF8.GetString(ownId);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Empty the LEA OWN and LEA OTHER id in gatt.
        /// </summary>
        /// <param name="side">The side.</param>
        public void ClearLeaIdsInGatt(EarSide side)
        {
            if (side.IsMonaural())
            {               
                // Sets both LEA id entries to an empty string. Each entry that is missing is
                // skipped on its own.
                HearingInstrument hi = DeviceSession.GetHearingInstrument(side);
                if (hi != null)
                {
                    GattDatabaseLayoutItem gattItem = hi.StorageLayout.LayoutItems.Values.FirstOrDefault(l => l is GattDatabaseLayoutItem && l.IsInFittingBlock) as GattDatabaseLayoutItem;
                    if (gattItem != null)
                    {
                        GattEntry leaOtherIdEntry = gattItem.Entries.FirstOrDefault(e => e.Name == "LEAOtherID");
                        if (leaOtherIdEntry != null)
                        {
                            leaOtherIdEntry.Value = string.Empty;
                        }
                        GattEntry leaOwnIdEntry = gattItem.Entries.FirstOrDefault(e => e.Name == "LEAOwnID");
                        if (leaOwnIdEntry != null)
                        {
                            leaOwnIdEntry.Value = string.Empty;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Finalizes the programming of the connected hearing instruments.
        /// </summary>
        internal void FinalProgram()
        {
            // This order matters. Presets are marked online so that only JALLERIX preset programs
            // survive the cleanup. Final programming then persists them, the slot counts are read
            // from what was persisted, and the presets go offline again.
            ResetRunningProgram(EarSide.Both);
            MarkProgramsPresetModeOnLine(EarSide.Both);

            // Only sides with a fitting-session instrument are trimmed. Non-BLE devices also lose
            // their extra accessory programs, while BLE devices keep them.
            if (DeviceSession.GetFittingSessionHearingInstrument(EarSide.Right) != null)
            {
                RemoveExtraPrograms(EarSide.Right, !DeviceSession.IsBLEDevice(EarSide.Right));
            }

            if (DeviceSession.GetFittingSessionHearingInstrument(EarSide.Left) != null)
            {
                RemoveExtraPrograms(EarSide.Left, !DeviceSession.IsBLEDevice(EarSide.Left));
            }

            // Serial numbers are checked before persisting. A mismatch is only logged and does not
            // stop final programming.
            VerifySerialNumber(EarSide.Right);
            VerifySerialNumber(EarSide.Left);

            try
            {
                // FinalProgramming exceptions are logged and swallowed, so the slot recount and
                // the offline marking still run.
                FittingSession.FinalProgramming();
            }
            catch (Exception ex)
            {
                CyveZoLogger.Instance.LogException(ex);
            }

            ReadPersistedSlotCount(EarSide.Both);
            MarkProgramsPresetModeOffline(EarSide.Both);
        }

        /// <summary>
        /// Logs when the serial number of the hearing instrument differs from the detected one.
        /// </summary>
        /// <param name="side">The side.</param>
        private void VerifySerialNumber(EarSide side)
        {
            // Logs only for a connected side, and only when the two serial numbers differ and the
            // instrument's serial number parses as an int. A non-numeric instrument serial never
            // logs.
            if (DeviceConnect.ConnectedSide.ContainsSide(side))
            {
                var node = DeviceDetect.GetFittingSessionNode(side);
                string detectedSerialNumber = node?.SerialNumber;
                string hiSerialNumber = DeviceSession.GetFittingSessionHearingInstrument(side)?.StorageLayout.MiniIdentificationItem.SerialNumber;

                if (detectedSerialNumber != hiSerialNumber && int.TryParse(hiSerialNumber, out int _))
                {
                    CyveZoLogger.Instance.Log($"ConnectedDevice:: {side}: {node} {Environment.NewLine}Hearinginstrument SerialNumber does not match detected SerialNumber: {hiSerialNumber} != {detectedSerialNumber}", Category.Info);
                }
            }
        }

        /// <summary>
        /// Reads the number of persisted normal and accessory slots of the specified sides.
        /// </summary>
        /// <param name="side">The side.</param>
        internal void ReadPersistedSlotCount(EarSide side = EarSide.Both)
        {
            if (side.ContainsSide(EarSide.Right))
            {
                // Both counts for a side are refreshed together under that side's lock, so
                // GetActiveSlotCount never sees a half-updated pair.
                lock (_rightLockObject)
                {
                    _RightPersistedNormalProgramCount = ReadPersistedSlotCount(EarSide.Right, ProgramPresetMode.Normal);
                    _RightPersistedAccessoryProgramCount = ReadPersistedSlotCount(EarSide.Right, ProgramPresetMode.AutoProgram);
                }
            }

            if (side.ContainsSide(EarSide.Left))
            {
                lock (_leftLockObject)
                {
                    _LeftPersistedNormalProgramCount = ReadPersistedSlotCount(EarSide.Left, ProgramPresetMode.Normal);
                    _LeftPersistedAccessoryProgramCount = ReadPersistedSlotCount(EarSide.Left, ProgramPresetMode.AutoProgram);
                }
            }
        }

        /// <summary>
        /// Removes the extra normal programs and, if requested, the extra streaming programs.
        /// </summary>
        /// <param name="side">The side.</param>
        /// <param name="removeStreamingPrograms">if set to <c>true</c> the accessory programs are removed too.</param>
        internal void RemoveExtraPrograms(EarSide side, bool removeStreamingPrograms)
        {
            if (side.ContainsSide(EarSide.Right))
            {
                // Normal extras are always removed. Accessory extras are removed only when
                // removeStreamingPrograms is true.
                RemoveExtraPrograms(EarSide.Right, ProgramPresetMode.Normal);
                if (removeStreamingPrograms)
                {
                    RemoveExtraPrograms(EarSide.Right, ProgramPresetMode.AutoProgram);
                }
            }

            if (side.ContainsSide(EarSide.Left))
            {
                RemoveExtraPrograms(EarSide.Left, ProgramPresetMode.Normal);
                if (removeStreamingPrograms)
                {
                    RemoveExtraPrograms(EarSide.Left, ProgramPresetMode.AutoProgram);
                }
            }
        }

        /// <summary>
        /// Creates program wrappers for the hearing instrument programs of the connected sides.
        /// </summary>
        /// <param name="readSide">The side that was read.</param>
        internal void CreateProgramWrappersFromHearingInstrumentPrograms(EarSide readSide)
        {
            // Walks the connected sides rather than readSide. Only new wrappers on sides that were
            // read are flagged as JALLERIX presets; new wrappers on the other connected side are
            // not flagged.
            EarSide connectedSide = DeviceConnect.ConnectedSide;
            if (connectedSide == EarSide.Both)
            {
                CreateProgramWrappersFromHearingInstrumentPrograms(EarSide.Right, null, readSide.ContainsSide(EarSide.Right));
                CreateProgramWrappersFromHearingInstrumentPrograms(EarSide.Left, null, readSide.ContainsSide(EarSide.Left));
            }
            else if (connectedSide.IsMonaural())
            {
                CreateProgramWrappersFromHearingInstrumentPrograms(connectedSide, null, readSide.ContainsSide(connectedSide));
            }
        }

        /// <summary>
        /// Creates program wrappers for the hearing instrument programs that have none yet.
        /// </summary>
        /// <param name="side">The side.</param>
        /// <param name="ignorePrograms">Programs to skip.</param>
        /// <param name="jallerixProgram">Whether the wrappers are JALLERIX preset programs.</param>
        internal void CreateProgramWrappersFromHearingInstrumentPrograms(EarSide side, List<HearingInstrumentProgram> ignorePrograms, bool jallerixProgram = false)
        {
            // Adds a wrapper only for an instrument program that has none yet and is not in
            // ignorePrograms. Programs with a negative PresetNumber are skipped. For example,
            // PresetNumber 0 gets index 1 and PresetNumber 5 gets index 6.
            HearingInstrument hi = DeviceSession.GetHearingInstrument(side);
            lock (side == EarSide.Left ? _leftLockObject : _rightLockObject)
            {
                List<ProgramWrapper> programCollection = GetProgramCollection(side, useLock: false);
                if (hi != null && programCollection != null)
                {
                    foreach (HearingInstrumentProgram hiProgram in hi.Programs)
                    {
                        if (programCollection.FirstOrDefault(p => p.Program == hiProgram) == null &&
                            (ignorePrograms == null || !ignorePrograms.Contains(hiProgram)))
                        {
                            int programIndex = hiProgram.PresetNumber >= 0 ? hiProgram.PresetNumber + 1 : -1;
                            if (programIndex > 0)
                            {
                                ProgramWrapper programWrapper = new ProgramWrapper(this, hiProgram, side, programIndex, jallerixProgram);
                                programCollection.Add(programWrapper);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Clears the program collections of the specified sides.
        /// </summary>
        /// <param name="side">The side.</param>
        internal void ClearProgramCollection(EarSide side)
        {
            // The running-program cache is reset before the wrappers are cleared.
            ResetRunningProgram(side);

            if (side.ContainsSide(EarSide.Right))
            {
                lock (_rightLockObject)
                {
                    ClearProgramCollection(_ProgramCollectionRight);
                }
            }

            if (side.ContainsSide(EarSide.Left))
            {
                lock (_leftLockObject)
                {
                    ClearProgramCollection(_ProgramCollectionLeft);
                }
            }
        }

        /// <summary>
        /// Removes the extra accessory programs, except the auto phone preset.
        /// </summary>
        /// <param name="side">The side.</param>
        internal void RemoveExtraAccessoryPrograms(EarSide side)
        {
            // Works from a copied list, so programs can be removed from the instrument while
            // iterating. Every AutoPreset program except preset number 4 is removed together with
            // its wrapper, if it has one.
            HearingInstrument hi = DeviceSession.GetHearingInstrument(side);
            lock (side == EarSide.Left ? _leftLockObject : _rightLockObject)
            {
                List<ProgramWrapper> programCollection = GetProgramCollection(side, useLock: false);
                if (hi != null && programCollection != null)
                {
                    int autoPhonePreset = 4;
                    List<HearingInstrumentProgram> hiPrograms = hi.Programs.Where(p => p.PresetType == PresetType.AutoPreset && p.PresetNumber != autoPhonePreset).ToList();
                    foreach (HearingInstrumentProgram program in hiPrograms)
                    {
                        ProgramWrapper programWrapper = programCollection.FirstOrDefault(p => p.Program == program);
                        if (programWrapper != null)
                        {
                            programWrapper.Clear();
                            programCollection.Remove(programWrapper);
                        }

                        hi.Programs.RemoveProgram(program);
                    }
                }
            }
        }

        /// <summary>
        /// Executes the named command of the specified program.
        /// </summary>
        /// <param name="side">The side.</param>
        /// <param name="program">The program.</param>
        /// <param name="commandName">Name of the command.</param>
        /// <param name="parameters">The command parameters.</param>
        /// <returns>The result of the command.</returns>
        public async Task<object> ExecuteCommand(EarSide side, HearingInstrumentProgram program, string commandName, object[] parameters)
        {
            object result = null;
            // Builds the DeviceTask name from the command, side and parameters. For example,
            // command "Foo" on Left with parameters 1 and 2 gives "FooLeft12". Null parameters
            // contribute nothing.
            string taskName = $"{commandName}{side}{string.Join(string.Empty, parameters ?? Array.Empty<string>())}";

            await DeviceTask.Run(() =>
            {
                CyveZoLogger.Instance.Log("RAT - Executing Command Program: " + commandName, Category.Debug);
                // Only a single, connected side runs the command. In every other case result stays
                // null.
                if (side.IsMonaural() && DeviceConnect.VerifyConnectSide(side))
                {
                    try
                    {
                        if (program.Blackboard.Commands.ContainsKey(commandName))
                        {
                            BlackboardCommand command = program.Blackboard.Commands[commandName];
                            // Offline commands run without a device channel. Online commands need
                            // the side's channel and return null when none is available. Any
                            // exception is logged and also returns null.
                            if (command.IsOffline)
                            {
                                result = program.Commands[commandName].Execute(parameters);
                            }
                            else
                            {
                                var channel = DeviceCommunication.GetChannel(side);
                                if (channel != null)
                                {
                                    result = program.Commands[commandName].Execute(channel, parameters);
                                }
                            }
                        }
                        else
                        {
                            CyveZoLogger.Instance.Log("RAT - Command Program: " + commandName + " does not exist", Category.Debug);
                        }
                    }
                    catch (Exception ex)
                    {
                        CyveZoLogger.Instance.LogException(ex);
                    }
                }
                CyveZoLogger.Instance.Log($"{nameof(ExecuteCommand)}:: {commandName} returned: {result}", Category.Debug);
            }, taskName, side).ConfigureAwait(false);

            return result;
        }

        /// <summary>
        /// Updates the brand property of the programs in the collection.
        /// </summary>
        /// <param name="programCollection">The program collection.</param>
        /// <param name="brandName">The brand name.</param>
        private void UpdateBrandName(List<ProgramWrapper> programCollection, string brandName)
        {
            if (programCollection != null)
            {
                // Only programs that expose a Brand property are updated; other wrappers and null
                // programs are skipped.
                foreach (ProgramWrapper programWrapper in programCollection)
                {
                    HearingInstrumentProgram hiProgram = programWrapper.Program;
                    if (hiProgram != null && hiProgram.Properties.ContainsKey("Brand"))
                    {
                        hiProgram.Properties["Brand"].Value = brandName;
                    }
                }
            }
        }

        /// <summary>
        /// Creates the program.
        /// </summary>
        /// <param name="side">The side.</param>
        /// <param name="programIndex">Index of the program.</param>
        /// <returns></returns>
        public IProgramWrapper CreateProgram(EarSide side, int programIndex = -1)
        {
            // Indices 5 and above are logged as AutoProgram creation. The actual work, which
            // reuses an existing wrapper or program when it can, is in the private CreateProgram.
            if (programIndex >= 5)
            {
                CyveZoLogger.Instance.Log($"AutoProgram:: Creating AutoProgram for {side}, ProgramIndex: {programIndex}", Category.Debug);
            }
            return CreateProgram(side, ProgramType.SoundProcessing, programIndex);
        }

        public IProgramWrapper CreateTestProgram(EarSide side, int programIndex, string testName)
        {
            ProgramWrapper programWrapper = null;

            // Only a single side is handled, and the whole lookup and insert runs under that
            // side's lock.
            if (side.IsMonaural())
            {
                lock (side == EarSide.Left ? _leftLockObject : _rightLockObject)
                {
                    List<ProgramWrapper> programCollection = GetProgramCollection(side, useLock: false);

                    if (programCollection != null)
                    {
                        // An existing sound processing wrapper with an index from 1 to 8 is
                        // returned unchanged: it is not renamed and not flagged.
                        if (programIndex > 0 && programIndex <= 8)
                        {
                            programWrapper = programCollection.FirstOrDefault(p => p?.Program?.ProgramType == ProgramType.SoundProcessing && p?.ProgramIndex == programIndex);
                        }

                        if (programWrapper == null)
                        {
                            HearingInstrument hi = DeviceSession.GetHearingInstrument(side);
                            if (hi?.Programs != null)
                            {
                                HearingInstrumentProgram hiProgram = null;

                                // When creating, the instrument program with PresetNumber equal to
                                // programIndex - 1 is reused; for example, index 3 reuses preset
                                // 2. Otherwise a new sound processing program is created.
                                if (programIndex > 0)
                                {
                                    hiProgram = hi.Programs.FirstOrDefault(p => p.ProgramType == ProgramType.SoundProcessing &&
                                        p.PresetNumber == programIndex - 1);
                                }

                                if (hiProgram == null)
                                {
                                    hiProgram = hi.Programs.CreateProgram(ProgramType.SoundProcessing);
                                }
                                // New test wrappers are flagged as JALLERIX presets and named
                                // after the test.
                                programWrapper = new ProgramWrapper(this, hiProgram, side, programIndex, true);
                                programWrapper.Name = testName;

                                programCollection.Add(programWrapper);
                                SetProgramCollection(side, programCollection);
                            }
                        }
                    }
                }
            }

            return programWrapper;
        }

        /// <summary>
        /// Creates the program.
        /// </summary>
        /// <param name="side">The side.</param>
        /// <param name="programType">Type of the program.</param>
        /// <returns>Wrapper to the hearing instrument program</returns>
        public IProgramWrapper CreateProgram(EarSide side, ProgramWrapperType programType)
        {
            if (programType == ProgramWrapperType.SoundProcessing)
            {
                // Sound processing programs need an index, so they must go through
                // CreateProgram(side, programIndex). Other types are created with index -1, the
                // index DeleteProgram treats as independent.
                throw new ArgumentException("Call CreateProgram(side, programIndex) to create a SoundProcessing program");
            }
            return CreateProgram(side, (ProgramType)programType, programIndex: -1);
        }

        /// <summary>
        /// Gets the sound processing program with the specified index.
        /// Programs within the preset range are marked as JALLERIX preset programs.
        /// </summary>
        public IProgramWrapper GetProgram(EarSide side, int index)
        {
            List<ProgramWrapper> programCollection = GetProgramCollection(side);

            ProgramWrapper p = null;
            if (programCollection != null)
            {
                // Only sound processing wrappers match. For example, index 3 finds the wrapper
                // whose ProgramIndex is 3, regardless of its position in the list.
                p = programCollection?.FirstOrDefault(p => p.Program != null && p.Program.ProgramType == ProgramType.SoundProcessing && p.ProgramIndex == index);
                // Looking up an index from 1 to 8 flags the wrapper as an JALLERIX preset as a side
                // effect.
                if (p != null && (index > 0 && index <= _P6StdFeaturesCount))
                { p.IsJallerixPresetProgram = true; }
            }

            return p;
        }

        /// <summary>
        /// Gets the DFS program of the specified side.
        /// </summary>
        public IProgramWrapper GetDFSProgram(EarSide side)
        {
            List<ProgramWrapper> programCollection = GetProgramCollection(side);

            ProgramWrapper p = null;
            if (programCollection != null)
            {
                // Returns the first DfsInitialization wrapper, or null. It never creates one;
                // CreateProgram(side, ProgramWrapperType) does that.
                p = programCollection.FirstOrDefault(p => p.Program != null && p.Program.ProgramType == ProgramType.DfsInitialization);
            }

            return p;
        }

        /// <summary>
        /// Gets the main program of the hearing instrument
        /// </summary>
        public IProgramWrapper GetMainProgram(EarSide side)
        {
            // Any side other than Left uses the right lock, and GetProgramCollection returns null
            // for non-monaural sides, which makes the result null.
            lock (side == EarSide.Left ? _leftLockObject : _rightLockObject)
            {
                List<ProgramWrapper> programCollection = GetProgramCollection(side, useLock: false);

                HearingInstrument hi = DeviceSession.GetHearingInstrument(side);
                HearingInstrumentProgram mainProgram = hi?.Program;

                ProgramWrapper p = null;
                if (mainProgram != null && programCollection != null)
                {
                    p = programCollection.FirstOrDefault(p => p.Program == mainProgram);
                    if (p == null)
                    {
                        // A main program without a wrapper gets one with index -1, flagged as a
                        // JALLERIX preset. Index -1 means DeleteProgram would remove it fully.
                        p = new ProgramWrapper(this, mainProgram, side, -1, true);

                        programCollection.Add(p);
                    }
                }

                return p;
            }
        }

        /// <summary>
        /// Deletes the specified program in the side hearing instruments.
        /// </summary>
        /// <param name="programWrapper">IProgramWrapper.</param>
        /// <param name="forceRemove">Hard delete.</param>
        public void DeleteProgram(IProgramWrapper programWrapper, bool forceRemove = false)
        {
            ProgramWrapper programToDelete = programWrapper as ProgramWrapper;

            if (programToDelete != null)
            {
                // The lock is the one for the wrapper's own side. GetProgramCollection below takes
                // the same lock again, which is allowed because C# monitors are reentrant for the
                // same thread.
                lock (programToDelete.Side == EarSide.Left ? _leftLockObject : _rightLockObject)
                {
                    // Index -1 or 8 marks an independent program, which is cleared and removed
                    // from the instrument. Any other index is only unflagged and moved.
                    bool isIndependentProgram = programToDelete.ProgramIndex == -1 || programToDelete.ProgramIndex == _P6StdFeaturesCount;

                    if (isIndependentProgram || forceRemove)
                    {
                        programToDelete.Clear();
                    }
                    else
                    {
                        programToDelete.IsJallerixPresetProgram = false;
                    }

                    List<ProgramWrapper> programCollection = GetProgramCollection(programToDelete.Side);
                    if (programCollection != null)
                    {
                        // For a non-independent wrapper, the remove and re-add below move it to
                        // the end of the list with its program intact.
                        programCollection.Remove(programToDelete);

                        if (isIndependentProgram || forceRemove)
                        {
                            HearingInstrumentProgram hiProgram = programToDelete.Program;

                            // Invalid programs and programs no longer held by the instrument are
                            // not removed from it, but the wrapper's program reference is cleared
                            // in either case.
                            if (hiProgram != null && hiProgram.ProgramType != ProgramType.Invalid)
                            {
                                HearingInstrument hi = DeviceSession.GetHearingInstrument(programToDelete.Side);

                                if (hi?.Programs.Any(p => p == hiProgram) == true)
                                {
                                    CyveZoLogger.Instance.Log("RAT - Deleting program " + hiProgram.ProgramType.ToString(), Category.Debug);
                                    hi.Programs.RemoveProgram(hiProgram);
                                }
                                programToDelete.Program = null;
                            }
                        }
                        else
                        {
                            programCollection.Add(programToDelete);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Deletes all the programs in the hearing instruments.
        /// </summary>
        /// <param name="side">The side.</param>
        public void DeleteAllPrograms(EarSide side)
        {
            // Both sides are handled by recursing once for Right and once for Left; None does
            // nothing.
            if (side.IsBinaural())
            {
                DeleteAllPrograms(EarSide.Right);
                DeleteAllPrograms(EarSide.Left);
            }
            else if (side.IsMonaural())
            {
                lock (side == EarSide.Left ? _leftLockObject : _rightLockObject)
                {
                    HearingInstrument hi = DeviceSession.GetHearingInstrument(side);
                    List<ProgramWrapper> programCollection = GetProgramCollection(side);
                    if (hi != null && programCollection != null)
                    {
                        // Every non-invalid program is removed from a copied list, together with
                        // its wrapper if it has one. Wrappers whose program is not on the
                        // instrument stay in the collection.
                        List<HearingInstrumentProgram> hiPrograms = hi.Programs.Where(p => p.ProgramType != ProgramType.Invalid).ToList();
                        foreach (HearingInstrumentProgram program in hiPrograms)
                        {
                            ProgramWrapper programWrapper = programCollection.FirstOrDefault(p => p.Program == program);
                            if (programWrapper != null)
                            {
                                programWrapper.Clear();
                                programCollection.Remove(programWrapper);
                            }

                            hi.Programs.RemoveProgram(program);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Marks the Normal programs on the device with IsJallerixPresetProgram to online mode.
        /// </summary>
        /// <param name="side">The side.</param>
        /// <returns></returns>
        public void MarkProgramsPresetModeOnLine(EarSide side, bool markDeviceExclusivePrograms = false)
        {
            // Passing markDeviceExclusivePrograms as true flags every sound processing wrapper
            // with index 1 to 8, not only those already flagged.
            if (side.ContainsSide(EarSide.Right))
            {
                MakePresetModeOnline(EarSide.Right, markDeviceExclusivePrograms);
            }

            if (side.ContainsSide(EarSide.Left))
            {
                MakePresetModeOnline(EarSide.Left, markDeviceExclusivePrograms);
            }
        }

        /// <summary>
        /// Marks all the Normal programs on the device with to offline mode.
        /// </summary>
        /// <param name="side">The side.</param>
        /// <returns></returns>
        public void MarkProgramsPresetModeOffline(EarSide side)
        {
            if (side.ContainsSide(EarSide.Right))
            {
                MakePresetModeOffline(EarSide.Right);
            }

            if (side.ContainsSide(EarSide.Left))
            {
                MakePresetModeOffline(EarSide.Left);
            }
        }

        private bool IsDooku1OrLater(EarSide side)
        {
            // The single-side check guards the base-class platform query. Both or None always give
            // false.
            return side.IsMonaural() && IsDooku1PlatformOrLater(side);
        }

        private bool IsSamePlatform(EarSide side, AlgoPackage algoPackage)
        {
            return side.IsMonaural() && IsPlatformEqualTo(side, algoPackage);
        }

        protected bool ShouldMuteWhenStartingProgram(EarSide side)
        {
            // For two sides, muting is chosen only if both sides would mute. A single side mutes
            // when its platform is Dooku1-or-later and the session reports it as not already
            // muted.
            bool shouldMuteWhenStartingProgram = false;
            if (side.IsBinaural())
            {
                shouldMuteWhenStartingProgram = ShouldMuteWhenStartingProgram(EarSide.Right) && ShouldMuteWhenStartingProgram(EarSide.Left);
            }
            else if (side.IsMonaural())
            {
                shouldMuteWhenStartingProgram = IsDooku1OrLater(side) && DeviceSession.GetMutedState(side) == false;
            }

            return shouldMuteWhenStartingProgram;
        }

        /// <summary>
        /// Reads the number of active slots currently fitted/reserved on the device
        /// </summary>
        /// <param name="side"></param>
        /// <param name="presetMode"></param>
        /// <returns></returns>
        private int ReadPersistedSlotCount(EarSide side, ProgramPresetMode presetMode)
        {
            int ret = 0;
            // Counts the instrument's programs that can be read: ProgramsForPreset for Normal,
            // AutoPrograms for AutoProgram. Other modes and sides give 0.
            if (side.IsMonaural())
            {
                HearingInstrument hi = DeviceSession.GetHearingInstrument(side);

                if (hi != null)
                {
                    if (presetMode == ProgramPresetMode.Normal)
                    {
                        ret = hi.ProgramsForPreset.Count(p => p.CanReadProgram);
                    }
                    else if (presetMode == ProgramPresetMode.AutoProgram)
                    {
                        ret = hi.AutoPrograms.Count(p => p.CanReadProgram);
                    }
                }
            }

            return ret;
        }

        private void InitializeBleFeatures()
        {
            // Non-restricted features pass for every input mode. Restricted features are dropped
            // for DAI and telecoil inputs. Streamer-restricted features are blanked only in
            // program 6 on Dooku1-or-later platforms.
            _BleNonRestrictedFeatures.Add("Pnr.Mode");
            _BleNonRestrictedFeatures.Add("ImpulseNoiseReductionModeRecipe");
            _BleNonRestrictedFeatures.Add("Tsg.AmplitudeModulationAttenuation");
            _BleNonRestrictedFeatures.Add("Tsg.LowpassCutoffFrequency");
            _BleNonRestrictedFeatures.Add("Tsg.HighpassCutoffFrequency");
            _BleNonRestrictedFeatures.Add("Tsg.NaturalSound");

            _BleRestrictedFeatures.Add(@"Directionality.BeamwidthLevel");
            _BleRestrictedFeatures.Add(@"Directionality.BandsplitLevel");
            _BleRestrictedFeatures.Add(@"WindNoiseReduction.ActualReductionMode");
            _BleRestrictedFeatures.Add("WindNoiseReductionModeRecipe");

            _BleStreamerRestrictedFeatures.Add("ImpulseNoiseReductionModeRecipe");
            _BleStreamerRestrictedFeatures.Add("Tsg.AmplitudeModulationAttenuation");
            _BleStreamerRestrictedFeatures.Add("Tsg.LowpassCutoffFrequency");
            _BleStreamerRestrictedFeatures.Add("Tsg.HighpassCutoffFrequency");
            _BleStreamerRestrictedFeatures.Add("Tsg.NaturalSound");
        }

        private Dictionary<string, short> FilterBleCommandsForInputMode(EarSide side, Dictionary<string, short> bleCommands, string inputMode, bool dnrOn)
        {
            Dictionary<string, short> bleCommandsAfterInputFilter = null;
            // Returns null when there are no commands or no input mode. SetBleCommandOffsets then
            // writes nothing, which leaves the entry as it was (or all 0xFF after program 1's
            // reset).
            if (bleCommands != null && !string.IsNullOrEmpty(inputMode))
            {
                bleCommandsAfterInputFilter = new Dictionary<string, short>();
                switch (inputMode)
                {
                    case "DAIMic1":
                    case "TelecoilMic1":
                        // DAI and telecoil inputs keep only non-restricted features. For example,
                        // Pnr.Mode is kept and Directionality.BeamwidthLevel is dropped.
                        foreach (string feature in bleCommands.Keys)
                        {
                            if (!_BleRestrictedFeatures.Contains(feature) &&
                                _BleNonRestrictedFeatures.Contains(feature))
                            {
                                bleCommandsAfterInputFilter.Add(feature, bleCommands[feature]);
                            }
                        }
                        break;
                    case "Bass5Monitor":
                    case "BilateralBeamformer":
                    case "Bass5Focus":
                    case "Bass5MieFocus":
                    case "Bass5MieMonitor":
                        // On the Bass5 platform these modes keep restricted and non-restricted
                        // features but drop WindNoiseReductionModeRecipe. Other platforms keep all
                        // listed features.
                        if (IsSamePlatform(side, AlgoPackage.Bass5))
                        {
                            foreach (string feature in bleCommands.Keys)
                            {
                                if (feature != @"WindNoiseReductionModeRecipe")
                                {
                                    if (_BleRestrictedFeatures.Contains(feature) ||
                                        _BleNonRestrictedFeatures.Contains(feature))
                                    {
                                        bleCommandsAfterInputFilter.Add(feature, bleCommands[feature]);
                                    }
                                }
                            }
                        }
                        else
                        {
                            foreach (string feature in bleCommands.Keys)
                            {
                                if (_BleRestrictedFeatures.Contains(feature) ||
                                    _BleNonRestrictedFeatures.Contains(feature))
                                {
                                    bleCommandsAfterInputFilter.Add(feature, bleCommands[feature]);
                                }
                            }
                        }
                        break;
                    case "Bass7BilateralBeamformer":
                        if (dnrOn)
                        {
                            foreach (string feature in bleCommands.Keys)
                            {
                                // With dnrOn, the Pnr.Mode entry is replaced by the deep neural
                                // network recipe key and its value, in the same position. Indexing
                                // the recipe key is only reached when SetBleCommandOffsets has
                                // confirmed that the key exists.
                                if (feature != "Pnr.Mode" && (_BleRestrictedFeatures.Contains(feature) || _BleNonRestrictedFeatures.Contains(feature)))
                                {
                                    bleCommandsAfterInputFilter.Add(feature, bleCommands[feature]);
                                }
                                else if (feature == "Pnr.Mode")
                                {
                                    bleCommandsAfterInputFilter.Add(_DeepNeuralNetworkNoiseReductionMode, bleCommands[_DeepNeuralNetworkNoiseReductionMode]);
                                }
                            }
                        }
                        else
                        {
                            foreach (string feature in bleCommands.Keys)
                            {
                                if (_BleRestrictedFeatures.Contains(feature) || _BleNonRestrictedFeatures.Contains(feature))
                                {
                                    bleCommandsAfterInputFilter.Add(feature, bleCommands[feature]);
                                }
                            }
                        }
                        break;
                    // Any other input mode keeps every feature from either list. Features in
                    // neither list, such as the deep neural network recipe, are dropped.
                    default:
                        foreach (string feature in bleCommands.Keys)
                        {
                            if (_BleRestrictedFeatures.Contains(feature) || _BleNonRestrictedFeatures.Contains(feature))
                            {
                                bleCommandsAfterInputFilter.Add(feature, bleCommands[feature]);
                            }
                        }
                        break;
                }
            }

            return bleCommandsAfterInputFilter;
        }

        private int NumberOfPrograms(GattEntry stdFeatures, bool isDooku1OrLater)
        {
            // Derives how many programs fit in the entry. For example, a 72-byte entry holds 72 /
            // 9 = 8 programs on Dooku1-or-later platforms and 72 / 8 = 9 otherwise.
            int numProgsInCurrentSize = (int)stdFeatures.Size / (isDooku1OrLater ? _DookuStdFeaturesCount : _P6StdFeaturesCount);
            return numProgsInCurrentSize;
        }

        private void SetBleCommandOffsets(HearingInstrumentProgram hiProgram, int programIndex, DspCommandSynchronizer dspSync, GattEntry stdFeatures, EarSide side, bool dnrOn = false)
        {
            if (hiProgram != null && dspSync != null && dspSync.BleCommands != null &&
                stdFeatures != null && hiProgram.Properties.ContainsKey("InputMode"))
            {
                bool isDooku1OrLater = IsDooku1OrLater(side);

                string dnrInputMode = hiProgram.Properties["InputMode"].Value as string;

                int numProgsInCurrentSize = NumberOfPrograms(stdFeatures, isDooku1OrLater);

                // dnrOn is switched off and logged when the synchronizer has no deep neural
                // network recipe command, so the Bass7 case keeps Pnr.Mode instead.
                if (dnrOn && !dspSync.BleCommands.Keys.Contains(_DeepNeuralNetworkNoiseReductionMode))
                {
                    dnrOn = false;
                    CyveZoLogger.Instance.Log($"DNRData:: DNR Property not found in BleCommands on {side}, ProgramIndex: {programIndex}", Category.Info);
                }

                Dictionary<string, short> bleCommandsForInputMode = FilterBleCommandsForInputMode(side, dspSync.BleCommands, dnrInputMode, dnrOn);

                if (bleCommandsForInputMode != null)
                {
                    // Each program's slice is the entry size divided by the program count. For
                    // example, 72 / 8 gives a 9-byte slice, filled with 0xFF before values are
                    // written.
                    int sizeStdFeaturesInProgram = (int)stdFeatures.Size / numProgsInCurrentSize;
                    byte[] stdProgFeatures = Enumerable.Repeat((byte)0xFF, sizeStdFeaturesInProgram).Take(sizeStdFeaturesInProgram).ToArray();
                    // Each stored byte is the command value minus this per-program offset, which
                    // is unboxed as a short.
                    short bleCommandOffset = (short)hiProgram.Blackboard.Properties["BleCommandOffset"].Value;

                    int index = 0;
                    foreach (var feature in bleCommandsForInputMode.Keys)
                    {
                        // Skipped features still advance the position, so later features keep
                        // their slots and the skipped ones stay 0xFF.
                        if (isDooku1OrLater && programIndex == 6 && _BleStreamerRestrictedFeatures.Contains(feature))
                        {
                            index++;
                        }
                        else
                        {
                            // The difference is cast to byte, which keeps only its low 8 bits in
                            // the default unchecked context. For example, command 300 with offset
                            // 290 is stored as 10. Positions follow the enumeration order of the
                            // filtered dictionary.
                            stdProgFeatures[index++] = (byte)(dspSync.BleCommands[feature] - bleCommandOffset);

                            if (feature == _DeepNeuralNetworkNoiseReductionMode)
                            {
                                CyveZoLogger.Instance.Log($"DNRData:: In SetBleCommandOffsets for programIndex = {programIndex} for {_DeepNeuralNetworkNoiseReductionMode} commandValue = {stdProgFeatures[index - 1]}", Category.Trace);
                            }
                        }
                    }

                    byte[] stdFeatureBytes = stdFeatures.Value as byte[];

                    if (stdFeatureBytes != null)
                    {
                        // Programs 1 to 4 write one slice at (index - 1) × slice size. For
                        // example, program 3 with 9-byte slices starts at offset 18.
                        if (programIndex < 5)
                        {
                            int offsetIntoStdFeatures = (programIndex - 1) * sizeStdFeaturesInProgram;

                            if (offsetIntoStdFeatures < stdFeatureBytes.Length)
                            {
                                stdFeatureBytes.SetBytes(offsetIntoStdFeatures, stdProgFeatures, 0, sizeStdFeaturesInProgram);

                                stdFeatures.Value = stdFeatureBytes;
                            }
                        }
                        else if (programIndex == 5)
                        {
                            int offsetIntoStdFeatures = programIndex * sizeStdFeaturesInProgram;

                            if (offsetIntoStdFeatures < stdFeatureBytes.Length)
                            {
                                stdFeatureBytes.SetBytes(offsetIntoStdFeatures, stdProgFeatures, 0, sizeStdFeaturesInProgram);

                                stdFeatures.Value = stdFeatureBytes;
                            }
                        }
                        else
                        {
                            // Programs 6 and up copy the same slice into every slot from their
                            // index to the end. For example, program 6 with 8 programs of 9 bytes
                            // writes at offsets 54 and 63.
                            for (int progIndex = programIndex; progIndex < numProgsInCurrentSize; progIndex++)
                            {
                                int offsetIntoStdFeatures = progIndex * sizeStdFeaturesInProgram;

                                if (offsetIntoStdFeatures < stdFeatureBytes.Length)
                                {
                                    stdFeatureBytes.SetBytes(offsetIntoStdFeatures, stdProgFeatures, 0, sizeStdFeaturesInProgram);

                                    stdFeatures.Value = stdFeatureBytes;
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Verifies if the communicating partner is available or not.
        /// </summary>
        /// <param name="side">The side: left or right.</param>
        /// <returns>true/false</returns>
        private bool VerifyConnectedSide(EarSide side)
        {
            // True when the connected side includes the given side.
            return DeviceConnect.ConnectedSide.ContainsSide(side);
        }

        private ProgramWrapper CreateProgram(EarSide side, ProgramType programType, int programIndex)
        {
            // Invalid types return null without touching the collections.
            if (programType == ProgramType.Invalid)
            {
                return null;
            }

            ProgramWrapper programWrapper = null;
            if (side.IsMonaural())
            {
                lock (side == EarSide.Left ? _leftLockObject : _rightLockObject)
                {
                    List<ProgramWrapper> programCollection = GetProgramCollection(side);
                    if (programCollection != null)
                    {
                        // Types other than sound processing reuse any existing wrapper of that
                        // type. Sound processing reuses a wrapper only for indices 1 to 8, so an
                        // index of 0, a negative index or an index above 8 always yields a new
                        // wrapper.
                        if (programType != ProgramType.SoundProcessing)
                        {
                            programWrapper = programCollection.FirstOrDefault(p => p != null && p.Program?.ProgramType == programType);
                        }
                        else if (programIndex > 0 && programIndex <= _P6StdFeaturesCount)
                        {
                            programWrapper = programCollection.FirstOrDefault(p => p != null && p.Program?.ProgramType == programType && p.ProgramIndex == programIndex);
                        }

                        if (programWrapper == null)
                        {
                            HearingInstrument hi = DeviceSession.GetHearingInstrument(side);
                            if (hi?.Programs != null)
                            {
                                HearingInstrumentProgram hiProgram = null;

                                // A DFS wrapper reuses an existing DFS program on the instrument.
                                // A sound processing wrapper with a positive index reuses the
                                // program whose PresetNumber is index - 1. In every other case a
                                // new instrument program is created.
                                if (programType == ProgramType.DfsInitialization)
                                {
                                    hiProgram = hi.Programs.FirstOrDefault(p => p.ProgramType == programType);
                                }
                                else if (programType == ProgramType.SoundProcessing && programIndex > 0)
                                {
                                    hiProgram = hi.Programs.FirstOrDefault(p => p.ProgramType == ProgramType.SoundProcessing &&
                                                                                p.PresetNumber == programIndex - 1);
                                }

                                if (hiProgram == null)
                                {
                                    hiProgram = hi.Programs.CreateProgram(programType);
                                }

                                // New wrappers are always flagged as JALLERIX presets, so
                                // FinalProgram keeps them.
                                programWrapper = new ProgramWrapper(this, hiProgram, side, programIndex, true);

                                programCollection.Add(programWrapper);
                                SetProgramCollection(side, programCollection);
                            }
                        }
                        else if (programType == ProgramType.SoundProcessing)
                        {
                            // Reusing an existing sound processing wrapper flags it again, which
                            // undoes the unflagging done by a non-forced DeleteProgram.
                            if (programIndex >= 5)
                            {
                                CyveZoLogger.Instance.Log($"AutoProgram:: JallerixPresetProgram AutoProgram for {side}, ProgramIndex: {programIndex}", Category.Debug);
                            }
                            programWrapper.IsJallerixPresetProgram = true;
                        }
                    }
                }
            }

            return programWrapper;
        }

        public async Task ReadPrograms(EarSide side)
        {
            if (side.IsMonaural())
            {
                HearingInstrument hearingInstrument = this.DeviceSession.GetFittingSessionHearingInstrument(side);
                if (hearingInstrument != null)
                {
                    // Wrappers are first added for any sound processing programs on the instrument
                    // that have none, then all presets are taken offline before the read.
                    ReconcileProgramCollectionWithHI(side);

                    MarkProgramsPresetModeOffline(side);

                    List<ProgramWrapper> programCollection = GetProgramCollection(side);

                    // Keeps a reference to the live list, which is cleared further down after the
                    // presets are marked.
                    ResetRunningProgram(side);

                    var channel = DeviceCommunication.GetChannel(side);
                    // Reads the instrument over the side's channel on DeviceTask.
                    await DeviceTask.Run(() => { hearingInstrument.Read(channel); }, "hearingInstrumentRead", side).ConfigureAwait(false);

                    // Marks every wrapper with index 1 to 8 as a preset, whether flagged or not,
                    // so the instrument's programs get their preset types before the wrappers are
                    // discarded.
                    MarkProgramsPresetModeOnLine(side, true);

                    // The old wrappers are dropped without their Clear being called, unlike
                    // ClearProgramCollection.
                    programCollection.Clear();

                    ReadPersistedSlotCount(side);

                    DeviceSession.LogLastFittedID(side, "ReadPrograms");

                    // Only sound processing programs that can be read and have a preset type are
                    // read individually.
                    await DeviceTask.Run(() =>
                    {
                        foreach (HearingInstrumentProgram program in hearingInstrument.Programs)
                        {
                            if (program.ProgramType == ProgramType.SoundProcessing && program.CanReadProgram && program.PresetType != PresetType.NoPreset)
                            {
                                program.ReadProgram(channel);
                            }
                        }
                    }, "programReadProgram", side).ConfigureAwait(false);

                    // Rebuilds the wrappers. Only the read side's new wrappers are flagged, and
                    // each index is PresetNumber + 1.
                    CreateProgramWrappersFromHearingInstrumentPrograms(side);

                    // Slot counts are refreshed again from the read programs, and then the presets
                    // go offline so later edits stay in memory until FinalProgram.
                    ReadPersistedSlotCount(side);

                    MarkProgramsPresetModeOffline(side);
                }
            }
        }

        private void ReconcileProgramCollectionWithHI(EarSide side)
        {
            HearingInstrument hi = DeviceSession.GetHearingInstrument(side);
            List<ProgramWrapper> curCollection = GetProgramCollection(side);

            var hiPrograms = hi.Programs.Where(program => program.ProgramType == ProgramType.SoundProcessing);
            var programWrapper = curCollection.Where(program => program.Program?.ProgramType == ProgramType.SoundProcessing);

            // Counts the instrument's sound processing programs minus the sound processing
            // wrappers. Only a positive difference adds wrappers.
            int delta = hiPrograms.Count() - programWrapper.Count();

            if (delta > 0)
            {
                for (int i = 0; i < delta; i++)
                {
                    // The new index follows the highest normal index (1 to 4). If no normal index
                    // is positive, it follows the highest accessory index. An empty selection
                    // counts as 0.
                    int maxIndex = curCollection.Where(x => x.ProgramIndex <= 4).Max(x => (int?)x.ProgramIndex) ?? 0;

                    if (maxIndex <= 0)
                    {
                        maxIndex = curCollection.Where(x => x.ProgramIndex > 4).Max(x => (int?)x.ProgramIndex) ?? 0;
                    }
                    // Each pass creates the next index, so the next pass sees it. For example,
                    // wrappers at indices 1, 2 and 5 with a difference of 2 create 3 and then 4. A
                    // collection holding only -1 and 6 creates 7.
                    CreateProgram(side, maxIndex + 1);
                }
            }
        }

        public bool HasAutoPhonePresetSavedInTheInstrument(EarSide side)
        {
            bool retVal = false;

            return retVal;
        }

        #endregion

        #region Helpers

        /// <summary>
        /// Clears the program collection.
        /// </summary>
        /// <param name="programCollection">The program collection.</param>
        private void ClearProgramCollection(List<ProgramWrapper> programCollection)
        {
            // Each wrapper is cleared before the list is emptied. The list object stays the same,
            // so references held elsewhere see it empty.
            foreach (ProgramWrapper p in programCollection)
            {
                p.Clear();
            }
            programCollection.Clear();
        }

        /// <summary>
        /// Removes the extra normal programs.
        /// </summary>
        /// <param name="side">The side.</param>
        private void RemoveExtraNormalPrograms(EarSide side)
        {
            if (side.IsMonaural())
            {
                // Takes no lock itself. Each DeleteProgram call locks the wrapper's side, and the
                // candidates are first copied into a separate list.
                List<ProgramWrapper> programCollection = GetProgramCollection(side);
                if (programCollection != null)
                {
                    // Every sound processing wrapper not flagged as an JALLERIX preset is deleted. At
                    // index -1 or 8 it is removed fully, otherwise it is only re-queued.
                    var programsToRemove = programCollection.Where(p => p.Program != null && p.Program.ProgramType == ProgramType.SoundProcessing && !p.IsJallerixPresetProgram).ToList();

                    foreach (ProgramWrapper p in programsToRemove)
                    {
                        DeleteProgram(p);
                    }
                }
            }
        }

        public void RemoveUnusedExtraPrograms(EarSide side)
        {
            // Finds wrappers with a ProgramName property, an index below 5 and the text "Unused".
            // Index -1 is removed fully, while indices 1 to 4 are only unflagged and moved to the
            // end, because DeleteProgram treats them as non-independent.
            if (side.IsMonaural())
            {
                List<ProgramWrapper> programCollection = GetProgramCollection(side);
                if (programCollection != null)
                {
                    List<IProgramWrapper> removeProgramsList = new List<IProgramWrapper>();
                    foreach (IProgramWrapper progWrapper in programCollection)
                    {
                        if (progWrapper != null &&
                            progWrapper.PropertyExist("ProgramName") &&
                            progWrapper.ProgramIndex < 5 &&
                            progWrapper.ToString() == "Unused")
                        {
                            removeProgramsList.Add(progWrapper);
                        }
                    }

                    if (removeProgramsList != null)
                    {
                        foreach (var removeProgram in removeProgramsList)
                        {
                            if (removeProgram != null)
                            {
                                // Each candidate is looked up again among the sound processing
                                // wrappers by its index, and the first match is deleted.
                                ProgramWrapper removeProgram1 = programCollection.FirstOrDefault(p => p.Program != null && p.Program.ProgramType == ProgramType.SoundProcessing &&
                                 p.ProgramIndex == removeProgram.ProgramIndex);
                                if (removeProgram1 != null)
                                {
                                    DeleteProgram(removeProgram1);
                                }
                            }
                        }
                    }
                }
            }
        }

        internal override void Reset()
        {
            // Only the cached mute flags are reset. Program collections are cleared by
            // ClearProgramCollection or Dispose.
            ResetMuteCache();
        }

        /// <summary>
        /// Sets the running program.
        /// </summary>
        /// <param name="side">The side.</param>
        /// <param name="program">The program.</param>
        private void SetRunningProgram(EarSide side, HearingInstrumentProgram program)
        {
            // Only Right or Left are stored; any other side is ignored. Callers such as
            // ResetRunningProgram split Both into the two sides.
            if (side == EarSide.Right)
            {
                lock (_rightLockObject)
                {
                    _RunningProgramRight = program;
                }
            }
            else if (side == EarSide.Left)
            {
                lock (_leftLockObject)
                {
                    _RunningProgramLeft = program;
                }
            }
        }

        /// <summary>
        /// Gets the running program.
        /// </summary>
        /// <param name="side">The side.</param>
        /// <returns>HearingInstrumentProgram.</returns>
        private HearingInstrumentProgram GetRunningProgram(EarSide side)
        {
            HearingInstrumentProgram program = null;
            if (side == EarSide.Right)
            {
                lock (_rightLockObject)
                {
                    program = _RunningProgramRight;
                }
            }
            else if (side == EarSide.Left)
            {
                lock (_leftLockObject)
                {
                    program = _RunningProgramLeft;
                }
            }

            return program;
        }

        /// <summary>
        /// Sets the muted state.
        /// </summary>
        /// <param name="side">The side.</param>
        /// <param name="muted">if set to <c>true</c> [muted].</param>
        public void SetMuted(EarSide side, bool muted)
        {
            // Both sets the two flags. These flags are separate from the muted state that
            // ShouldMuteWhenStartingProgram reads from the device session.
            if (side.ContainsSide(EarSide.Right))
            {
                MutedRight = muted;
            }

            if (side.ContainsSide(EarSide.Left))
            {
                MutedLeft = muted;
            }
        }

        /// <summary>
        /// Cached mute flags set by SetMuted and cleared to false by Reset.
        /// </summary>
        internal bool MutedRight { get; private set; }

        internal bool MutedLeft { get; private set; }

        /// <summary>
        /// Makes the specified Normal programs in the hearing instrument online.
        /// </summary>
        /// <param name="side">The side.</param>
        private void MakePresetModeOnline(EarSide side, bool markDeviceExclusivePrograms)
        {
            if (side.IsMonaural())
            {
                List<ProgramWrapper> programCollection = GetProgramCollection(side);
                if (programCollection != null)
                {
                    // Walks sound processing wrappers in index order and only touches those with
                    // index 1 to 8.
                    IEnumerable<ProgramWrapper> programs = programCollection.Where(p => p.Program != null &&
                                                                        p.Program.ProgramType == ProgramType.SoundProcessing).OrderBy(p => p.ProgramIndex);
                    foreach (ProgramWrapper program in programs)
                    {
                        if (program.ProgramIndex > 0 && program.ProgramIndex <= _P6StdFeaturesCount)
                        {
                            if (program.IsJallerixPresetProgram || markDeviceExclusivePrograms)
                            {
                                program.IsJallerixPresetProgram = true;
                                // Index 5 and up become AutoProgram presets; 1 to 4 become Normal.
                                // For example, index 6 becomes AutoProgram. A rejected assignment
                                // is logged and the loop continues.
                                ProgramPresetMode presetType = (program.ProgramIndex >= 5) ? ProgramPresetMode.AutoProgram : ProgramPresetMode.Normal;
                                if (program.ProgramPresetType != presetType)
                                {
                                    try
                                    {
                                        program.ProgramPresetType = presetType;
                                    }
                                    catch (ArgumentException argEx)
                                    {
                                        CyveZoLogger.Instance.LogXPlatformException(argEx);
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Makes all the Normal programs in the hearing instrument offline.
        /// </summary>
        /// <param name="side">The side.</param>
        private void MakePresetModeOffline(EarSide side)
        {
            if (side.IsMonaural())
            {
                // Every sound processing program on the instrument loses its preset type, whether
                // or not it has a wrapper. Wrappers and their flags are not changed.
                HearingInstrument hi = DeviceSession.GetHearingInstrument(side);
                if (hi != null)
                {
                    IEnumerable<HearingInstrumentProgram> programs = hi.Programs.Where(p => p.ProgramType == ProgramType.SoundProcessing)
                                                                                .OrderBy(p => p.PresetNumber);

                    foreach (HearingInstrumentProgram program in programs)
                    {
                        if (program.PresetType != PresetType.NoPreset)
                        {
                            program.PresetType = PresetType.NoPreset;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Gets the collection of program wrappers, respectively
        /// for Right and Left
        /// </summary>
        /// <returns>List<ProgramWrapper></returns>
        private List<ProgramWrapper> GetProgramCollection(EarSide side, bool useLock = true)
        {
            // The lock only covers reading the field. The returned list is live, so callers that
            // change it take the side lock themselves and call this with useLock false.
            // Non-monaural sides get null.
            List<ProgramWrapper> program = null;
            if (side.IsMonaural())
            {
                if (useLock)
                {
                    lock (side == EarSide.Left ? _leftLockObject : _rightLockObject)
                    {
                        program = side == EarSide.Left ? _ProgramCollectionLeft : _ProgramCollectionRight;
                    }
                }
                else
                {
                    program = side == EarSide.Left ? _ProgramCollectionLeft : _ProgramCollectionRight;
                }
            }

            return program;
        }

        /// <summary>
        /// Sets the collection of program wrappers, respectively
        /// for Right and Left
        /// </summary>
        private void SetProgramCollection(EarSide side, List<ProgramWrapper> programCollection)
        {
            // Replaces the side's list reference; other sides are ignored.
            if (side.IsMonaural())
            {
                if (side == EarSide.Left)
                {
                    _ProgramCollectionLeft = programCollection;
                }
                else
                {
                    _ProgramCollectionRight = programCollection;
                }
            }
        }

        /// <summary>
        /// Resets the mute cache.
        /// </summary>
        private void ResetMuteCache()
        {
            this.MutedLeft = false;
            this.MutedRight = false;
        }

        /// <summary>
        /// Clears the bimodal pairing of the hearing instrument.
        /// </summary>
        /// <param name="side">The side.</param>
        public void ClearBimodalPairing(EarSide side)
        {
            // Runs the instrument command without a channel when the instrument exposes it.
            // Failures are logged at debug level and not rethrown.
            const string clearBimodalPairingCommand = "BtleFittingData.ClearBimodalPairing";

            HearingInstrument hi = DeviceSession.GetHearingInstrument(side);
            if (hi != null && hi.Commands.ContainsKey(clearBimodalPairingCommand))
            {
                try
                {
                    object result = hi.Commands[clearBimodalPairingCommand].Execute();
                    CyveZoLogger.Instance.Log($"ClearBimodalPairing:: {clearBimodalPairingCommand} command returned: {result}", Category.Debug);
                }
                catch (Exception ex)
                {
                    CyveZoLogger.Instance.Log("ClearBimodalPairing:: Error executing BtleFittingData.ClearBimodalPairing - " + ex?.Message, Category.Debug);
                }
            }
        }

        #endregion

        #region Dispose

        public override void Dispose()
        {
            // Clears the running programs and empties both wrapper lists, calling Clear on each
            // wrapper.
            this.ClearProgramCollection(EarSide.Both);
        }
        #endregion

        #region Commands/Synchronizers

        /// <summary>
        /// Synchronizes offline.
        /// </summary>
        public async Task SynchronizeOffline()
        {
            try
            {
                // Pairs programs only when both sides list the same number of sound processing
                // programs. GetPrograms renumbers the indices from the preset numbers first.
                await Task.Run(() =>
                {
                    // Get the left/right programs
                    List<IProgramWrapper> rightPrograms = GetPrograms(EarSide.Right);
                    List<IProgramWrapper> leftPrograms = GetPrograms(EarSide.Left);
                    if ((rightPrograms?.Count ?? 0) == (leftPrograms?.Count ?? 0))
                    {
                        // Iterate through the right programs
                        rightPrograms.ForEach(rightProgram =>
                        {
                            Ratatosk.Product.HearingInstrumentProgram rightFittingSessionHearingInstrument = (rightProgram as ProgramWrapper)?.Program;

                            if (rightFittingSessionHearingInstrument != null)
                            {
                                // Get the equivalent left hi program
                                Ratatosk.Product.HearingInstrumentProgram leftFittingSessionHearingInstrument = (leftPrograms.FirstOrDefault(l => l.ProgramIndex == rightProgram.ProgramIndex) as ProgramWrapper)?.Program;
                                if (leftFittingSessionHearingInstrument != null)
                                {
                                    try
                                    {
                                        // Syncronize the right hi program with the left one
                                        SynchronizationHelper.SideToSideSynchronization(leftFittingSessionHearingInstrument, rightFittingSessionHearingInstrument, Ratatosk.Side.Both);
                                    }
                                    catch (Exception ex)
                                    {
                                        CyveZoLogger.Instance.Log($"SideToSideSynchronization.SynchronizeOffline exception: {ex.Message}", Category.Error);
                                    }
                                }

                            }
                        });
                    }
                }).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                CyveZoLogger.Instance.LogException(ex);
            }
        }
        #endregion

        #endregion
    }
}

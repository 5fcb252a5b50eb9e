/*
 * Implements program behaviour for instruments without linked-program support, driving the device
 * through named blackboard commands. SetPresetType moves the program between preset classes and
 * keeps the device preset table consistent: it backs the table up, allocates a free slot, and
 * shifts later presets of the old class down one slot to close the gap. StartProgram, StopProgram
 * and Synchronize run the session over a channel, while the read and write methods move blackboard
 * contents to or from the program's preset number. Commands are indexed directly, so a missing
 * name throws KeyNotFoundException; only StopProgram checks for its command first.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace CyveZo.Ratatosk.Product.HearingInstrumentProgramStrategies
{
    internal class LegacyHearingInstrumentProgramStrategy : BaseHearingInstrumentProgramStrategy
    {
        private bool _isActive;
        
        public override bool IsActive
        {
            get
            {
                return _isActive;
            }
            set
            {
                _isActive = value;

                // Set all other programs "not active"
                if (value)
                {
                    // Setting true asks the controller, if there is one, to deactivate every other
                    // program by instance id; setting false changes only this flag.
                    Program.Blackboard.BlackboardsController?.DisableOtherPrograms(Program.InstanceId);
                }
            }
        }

        public LegacyHearingInstrumentProgramStrategy(HearingInstrumentProgram program)
            : base(program)
        {
        }

        public override void SetPresetType(PresetType value)
        {
            // Throw exception if given a combination is not allowed
            if (value != PresetType.NoPreset)
            {
                // Any real preset class needs a ProgramType that is allowed in presets; NoPreset
                // is always accepted.
                if (!IsAllowedInPreset)
                {
                    throw new ArgumentException("Illegal combination of PresetType and ProgramType");
                }
            }

            var oldPresetType = PresetType;
            var oldPresetNumber = PresetNumber;
            var reposition = true;
            // The backup is taken before any change so that the catch block can restore the preset
            // table exactly as it was.
            BlackboardCommands["PresetTableHandler.Backup"].Invoke();

            try
            {
                // Should we change position of other normal presets shuffling overlying down
                var shuffle = false;
                // Prepare for shuffling if we are leaving normal presets
                Dictionary<int, HearingInstrumentProgram> normalPresetPrograms = null;
                // The current PresetType is still the old one here, so shuffling is needed only
                // when the program is leaving a preset class.
                if (PresetType != PresetType.NoPreset)
                {
                    shuffle = true;
                    // The dictionary is keyed by the preset numbers as they are before the move,
                    // and the shuffle loop later looks programs up by those numbers.
                    normalPresetPrograms = HearingInstrument.GetProgramsOfPresetType(oldPresetType).ToDictionary(p => p.PresetNumber);
                }

                // Find a new place for the program
                if (value != PresetType.NoPreset)
                {
                    var newPresetNumber = (int)BlackboardCommands["PresetTableHandler.FindFree"].Invoke(value);
                    // FindFree returns -1 when the requested class has no free slot; the exception
                    // goes through the catch block, which restores the table.
                    if (newPresetNumber == -1)
                    {
                        throw new ArgumentException("No more free presets of that class");
                    }

                    BlackboardCommands["PresetTableHandler.SetPresetUsed"].Invoke(newPresetNumber);
                    PresetNumber = newPresetNumber;
                }
                else
                {
                    // -1 marks a program that holds no preset; the write methods refuse negative
                    // numbers.
                    PresetNumber = -1;
                }

                // Set the type before shuffling the other programs
                SetPresetTypeInternal(value);

                if (shuffle)
                {
                    var activePresets = ((IEnumerable<int>)BlackboardCommands["PresetTableHandler.ActivePresets"].Invoke(oldPresetType)).ToList();

                    // Clear used flag for old program
                    BlackboardCommands["PresetTableHandler.ClearPresetUsed"].Invoke(oldPresetNumber);

                    // Find programs after the new position that need to move
                    var affected = activePresets.SkipWhile(t => t <= oldPresetNumber).ToList();
                    // Example: the old number is 2 and the old class has active presets [1,2,3,5],
                    // so affected is [3,5]. The loop runs i = 3 to 5 and moves the programs at 3
                    // and 5 to 2 and 4, each clearing its old used flag and setting the new one.
                    if (affected.Count != 0)
                    {
                        for (var i = affected.First(); i <= activePresets.Last(); i++)
                        {
                            if (normalPresetPrograms.ContainsKey(i))
                            {
                                var p = normalPresetPrograms[i];
                                BlackboardCommands["PresetTableHandler.ClearPresetUsed"].Invoke(p.PresetNumber);
                                p.PresetNumber -= 1;
                                BlackboardCommands["PresetTableHandler.SetPresetUsed"].Invoke(p.PresetNumber);
                            }
                        }
                    }

                    // Once the shuffle has finished, a later failure in the link loop is rethrown
                    // without restoring the preset number, type or table.
                    reposition = false;
                }

                // Linked programs follow the base program into the same preset class.
                foreach (var programLink in ProgramLinks.Values)
                {
                    programLink.SetPresetType(value);
                }
            }
            catch (Exception)
            {
                // Restore object
                if (reposition)
                {
                    PresetNumber = oldPresetNumber;
                    SetPresetTypeInternal(oldPresetType);

                    // When setting preset type fails, the preset table is restored to the state it was in before the method was called.
                    BlackboardCommands["PresetTableHandler.Restore"].Invoke();
                }

                throw;
            }
        }

        /// <summary>
        /// The order matters: blackboard initialization, the first start handshake, a full
        /// synchronization with the device, then the second start command. If any step throws,
        /// IsActive is never set.
        /// </summary>
        public override void StartProgram(Channel channel)
        {
            if (channel == null)
            {
                throw new ArgumentNullException(nameof(channel));
            }

            // Initialize the blackboard values that are not part of the synchronization group
            Logger.Trace("I Initializing blackboard");
            Blackboard.Initialize();
            Logger.Trace("I Initialization of blackboard done.");

            // Do the startup handshake
            Logger.Trace("I Invoking StartHandler.StartProgram");
            BlackboardCommands["StartHandler.StartProgram"].Invoke(channel, ProgramType);
            Logger.Trace("I Invoking StartHandler.StartProgram done.");

            // Synchronize the blackboard values with the instrument
            Logger.Trace("I Doing full synchronization");
            Blackboard.Synchronize(channel, SynchronizationType.Full);
            Logger.Trace("I Full synchronization done.");

            // Start the program
            Logger.Trace("I invoking StartHandler.StartProgram2");
            BlackboardCommands["StartHandler.StartProgram2"].Invoke(channel, ProgramType);
            Logger.Trace("I StartHandler.StartProgram2 done");

            // Register value to ensure we wait for the device to come back online, when we start an OS update programming session
            BootStateInformation.SetBootState(channel.ChannelId, BootType.Normal);
            
            Program.IsActive = true;
        }

        public override void StopProgram(Channel channel)
        {
            try
            {
                // The stop command is optional. Any failure is only traced and swallowed, and the
                // finally block marks the program inactive whatever happens.
                if (BlackboardCommands.ContainsKey("StartHandler.StopProgram"))
                {
                    BlackboardCommands["StartHandler.StopProgram"].Invoke(channel);
                }

            }
            catch (Exception ex)
            {
                Logger.Trace("I Stopping program failed: " + ex.Message);
            }
            finally
            {
                Program.IsActive = false;
            }
            
        }

        public override void Synchronize(Channel channel, SynchronizationType synchronizationType)
        {
            if (channel == null)
            {
                throw new ArgumentNullException(nameof(channel));
            }
            Blackboard.Synchronize(channel, synchronizationType);
        }

        public override void ReadProgram(Channel channel)
        {
            // Reading requires that the preset table reports a stored program at this number;
            // otherwise a ProductException is thrown before anything is initialized.
            if (!((bool)BlackboardCommands["PresetTableHandler.CanReadPresetAtPresetNumber"].Invoke(PresetNumber)))
            {
                throw new ProductException("No program stored in preset");
            }

            BlackboardCommands["PresetHandler.InitializePreset"].Invoke(PresetNumber);
            // The blackboard property holds a short, so the number is narrowed before it is
            // stored.
            BlackboardProperties["PresetNumber"].Value = (short)PresetNumber;

            // Read the program from the instrument
            BlackboardCommands["PresetHandler.ReadFromPreset"].Invoke(channel, PresetNumber);
            
            // Initialize program the way the driver dictates
            Blackboard.Initialize();
            // Initialize runs after the read and may change values, so the dirty flag is cleared
            // last and the freshly read state counts as unmodified.
            Blackboard.IsDirty = false;
        }

        /// <summary>
        /// Writes into the in-memory image by processor type, without a channel, and marks the slot
        /// used in both the preset table and its copy before clearing the dirty flag.
        /// </summary>
        public override void WriteProgram()
        {
            if (ProgramType == ProgramType.Unknown)
            {
                throw new ProductException("Do not write the HearingInstrument program");
            }
            if (PresetNumber < 0)
            {
                throw new ProductException("Cannot write a to negative button preset number.");
            }

            BlackboardCommands["PresetHandler.InitializePreset"].Invoke(PresetNumber);
            BlackboardProperties["PresetNumber"].Value = (short)PresetNumber;
            BlackboardCommands["PresetHandler.InternalWriteToPreset"].Invoke(Program.StorageLayout.Platform.ProcessorType, PresetNumber, ProgramType);
            BlackboardCommands["PresetTableHandler.SetPresetUsed"].Invoke(PresetNumber);
            BlackboardCommands["PresetTableHandler.SetPresetUsedInCopy"].Invoke(PresetNumber);
            Blackboard.IsDirty = false;
        }

        /// <summary>
        /// Writes over the channel with the same checks. Unlike the overload without a channel, it
        /// does not initialize the preset first and leaves Blackboard.IsDirty unchanged.
        /// </summary>
        public override void WriteProgram(Channel channel)
        {
            if (ProgramType == ProgramType.Unknown)
            {
                throw new ProductException("Do not write the HearingInstrument program");
            }
            if (PresetNumber < 0)
            {
                throw new ProductException("Cannot write a to negative button preset number.");
            }

            BlackboardProperties["PresetNumber"].Value = (short)PresetNumber;
            BlackboardCommands["PresetHandler.WriteToPreset"].Invoke(channel, PresetNumber, ProgramType);
            BlackboardCommands["PresetTableHandler.SetPresetUsed"].Invoke(PresetNumber);
            BlackboardCommands["PresetTableHandler.SetPresetUsedInCopy"].Invoke(PresetNumber);
            
        }

        public override void WriteGlobalPropertiesProgram()
        {
            // Passes -1 as the preset number in place of PresetNumber, the same value this class
            // uses for a program with no preset.
            BlackboardCommands["PresetHandler.InternalWriteToPreset"].Invoke(StorageLayout.Platform.ProcessorType, -1, ProgramType);
        }

        public override void WriteGlobalPropertiesProgram(Channel channel)
        {
            BlackboardCommands["PresetHandler.WriteToPreset"].Invoke(channel, -1, ProgramType);
        }

        public override void WriteProgramAsFastLoadPreset()
        {
            // The command returns a boxed value that is unboxed as short, which throws
            // InvalidCastException unless it is exactly a short; the result is then widened to
            // int.
            int fastLoadPresetNumber = (short)BlackboardCommands["StartHandler.ProgramTypeToFastLoadPresetNumber"].Invoke(ProgramType);
            BlackboardCommands["PresetHandler.WriteFastLoadPreset"].Invoke(Blackboard.StorageLayout.Platform.ProcessorType,
                                                                       fastLoadPresetNumber, ProgramType);
            BlackboardCommands["PresetTableHandler.SetPresetUsed"].Invoke(fastLoadPresetNumber);
        }
    }
}

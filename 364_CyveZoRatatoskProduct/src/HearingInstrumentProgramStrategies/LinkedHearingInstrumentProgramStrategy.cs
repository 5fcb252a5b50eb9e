/*
 * Runs one hearing-instrument program by invoking named commands on its blackboard, and a base
 * program also drives its program links. StartProgram stops any other active base program,
 * initializes the blackboard, and runs StartHandler.StartProgram, a full synchronize and
 * StartHandler.StartProgram2. It then sets the channel's boot state, marks the program active and
 * starts the active links. StopProgram runs in reverse order, links before the base. SetPresetType
 * moves the program between presets through PresetController commands, closes the gap it leaves
 * and rolls back on failure. Program.IsActive, PresetNumber and the blackboard dirty flag are the
 * shared state.
 */
namespace CyveZo.Ratatosk.Product.HearingInstrumentProgramStrategies
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;

    /// <summary>
    /// Only StopProgram tests whether a command is registered before invoking it; every other
    /// method indexes BlackboardCommands directly.
    /// </summary>
    internal class LinkedHearingInstrumentProgramStrategy : BaseHearingInstrumentProgramStrategy
    {
        /// <summary>
        /// Passed with the channel to each StartHandler command; SetPresetType also uses it to
        /// select the programs of the old preset type.
        /// </summary>
        private int ApplicationId => Program.ApplicationId;

        /// <summary>
        /// Stored on the strategy and not changed by any method here; StartProgram and StopProgram
        /// update Program.IsActive instead.
        /// </summary>
        public override bool IsActive { set; get; }

        private bool IsLinkedProgram => Program.IsLinkedProgram;

        /// <summary>
        /// Turns on the base-program paths: only a base program also stops, starts, synchronizes
        /// and reads its links.
        /// </summary>
        private bool IsBaseProgram => Program.IsBaseProgram;

        public LinkedHearingInstrumentProgramStrategy(HearingInstrumentProgram program) : base(program) { }

        /// <summary>
        /// Example: programs of the old type hold presets 0 to 4, this one holds 2, the new type is
        /// Offline, and GetActivePresets returns 0 to 4. PresetNumber becomes -1 and preset 2 is
        /// released, so presetsToMoveDown is [3, 4]. The programs at 3 and 4 move to 2 and 3, each
        /// one released and then reserved again, which keeps the numbers contiguous.
        /// </summary>
        public override void SetPresetType(PresetType value)
        {
            // Offline is always accepted; any other type needs IsAllowedInPreset. The check runs
            // before any state changes, so this throw needs no rollback.
            if (value != PresetType.Offline && !IsAllowedInPreset)
            {
                throw new ArgumentException("Illegal combination of PresetType and ProgramType");
            }

            // Kept for the rollback in the catch block and for finding which presets lie above the
            // released one.
            var oldPresetType = PresetType;
            var oldPresetNumber = PresetNumber;
            bool restore = true;
            if (Logger?.IsTraceEnabled == true)
            {
                Logger.Trace($"{nameof(LinkedHearingInstrumentProgramStrategy)}.{nameof(SetPresetType)}:> Name={Program.Name}, PresetNummber={PresetNumber}, PresetType={value}, oldPresetType={oldPresetType}");
            }

            // The backup is taken before any number is requested or released, so
            // PresetController.Restore in the catch can return the controller to this point.
            BlackboardCommands["PresetController.Backup"].Invoke();

            try
            {
                // Store all programs with presets of the given type in  a dictionary.
                Dictionary<int, HearingInstrumentProgram> myProgramsOfPresetType = null;
                bool shifting = false;
                // PresetType still holds the old type here, so shifting happens only when the
                // program leaves a real preset. ToDictionary keys the programs by preset number
                // and throws if two share a number; the catch then rolls back.
                if (PresetType != PresetType.Offline)
                {
                    shifting = true;
                    myProgramsOfPresetType = HearingInstrument.Programs.GetProgramsOfPresetType(oldPresetType, ApplicationId).ToDictionary(p => p.PresetNumber);
                }

                if (value != PresetType.Offline)
                {
                    // We want to go into a preset. 
                    // Reserve a new presetnumber for this program
                    int candidatePreset = (int)BlackboardCommands["PresetController.RequestPresetNumber"].Invoke();
                    // -1 means there is no free number of that class. The throw reaches the catch
                    // while restore is still true, so the old type and number are put back.
                    if (candidatePreset == -1)
                    {
                        throw new ArgumentException("No more free presets of that class");
                    }

                    PresetNumber = candidatePreset;
                }
                else
                {
                    // Offline programs carry -1, which WriteProgram later rejects as a negative
                    // preset number.
                    PresetNumber = -1;
                }

                // Applied only after the new number is in place, and undone in the catch if a
                // later step fails while restore is still true.
                SetPresetTypeInternal(value);

                if (shifting)
                {
                    // Release the preset-number to make a hole in the list of programs with presets, 
                    // which will shift down the ones above.
                    var candidatePresets = ((IEnumerable<int>)BlackboardCommands["PresetController.GetActivePresets"].Invoke()).ToList();
                    BlackboardCommands["PresetController.ReleasePresetNumber"].Invoke((int)oldPresetNumber);

                    // Get all presets which are > oldPresetNumber, these needs to be moved down one.
                    var presetsToMoveDown = candidatePresets.SkipWhile(t => t <= oldPresetNumber).ToList();
                    if (presetsToMoveDown.Any()) // no need to do anything if the preset to release was the highest one.
                    {
                        // Walks every number from the first to the last preset above the old one;
                        // a number with no program of the old type fails the ContainsKey test and
                        // is skipped.
                        for (int i = presetsToMoveDown.First(); i <= presetsToMoveDown.Last(); i++)
                        {
                            if (myProgramsOfPresetType.ContainsKey(i))
                            {
                                // The dictionary keys are the numbers from before the shift, so
                                // each lookup still finds the right program after earlier ones
                                // were decremented.
                                HearingInstrumentProgram program = myProgramsOfPresetType[i];
                                // Releasing, decrementing and then reserving keeps the
                                // controller's reserved set equal to the programs' numbers.
                                // Because the loop works upward, slot i-1 was freed just before it
                                // is reserved again.
                                BlackboardCommands["PresetController.ReleasePresetNumber"].Invoke(program.PresetNumber);
                                program.PresetNumber--;
                                BlackboardCommands["PresetController.ReservePresetNumber"].Invoke(program.PresetNumber);
                            }
                        }
                    }

                    // From here on a failure is rethrown without rollback, because the presets are
                    // already renumbered. When no shift happened, restore stays true, so a failing
                    // link still triggers the rollback.
                    restore = false;
                }

                // Each link is moved to the same preset type as its program.
                foreach (HearingInstrumentProgramLink link in ProgramLinks.Values)
                {
                    link.SetPresetType(value);
                }
            }
            catch (Exception)
            {
                Logger.Error($"Exception while setting ProgramType={value} on Program={Program.Name}");
                // The rollback restores the number and type first, then asks the controller to
                // restore the state saved by Backup; throw; keeps the original stack trace.
                if (restore)
                {
                    PresetNumber = oldPresetNumber;
                    SetPresetTypeInternal(oldPresetType);
                    BlackboardCommands["PresetController.Restore"].Invoke();
                }

                throw; // Rethrow
            }

            if (Logger?.IsTraceEnabled == true)
            {
                Logger.Trace($"{nameof(LinkedHearingInstrumentProgramStrategy)}.{nameof(SetPresetType)}:< Name={Program.Name}, PresetNummber={PresetNumber}, PresetType={value}");
            }
        }

        /// <summary>
        /// A null channel throws ArgumentNullException before any state changes.
        /// </summary>
        public override void StartProgram(Channel channel)
        {
            if (channel == null)
            {
                throw new ArgumentNullException(nameof(channel));
            }

            HearingInstrumentProgram baseProgram;
            if (IsBaseProgram)
            {
                // Only one base program may be active. Another active base program is stopped on
                // the same channel first; this program is not stopped if it is already the active
                // one.
                baseProgram = (from program in HearingInstrument.Programs where program.IsBaseProgram && program.IsActive select program).FirstOrDefault();
                if (baseProgram != null && baseProgram != Program)
                {
                    if (Logger?.IsTraceEnabled == true)
                    {
                        Logger.Trace("LinkedHearingInstrumentProgramStrategy.StartProgram: Program=" + Program.Name + ", Stopping active base program before starting new base program.");
                    }

                    baseProgram.Stop(channel);
                }
            }

            // The blackboard is initialized before either StartHandler command runs.
            Blackboard.Initialize();

            if (Logger?.IsTraceEnabled == true)
            {
                Logger.Trace("LinkedHearingInstrumentProgramStrategy.StartProgram: Program=" + Program.Name + ", Invoking StartHandler.StartProgram");
            }

            // The timing only feeds the trace messages; it is restarted below so StartProgram2 is
            // measured on its own.
            var elapsed = Stopwatch.StartNew();

            BlackboardCommands["StartHandler.StartProgram"].Invoke(channel, ApplicationId);
            if (Logger?.IsTraceEnabled == true)
            {
                Logger.Trace($"{nameof(LinkedHearingInstrumentProgramStrategy)}.{nameof(StartProgram)}: Program={Program.Name}, Invoking StartHandler.StartProgram done ({elapsed.ElapsedMilliseconds} ms)");
            }

            // see FS3-2041 for an explanation why we use the 'full' synchronization type 
            Blackboard.Synchronize(channel, SynchronizationType.Full);

            // Invoke the 'StartProgram2' command.
            if (Logger?.IsTraceEnabled == true)
            {
                Logger.Trace("LinkedHearingInstrumentProgramStrategy.StartProgram: Program=" + Program.Name + ", invoking StartHandler.StartProgram2");
            }

            // A full synchronize has run between the two start commands, and by the
            // SynchronizationType docs it performs every registered stage regardless of dirty
            // state.
            elapsed.Restart();
            BlackboardCommands["StartHandler.StartProgram2"].Invoke(channel, ApplicationId);
            if (Logger?.IsTraceEnabled == true)
            {
                Logger.Trace($"{nameof(LinkedHearingInstrumentProgramStrategy)}.{nameof(StartProgram)}: Program={Program.Name}, StartHandler.StartProgram2 done ({elapsed.ElapsedMilliseconds} ms)");
            }

            // Boot state and IsActive are set only after both commands succeed. An exception from
            // either leaves Program.IsActive unchanged and starts no links.
            BootStateInformation.SetBootState(channel.ChannelId, BootType.Boot2);
            Program.IsActive = true;

            // Only base programs have links, activate the program links
            if (IsBaseProgram)
            {
                // Links start in priority order after the base program, and inactive links are
                // skipped with a trace message.
                foreach (var programLink in ProgramLinks.ProgramLinksPrioritized)
                {
                    if (programLink.IsActive)
                    {
                        programLink.StartProgram(channel);
                    }
                    else
                    {
                        if (Logger?.IsTraceEnabled == true)
                        {
                            Logger.Trace($"{nameof(LinkedHearingInstrumentProgramStrategy)}.{nameof(StartProgram)}: Program={Program.Name}, Skipping start as program link is inactive ({programLink})");
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Links are stopped before the base program. Any exception is logged as a warning and
        /// swallowed, so a failing link stop also skips the remaining links and the base stop
        /// command. Program.IsActive is cleared in every case.
        /// </summary>
        public override void StopProgram(Channel channel)
        {
            try
            {
                // For base programs, stop the links first before stopping the base program
                if (IsBaseProgram)
                {
                    foreach (HearingInstrumentProgramLink programLink in ProgramLinks.ProgramLinksPrioritized)
                    {
                        if (programLink.IsActive)
                        {
                            programLink.StopProgram(channel);
                        }
                        else
                        {
                            if (Logger?.IsTraceEnabled == true)
                            {
                                Logger.Trace($"{nameof(LinkedHearingInstrumentProgramStrategy)}.{nameof(StopProgram)}: Program={Program.Name}, Skipping stop as program link is inactive ({programLink})");
                            }
                        }
                    }
                }

                // If the StopProgram command is missing, the code only logs a warning, and the
                // program is still marked inactive.
                if (BlackboardCommands.ContainsKey("StartHandler.StopProgram"))
                {
                    if (Logger?.IsTraceEnabled == true)
                    {
                        Logger.Trace("LinkedHearingInstrumentProgramStrategy.StopProgram: Program=" + Program.Name + ", StartHandler.StopProgram");
                    }

                    BlackboardCommands["StartHandler.StopProgram"].Invoke(channel, ApplicationId);
                }
                else
                {
                    if (Logger?.IsWarnEnabled == true)
                    {
                        Logger.Warn("LinkedHearingInstrumentProgramStrategy.StopProgram: Program=" + Program.Name + ", StartHandler.StopProgram is not available on the Blackboard");
                    }
                }
            }
            catch (Exception ex)
            {
                // The channel used to communicate with the IHA might have been disconnected
                // so that writing the command in the BlackBoard might have failed, in that 
                // case, the program is effectively stopped, so log the error and move on...
                Logger.Warn(ex, "LinkedHearingInstrumentProgramStrategy.StopProgram: Program=" + Program.Name + ", Stopping program failed: " + ex.Message);
            }
            finally
            {
                Program.IsActive = false;
            }
        }

        /// <summary>
        /// Links whose IsActive changed to false are stopped first. The base blackboard is then
        /// synchronized with the requested type, and finally all active links are synchronized with
        /// the same type.
        /// </summary>
        public override void Synchronize(Channel channel, SynchronizationType synchronizationType)
        {
            if (channel == null)
            {
                throw new ArgumentNullException(nameof(channel));
            }

            // Stop any program links no longer active
            if (IsBaseProgram)
            {
                // Picks links whose active flag is dirty and now false; links that are inactive
                // but not dirty are left alone.
                foreach (HearingInstrumentProgramLink programLink in ProgramLinks.ProgramLinksPrioritized.Where(l => l.IsActiveIsDirty && !l.IsActive))
                {
                    programLink.StopProgram(channel);
                }
            }

            // Synchronize base program
            if (Logger?.IsDebugEnabled == true)
            {
                Logger.Debug($"{nameof(LinkedHearingInstrumentProgramStrategy)}.{nameof(Synchronize)}: Program={Program.Name}, Blackboard.Synchronize({synchronizationType})");
            }

            {
                Blackboard.Synchronize(channel, synchronizationType);
            }

            // Synchronize any links
            if (IsBaseProgram)
            {
                ProgramLinks.SynchronizeAllActive(channel, synchronizationType);
            }
        }

        /// <summary>
        /// Loads the preset through the controller, then initializes the blackboard and clears
        /// IsDirty so freshly read values do not count as pending changes. A base program then
        /// reads each fittable linked program in priority order.
        /// </summary>
        public override void ReadProgram(Channel channel)
        {
            BlackboardCommands["PresetController.ReadFromPreset"].Invoke(channel);

            Blackboard.Initialize();
            Blackboard.IsDirty = false;
            if (!Program.IsBaseProgram)
                return;

            foreach (var link in ProgramLinks.ProgramLinksPrioritized.Where(programLink => programLink.Program.IsFittable))
            {
                link.Program.ReadProgram(channel);
            }
        }

        /// <summary>
        /// Rejects the global properties program and any negative preset number, such as -1 for
        /// Offline, then writes the program and clears the dirty flag.
        /// </summary>
        public override void WriteProgram()
        {
            if (ProgramType == ProgramType.GlobalPropertiesProgram)
            {
                throw new ProductException("Do not write the HearingInstrument program");
            }

            if (PresetNumber < 0)
            {
                throw new ProductException("Cannot write a to negative button preset number.");
            }

            BlackboardCommands["PresetController.WriteProgram"].Invoke();
            Blackboard.IsDirty = false;
        }

        /// <summary>
        /// Makes the same checks as WriteProgram(), but writes to the given channel and leaves
        /// Blackboard.IsDirty as it was.
        /// </summary>
        public override void WriteProgram(Channel channel)
        {
            if (ProgramType == ProgramType.GlobalPropertiesProgram)
            {
                throw new ProductException("Do not write the HearingInstrument program");
            }

            if (PresetNumber < 0)
            {
                throw new ProductException("Cannot write a to negative button preset number.");
            }

            BlackboardCommands["PresetController.WriteProgramToChannel"].Invoke(channel);
        }

        /// <summary>
        /// Neither this method nor its channel overload checks the program type or the preset
        /// number.
        /// </summary>
        public override void WriteGlobalPropertiesProgram()
        {
            BlackboardCommands["PresetController.WriteGlobalPropertiesProgram"].Invoke();
        }

        public override void WriteGlobalPropertiesProgram(Channel channel)
        {
            BlackboardCommands["PresetController.WriteGlobalPropertiesProgramToChannel"].Invoke(channel);
        }

        /// <summary>
        /// Invoked without any check on program type or preset number.
        /// </summary>
        public override void WriteProgramAsFastLoadPreset()
        {
            BlackboardCommands["PresetController.WriteFastLoadPreset"].Invoke();
        }
    }
}

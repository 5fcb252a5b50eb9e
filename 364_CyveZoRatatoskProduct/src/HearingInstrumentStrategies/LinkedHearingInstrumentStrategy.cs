/*
 * Program handling for instruments whose programs are linked to a SoundProcessing base program.
 * CreatePrograms asks the device for the active presets of the SoundProcessing application,
 * creates a base program for each preset not yet represented, and gives each linked program the
 * preset at the same position in its own application's active list. FinalProgramming writes dirty
 * programs, writes a fast-load preset for every possible program type, finalizes the instrument,
 * writes global properties, fixes zero-page pointers and prepares layout items for writing, in
 * that order. ReserveFastLoadPresetNumbers marks those fast-load slots as used.
 */
using CyveZo.Ratatosk.NvramLayout;
using CyveZo.Ratatosk.Product.HearingInstrumentProgramStrategies;
using System;
using System.Collections.Generic;
using System.Linq;

namespace CyveZo.Ratatosk.Product.HearingInstrumentStrategies
{
    internal class LinkedHearingInstrumentStrategy : BaseHearingInstrumentStrategy
    {
        public LinkedHearingInstrumentStrategy(HearingInstrument hearingInstrument)
            : base(hearingInstrument)
        {
        }

        public override void StopRunningProgram(Channel channel)
        {
            // Only base programs are considered; the first active one is stopped, and nothing
            // happens if none is active.
            var runningProgram = Programs.Where(prg => prg.IsBaseProgram).FirstOrDefault(prg => prg.IsActive);

            if (runningProgram != null)
            {
                runningProgram.Stop(channel);
            }
        }

        public override void CreatePrograms(Channel channel, bool shouldReadPrograms)
        {
            // We need an instance of a SoundProcessing program to ask the device for the list
            // of active presets for all program types that are based on the SoundProcessing
            // program.
            var soundProcessingProgram = Programs.PossiblePrograms.FirstOrDefault(prg => prg.ProgramType == ProgramType.SoundProcessing) ?? throw new InvalidOperationException("Unable to locate SoundProcessing program");

            // The device reports active presets per application id, so the SoundProcessing
            // program's id yields the base presets.
            var activePresets = (IEnumerable<int>)Commands["PresetController.GetActivePresetsFromAppId"].Execute(new object[] { soundProcessingProgram.ApplicationId });

            var activePresetIndex = 0;

            foreach (var preset in activePresets)
            {
                // Presets that already have a program are skipped, and they do not advance
                // activePresetIndex.
                if (Programs == null || Programs.AvailablePrograms.FirstOrDefault(n => n.PresetNumber == preset) == null)
                {
                    var newSoundProcessingProgram = Programs.CreateProgram(ProgramType.SoundProcessing);

                    newSoundProcessingProgram.SetPresetType(PresetType.NormalPreset);

                    // Each program based on SoundProcessing must have the same PresetNumber as the base SoundProcessing program
                    newSoundProcessingProgram.PresetNumber = preset;

                    foreach (var programLink in newSoundProcessingProgram.ProgramLinks.Values)
                    {
                        SetupLinkedProgramPreset(programLink.Program, activePresetIndex);
                    }

                    // Read program from the device
                    if (shouldReadPrograms)
                    {
                        newSoundProcessingProgram.ReadProgram(channel);
                    }

                    // Example: active presets [0,2,4] with a program already at 2 create programs
                    // for 0 and 4 with indexes 0 and 1. The linked programs of the program for 4
                    // therefore take the second entry of their own active lists.
                    activePresetIndex++;
                }
            }
        }

        private void SetupLinkedProgramPreset(HearingInstrumentProgram linkedProgram, int baseprogramIndex)
        {
            if (linkedProgram == null)
            {
                throw new ArgumentNullException(nameof(linkedProgram));
            }

            // Read the type already from the Ratatosk model
            if (linkedProgram.PresetType == PresetType.NormalPreset)
            {
                Logger?.Trace($"{nameof(LinkedHearingInstrumentStrategy)}.{nameof(SetupLinkedProgramPreset)}: Name={linkedProgram.Name}, skipping business logic as PresetType=NormalPreset");

                // The program is already a normal preset
                return;
            }

            // Program is not supported in this platform, transform to a normal preset
            if (linkedProgram.IsFittable == false)
            {
                // The property is assigned directly instead of calling SetPresetType, and no
                // device preset number is looked up for it.
                linkedProgram.PresetType = PresetType.NormalPreset;

                return;
            }

            // Make a copy of the returned array as this function overwrites it in the next iteration
            var activePresets = ((IEnumerable<int>)Commands["PresetController.GetActivePresetsFromAppId"].Execute(new object[] { linkedProgram.ApplicationId })).ToArray();
            
            // The index counts newly created base programs, so the linked application must report
            // at least that many active presets.
            if (baseprogramIndex >= activePresets.Length)
            {
                throw new ArgumentOutOfRangeException(nameof(baseprogramIndex), "Base program index exceeds the number of allocated programs.");
            }

            var stationPreset = activePresets[baseprogramIndex];

            Logger?.Trace($"{nameof(LinkedHearingInstrumentStrategy)}.{nameof(SetupLinkedProgramPreset)}: Name={linkedProgram.Name}, PresetType=NormalPreset, PresetNumber={stationPreset}");

            linkedProgram.SetPresetType(PresetType.NormalPreset);
            // The number is assigned after SetPresetType, so the device-reported preset is the one
            // that stays on the program.
            linkedProgram.PresetNumber = stationPreset;
        }

        public override void FinalProgramming()
        {
            Logger?.Trace($"{nameof(LinkedHearingInstrumentStrategy)}.{nameof(FinalProgramming)}");

            // Update the driver
            foreach (var program in Programs.AvailablePrograms.Where(p => ((p.PresetNumber != -1) && p.IsDirty && p.ProgramType != ProgramType.Unknown)))
            {
                program.WriteProgram();
            }

            // Write all possible programs
            foreach (var prog in Programs.PossiblePrograms.Where(pr => pr.ProgramType != ProgramType.Unknown))
            {
                // Each possible type gets a temporary program that exists only to write its
                // fast-load preset. It is removed from Programs and disposed at the end of the
                // using block.
                using (var possibleProgram = Programs.CreateProgram(prog))
                {
                    possibleProgram.WriteProgramAsFastLoadPreset();
                    
                    // this will fix other commands dependant on Programs as well
                    Programs.RemoveProgramInternal(possibleProgram);
                }
            }

            Commands["StartHandler.FinalizeHearingInstrument"].Execute();

            try
            {
                Program.WriteGlobalPropertiesProgram();
            }
            catch (Exception ex)
            {
                // For HDI images a failed global-properties write is traced and programming
                // continues; for any other image type the exception propagates and the steps below
                // are skipped.
                if (HearingInstrument.ProductImageType == ImageType.Hdi)
                {
                    Logger.Trace("I unable to write the OS program for HDI: {0}, msg: {1}", HearingInstrument.DeviceName, ex.Message);
                }
                else
                {
                    throw;
                }
            }

            // The pointer fixup uses the firmware entry point and runs after every preset and
            // global write above.
            Commands["StartHandler.FixupZeroPagePointers"].Execute(Program.Blackboard.Firmware.EntryPoint);

            // Each layout item gets its BeforeWrite call as the last step of final programming.
            foreach (LayoutItem layoutItem in StorageLayout.LayoutItems.Values)
            {
                layoutItem.BeforeWrite();
            }
        }

        /// <summary>
        /// This strategy does no work before finalization.
        /// </summary>
        public override void PreFinalizeHearingInstrument(Side side)
        {
        }

        public override void ReserveFastLoadPresetNumbers()
        {
            foreach (var program in HearingInstrument.Programs.PossiblePrograms.Where(pr => pr.ProgramType != ProgramType.Unknown))
            {
                // As in the legacy fast-load write, the result must be a boxed short or the
                // unboxing throws.
                var presetNumber = (short) Commands["StartHandler.AppIdToFastLoadPresetNumber"].Execute(program.ApplicationId);
                Commands["PresetController.SetPresetUsed"].Execute(presetNumber);
            }
        }
    }
}

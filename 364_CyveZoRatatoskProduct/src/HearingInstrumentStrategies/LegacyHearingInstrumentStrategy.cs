using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using CyveZo.Ratatosk.NvramLayout;
using CyveZo.Ratatosk.Product.FittingSessionExceptions;

namespace CyveZo.Ratatosk.Product.HearingInstrumentStrategies
{
    /// <summary>
    /// Program handling for instruments without linked-program support, driven entirely through
    /// named commands on the instrument.
    /// </summary>
    class LegacyHearingInstrumentStrategy : BaseHearingInstrumentStrategy
    {
        const string FittedProgramsBitVectorName = "FittedProgramsBitVector";

        public LegacyHearingInstrumentStrategy(HearingInstrument hearingInstrument)
            : base(hearingInstrument)
        {
        }

        public override void StopRunningProgram(Channel channel)
        {
            if (channel == null)
            {
                throw new ArgumentNullException(nameof(channel));
            }

            // Checked explicitly so a platform lacking the command fails with a clear message
            // instead of a missing-key lookup error.
            if (!Commands.ContainsKey("StartHandler.StopRunningProgram"))
            {
                throw new NotImplementedException("StopRunningProgram is not implemented on platform");
            }

            Commands["StartHandler.StopRunningProgram"].Execute(channel);
            // After the running program is stopped, the boot state is recorded as a cold start for
            // this channel.
            BootStateInformation.SetBootState(channel.ChannelId, BootType.ColdStart);
        }

        public override void CreatePrograms(Channel channel, bool shouldReadPrograms)
        {
            // PresetType.NoPreset is skipped because it marks no real preset slot.
            foreach (PresetType type in Enum.GetValues(typeof(PresetType)))
            {
                if (type == PresetType.NoPreset)
                {
                    continue;
                }

                foreach (var preset in (IEnumerable<int>)Commands["PresetTableHandler.ActivePresets"].Execute(type))
                {
                    // A preset that already has a program is not created again, so calling this
                    // twice does not duplicate programs.
                    if (Programs != null && Programs.FirstOrDefault(n => n.PresetNumber == preset) != null)
                    {
                        continue;
                    }

                    // Every legacy preset is represented as a sound-processing program; only its
                    // preset type and number differ.
                    var program = Programs.CreateProgram(ProgramType.SoundProcessing);
                    program.SetPresetType(type);
                    program.PresetNumber = preset;
                    if (shouldReadPrograms)
                    {
                        program.ReadProgram(channel);
                    }
                }
            }
        }

        public override void FinalProgramming()
        {
            if (Logger != null && Logger.IsTraceEnabled)
            {
                Logger.Trace("HearingInstrument.FinalProgramming");
            }

            // We dont care about programs with a preset number of -1, because they are not connected to a hearing instrument..
            var dirtyPrograms = Programs.Where(p => p.PresetNumber != -1 && p.IsDirty && p.ProgramType != ProgramType.Unknown);
            foreach (var program in dirtyPrograms)
            {
                program.WriteProgram();
            }

            // One fast-load preset is written per possible program type; the temporary program is
            // removed after writing so it never shows up among the fitted programs.
            var possiblePrograms = Programs.PossiblePrograms.Where(pr => pr.ProgramType != ProgramType.Unknown);
            foreach (var possibleProgram in possiblePrograms)
            {
                var program = Programs.CreateProgram(possibleProgram.ProgramType);
                program.WriteProgramAsFastLoadPreset();

                // Once the program is written, we are done with it.
                Programs.RemoveProgram(program);

                // Update the firmware with what we just wrote so that we can base future writes on that.
                var firmware = program.Blackboard.Firmware;

                // Storing the written firmware on the item lets later writes of the same program
                // type start from what is already on the instrument.
                var item = (FirmwareItem)Commands["StartHandler.GetFirmwareItemForProgramType"].Execute(program.ProgramType);
                item.Firmware = firmware;
            }

            // Must run last: it writes the global program and layout items after all program
            // writes have updated the firmware items.
            FixupZeroPagePointers();
        }

        public override void PreFinalizeHearingInstrument(Side side)
        {
            try
            {
                UpdateProgramBitVector();
            }
            catch (Exception e)
            {
                // Any failure is wrapped with the side and a specific error code so the caller can
                // tell which instrument failed and at which step.
                throw new FinalProgrammingException(e.Message, side, FinalProgrammingErrorCode.UpdateProgramBitVectorException, e);
            }
        }

        public override void ReserveFastLoadPresetNumbers()
        {
            foreach (var primitiveProgram in HearingInstrument.Programs.PossiblePrograms.Where(pr => pr.ProgramType != ProgramType.Unknown))
            {
                // Marks each fast-load slot as used so ordinary presets cannot be assigned to it.
                var presetNumber = (short)Commands["StartHandler.ProgramTypeToFastLoadPresetNumber"].Execute(primitiveProgram.ProgramType);
                Commands["PresetTableHandler.SetPresetUsed"].Execute(presetNumber);
            }
        }

        void FixupZeroPagePointers()
        {
            if (Logger != null && Logger.IsTraceEnabled)
            {
                Logger.Trace("HearingInstrument.FixupZeroPagePointers");
            }

            // The space on NVRAM occupied by programs, symbols, fitting and other content is determined by the program layout. The StartHandler needs to know
            // where to start filling up NVRAM.
            Firmware firmware = Program.Blackboard.Firmware;
            var item = (FirmwareItem)Commands["StartHandler.GetFirmwareItemForProgramType"].Execute(Program.ProgramType);
            item.Firmware = firmware;
            // The start address is taken after the firmware is assigned, since the item's layout
            // depends on that firmware.
            var nvramStartAddress = item.StartAddress;

            // Notify all commands implementing IFinalizeHearingInstrumentCmd interface that HI is about to be finalized
            Commands["StartHandler.FinalizeHearingInstrument"].Execute();

            // Write OS Program to update bond params
            try
            {
                Program.WriteGlobalPropertiesProgram();
            }
            catch (Exception e)
            {
                // Only HDI images tolerate a failed global program write; it is logged and
                // finalising continues. All other image types rethrow.
                if (HearingInstrument.ProductImageType == ImageType.Hdi)
                {
                    Logger.Trace("I unable to write the OS program for HDI: {0}, msg: {1}", HearingInstrument.DeviceName, e.Message);
                }
                else
                {
                    throw;
                }
            }

            // Set all StartHandler properties to the selected program type, presetnumber and the start of the Ram that reserved for Programming.
            Commands["StartHandler.FixupZeroPagePointers"].Execute(nvramStartAddress);

            // Update all layout items before writing the finalizing the blocks to NVRAM
            foreach (var item2 in StorageLayout.LayoutItems.Values)
            {
                item2.BeforeWrite();
            }
        }

        void UpdateProgramBitVector()
        {
            // Without a GATT database item in the fitting block there is no fitted-programs vector
            // to maintain, so nothing is done.
            var gattLayoutItem = StorageLayout.LayoutItems.Values.OfType<GattDatabaseLayoutItem>().FirstOrDefault(l => l.IsInFittingBlock);
            if (gattLayoutItem == null)
            {
                return;
            }

            // We allow for this to happen. This needn't be a fatal error, because the product is probably legacy, and then the blackboard properties wont exist.
            if (!Program.Blackboard.Properties.ContainsKey(FittedProgramsBitVectorName) || !Program.Blackboard.Properties.ContainsKey("MaximumNumberOfNormalPresets"))
            {
                return;
            }

            var maxAllowedPrograms = (int)Program.Blackboard.Properties["MaximumNumberOfNormalPresets"].Value;

            // Active normal presets are counted; fitted bits are set for the first that many
            // slots, assuming presets are numbered contiguously from zero.
            var numberofPrograms = (short)((IEnumerable<int>)Commands["PresetTableHandler.ActivePresets"].Execute(PresetType.NormalPreset)).Count();

            var fittedProgramsBitVector = Program.Blackboard.Properties[FittedProgramsBitVectorName].Value;
            // The property may hold either representation depending on the product; any other type
            // is left untouched.
            if (fittedProgramsBitVector is BitVector32)
            {
                UpdateProgramsBitVectorAsBitVector32((BitVector32)fittedProgramsBitVector, maxAllowedPrograms, numberofPrograms);
            }
            else if (fittedProgramsBitVector is bool[])
            {
                UpdateProgramsBitVectorAsBoolArray((bool[])fittedProgramsBitVector, maxAllowedPrograms, numberofPrograms);
            }
        }

        void UpdateProgramsBitVectorAsBoolArray(bool[] fittedProgramsBitVector, int maxAllowedPrograms, short numberofPrograms)
        {
            Logger.Trace($"Before the update, the value of FittedProgramsBitVector is: {fittedProgramsBitVector}");
            // Slots below the count become true and the rest false, e.g. max 8 with 3 presets
            // gives true,true,true,false×5. The array must hold at least maxAllowedPrograms
            // entries.
            for (var index = 0; index < maxAllowedPrograms; index++)
            {
                fittedProgramsBitVector[index] = index < numberofPrograms;
            }

            Logger.Trace($"After the update, the value of FittedProgramsBitVector is: {fittedProgramsBitVector}");
            // Writing the value back triggers the blackboard update even though the array was
            // changed in place.
            Program.Blackboard.Properties[FittedProgramsBitVectorName].Value = fittedProgramsBitVector;
        }

        void UpdateProgramsBitVectorAsBitVector32(BitVector32 fittedProgramsBitVector, int maxAllowedPrograms, short numberofPrograms)
        {
            Logger.Trace($"Before the update, the value of FittedProgramsBitVector is: {fittedProgramsBitVector}");
            for (var index = 0; index < maxAllowedPrograms; index++)
            {
                // BitVector32 is a struct, so the bits are changed on a copy; the write-back below
                // is what stores them. Mask 1 shifted by index selects bit index, so max must not
                // exceed 32.
                fittedProgramsBitVector[BitVector32.CreateMask() << index] = index < numberofPrograms;
            }

            Logger.Trace($"After the update, the value of FittedProgramsBitVector is: {fittedProgramsBitVector}");
            Program.Blackboard.Properties[FittedProgramsBitVectorName].Value = fittedProgramsBitVector;
        }
    }
}

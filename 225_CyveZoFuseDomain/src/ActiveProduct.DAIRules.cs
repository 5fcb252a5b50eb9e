/*
 * Keeps the DAI program placement rules for a fitted product, resolves programs by a single
 * 1-based index that spans the regular, accessory and virtual program lists, chooses the
 * all-around environment ID, and takes a coupler curve from the instrument. ApplyDAIRules first
 * switches surplus DAI or DAIPlusM environments to other environments, then always runs the
 * position rules. The position rules find the first active DAI slot and repeatedly walk the slot
 * list backwards, calling ShiftPrograms wherever an active non-DAI slot directly follows an
 * available DAI slot. All of these steps read and change the shared AvailablePrograms collection
 * in place.
 */
using System;
using System.Linq;
using CyveZo.Fuse.Common;
using CyveZo.Fuse.DomainSupport;
using CyveZo.Fuse.Domain.Interfaces;
namespace CyveZo.Fuse.Domain
{
    public partial class ActiveProduct : DomainBase, IActiveProduct
    {
        /// <summary>
        /// Maps a 1-based index onto the regular, accessory and virtual lists, tried in that order,
        /// or returns CurrentProgram when no index is given. For example, index 6 that the first
        /// branch rejects resolves to AccessoryPrograms[1], and index 8 to VirtualPrograms[0]. An
        /// index that fits no list returns null; zero or negative throws.
        /// </summary>
        public IProgram GetProgram(int? programIndex = null)
        {
            if (programIndex != null && programIndex < 1)
                throw new ArgumentException("programIndex");

            IProgram result = null;

            if (programIndex != null)
            {
                if ((programIndex > 0 && programIndex <= MaximumPrograms) && AllPrograms.Count >= programIndex.Value)
                {
                    result = AllPrograms[programIndex.Value - 1];
                }
                else if ((programIndex > 4 && programIndex <= (4 + AccessoryPrograms.Count)) && (AccessoryPrograms.Count >= (programIndex.Value - 4)))
                {
                    result = AccessoryPrograms[programIndex.Value - 4 - 1].Program;
                }
                else if ((programIndex > 7 && programIndex <= (7 + MaxVirtualProgramCount)) && (VirtualPrograms.Count >= (programIndex.Value - 7)))
                {
                    result = VirtualPrograms[programIndex.Value - 7 - 1].Program;
                }
                
            }
            else
            {
                result = CurrentProgram;
            }

            return result;
        }

        /// <summary>
        /// Returns false rather than throwing when either collection is missing.
        /// </summary>
        private bool HasLegacyNaturalDirectionalityEnv()
        {
            if (AvailablePrograms == null || Environments == null)
                return false;

            return Environments.ContainsKey("NaturalDirectionality");
        }

        /// <summary>
        /// Set/update all around environment ID for the current fitting - 
        /// legacy platform has NaturalDirectionality with focus in AllAround
        /// ED, L, ML, M and MM case with no NaturalDir env has Basic as AllAround
        /// </summary>
        public void SetAllAroundId()
        {
            // Only the legacy all-around case with a NaturalDirectionality environment present
            // gets that ID; every other case falls back to Basic.
            _AllAroundId =
                    (IsAllAroundLegacy && HasLegacyNaturalDirectionalityEnv()) ?
                    "NaturalDirectionality" : "Basic";
        }

        public void ApplyDAIRules()
        {
            if (AvailablePrograms == null)
                return;

            //make sure one of the FIRST two programs is set to the DAI variation
            //Create a counter that decrements every time DAI is found
            int count = AvailablePrograms.DAIProgramCount;

            // Slots are walked in list order, so the earliest DAI slots are the ones switched
            // away. For example, with a count of 4 the first two DAI slots found are changed, the
            // count drops to 2 and the loop stops.
            if (count > 2) //if only 2 dai programs, then no adjustment needed. 
            {
                //***********************************
                //not available environments - example: DAI is not available, but all others are.. INC case: D001136895
                //just making frist visible environment the current
                //***********************************
                foreach (ProgramSlot ps in AvailablePrograms)
                {
                    if (count <= 2)
                    {
                        break;
                    }

                    if (ps.CurrentEnvironment != null)
                    {
                        if (ps.CurrentEnvironment.ID == "DAIPlusM" || ps.CurrentEnvironment.ID == "DAI")
                        {
                            count--;
                            // The alternate environment is used only when it is visible; otherwise
                            // the first environment that is both available and visible is taken,
                            // which is null when none exists.
                            if (ps.Environments.Find(ev => ev.ID == ps.CurrentEnvironment.AlternateEnviromentID && ev.IsVisible) != null)
                            {
                                ps.CurrentEnvironment = ps.Environments.Find(ev => ev.ID == ps.CurrentEnvironment.AlternateEnviromentID && ev.IsVisible);
                            }
                            else
                            {
                                ps.CurrentEnvironment = ps.Environments.FirstOrDefault(ev => ev.IsAvailable && ev.IsVisible);
                            }
                        }
                    }
                }
            }
            // Runs even when no environment was switched, as long as AvailablePrograms exists.
            ApplyDAIPositionRules();
        }

        /// <summary>
        /// This method applies the DAI position rules. If DAI is disable at 1st or 2nd slot, the existing 'real' first program slot will take it's position.
        /// </summary>
        private void ApplyDAIPositionRules()
        {
            // A result of 0 means either no DAI slot was found or it already sits at index 0, and
            // in both cases nothing is moved.
            int availableProgramCount;
            int indexOfFoundDAI = FindDAIInRealAvailableSlots(out availableProgramCount);
            if (indexOfFoundDAI > 0)
            {
                // Repeats the backward pass once for each active slot count past the DAI index.
                // For example, 3 active slots with DAI at index 1 give 2 passes, each starting at
                // index 2.
                for (int iii = 0; iii < availableProgramCount - indexOfFoundDAI; iii++)
                {
                    AdjustSlotsForDAIEnvironmentID(availableProgramCount - 1);
                }
            }
        }

        private void AdjustSlotsForDAIEnvironmentID(int startFromIndex)
        {
            // The loop stops at 1 because each step compares slot iii with slot iii-1.
            for (int iii = startFromIndex; iii > 0; iii--)
            {
                // Guards against a start index past the end of the list.
                if (iii < AvailablePrograms.Count)
                {
                    var bestSlot = AvailablePrograms[iii];
                    if (bestSlot != null && bestSlot.IsAvailable && bestSlot.IsActive)
                    {
                        var previousSlot = AvailablePrograms[iii - 1];
                        if (previousSlot != null && previousSlot.IsAvailable)
                        {
                            var isDAISlot = IsDAISlot(previousSlot);
                            // Only a DAI slot directly followed by an active non-DAI slot triggers
                            // ShiftPrograms with those two indices.
                            if (!IsDAISlot(bestSlot) && isDAISlot)
                            {
                                AvailablePrograms.ShiftPrograms(iii, iii - 1);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The returned index is the DAI slot's position in the full list, while the out count
        /// includes only slots that are non-null, available and active.
        /// </summary>
        private int FindDAIInRealAvailableSlots(out int availableProgramCount)
        {
            var indexOfFoundDAI = 0;
            availableProgramCount = 0;
            for (int iii = 0; iii < AvailablePrograms.Count; iii++)
            {
                ProgramSlot slot = AvailablePrograms[iii];
                if (slot != null && slot.IsAvailable && slot.IsActive)
                {
                    availableProgramCount++;
                    if (indexOfFoundDAI == 0 && indexOfFoundDAI == 0 && IsDAISlot(slot))
                    {
                        indexOfFoundDAI = iii;
                    }
                }
            }
            return indexOfFoundDAI;
        }

        private bool IsDAISlot(ProgramSlot slot)
        {
            // Reads the program's own environment, not the slot's CurrentEnvironment that
            // ApplyDAIRules checks.
            return slot != null && slot.Program != null && slot.Program.Environment != null && (slot.Program.Environment.ID == "DAI" || slot.Program.Environment.ID == "DAIPlusM");
        }

        public void SetCouplerCorfigFromInstrument(SysCurve curve)
        {
            // A null curve is ignored, leaving the existing coupler curve and responses unchanged.
            if (curve != null)
            {
                // Stores a clone of the curve and then recomputes the responses, passing false.
                this.CouplerCorfig = curve.Clone();
                UpdateResponsesForCorfigAndStimulusChanges(false);
            }
        }

        /// <summary>
        /// Because it is static, a single lock object is shared by all ActiveProduct instances.
        /// </summary>
        internal static readonly object _ActiveProductAccessLock = new object();

        /// <summary>
        /// Each constant's value equals its name, so these can serve as property-name keys.
        /// </summary>
        public static class PropertyNameKeys
        {
            public const String AvailablePrograms = "AvailablePrograms";
            public const String BatteryLow = "BatteryLow";
            public const String CurrentProgram = "CurrentProgram";
            public const String IsFitted = "IsFitted";
            public const String ProgramsRecalculated = "ProgramsRecalculated";
            public const String MSGClampingCurve = "MSGClampingCurve";
            public const String Mute = "Mute";
            public const String State = "State";
            public const String SignalStrength = "SignalStrength";
        }
    }
}

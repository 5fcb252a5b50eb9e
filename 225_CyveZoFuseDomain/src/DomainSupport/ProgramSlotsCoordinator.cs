using System.Collections.Generic;
using System.Linq;
using CyveZo.Fuse.Common;

namespace CyveZo.Fuse.Domain.DomainSupport
{
    /// <summary>
    /// A coordinator class designed to mange 2 Program Slot Objects when 
    /// values like DAI exists or other similar constraints
    /// </summary>
    public class ProgramSlotsCoordinator
    {
        /// <summary>
        /// Right Program Slots
        /// </summary>
        private ProgramSlots _RightProgramSlots = null;

        /// <summary>
        /// Left Progrm Slots
        /// </summary>
        private ProgramSlots _LeftProgramSlots = null;

        /// <summary>
        /// Initializes a new instance of the <see cref="ProgramSlotsCoordinator" /> class.
        /// </summary>
        /// <param name="rightProgramSlots">The right program slots.</param>
        /// <param name="leftProgramSlots">The left program slots.</param>
        public ProgramSlotsCoordinator(ProgramSlots rightProgramSlots, ProgramSlots leftProgramSlots)
        {
            // Either side may be null for a single-sided fit; every method checks for that.
            this._RightProgramSlots = rightProgramSlots;
            this._LeftProgramSlots = leftProgramSlots;
        }

        /// <summary>
        /// Re-order slots to ensure that DAI, Directional and omni-directional slots stay
        /// with the global balance
        /// 
        /// This is a custom domain specific Slot copy
        /// 
        /// The rules are as follows.
        /// 
        /// 1. Instead of copying slots from left to right, use all slots.
        /// 2. If either slot has DAI, and neither have Natural DIR, put both at the start (previous code)
        /// 3. If either slot has Natural DIR, but no DAI, put in individual domain properties
        /// 
        /// </summary>
        /// <returns>Success </returns>
        public bool ReorderDAISlots()
        {
            bool result = false;

            // Get right DAI Program Count
            int rightDAIProgCount = this._RightProgramSlots != null ? this._RightProgramSlots.DAIProgramCount : 0;

            // Get left DAI program Count
            int leftDAIProgCount = this._LeftProgramSlots != null ? this._LeftProgramSlots.DAIProgramCount : 0;

            // Work out the larger one
            int maxDAIProg = System.Math.Max(leftDAIProgCount, rightDAIProgCount);

            // Get Active Slot counts
            int rightActiveSlots = this._RightProgramSlots != null ? this._RightProgramSlots.ActiveCount : 0;
            int leftActiveSlots = this._LeftProgramSlots != null ? this._LeftProgramSlots.ActiveCount : 0;
            int maxActiveSlots = System.Math.Max(rightActiveSlots, leftActiveSlots);

            // Process the DAI Slots
            for (int y = 0; y < maxDAIProg; ++y)
            {
                for (int x = 0; x < maxActiveSlots; ++x)
                {
                    // The result is true if any shift happened during any pass.
                    result |= this.ShiftDAISlots(x, maxActiveSlots);
                }
            }

            return result;
        }

        /// <summary>
        /// Shift DAI Slots if they exist
        /// </summary>
        /// <param name="index">index of Slot to Process</param>
        /// <param name="activeSlotCount">The Active Slot count</param>
        /// <returns>True if swapped, otherwise false</returns>
        private bool ShiftDAISlots(int index, int activeSlotCount)
        {
            bool result = false;

            // Rule 0 : Must get a valid index
            if (index > (activeSlotCount - 1) || index < 0)
            {
                return result;
            }

            // Rule 1 : Only shift from slot 3 on (index = 2)
            if (index < 2)
            {
                return result;
            }

            ProgramSlot rightSlotToProcess = this._RightProgramSlots == null ? null : this._RightProgramSlots[index];
            ProgramSlot leftSlotToProcess = this._LeftProgramSlots == null ? null : this._LeftProgramSlots[index];

            // Both are null, this is a fault, we have an index and no slot?
            if (rightSlotToProcess == null && leftSlotToProcess == null)
            {
                // An index below the active count on at least one side must have a slot there;
                // otherwise the collections are inconsistent.
                throw new System.InvalidOperationException(string.Format("Both ProgramSlots are null at index {0}", index));
            }

            ProgramSlot rightPrevSlot = this._RightProgramSlots == null ? null : this._RightProgramSlots[index - 1];
            ProgramSlot leftPrevSlot = this._LeftProgramSlots == null ? null : this._LeftProgramSlots[index - 1];

            // Both are null, this is a fault, we have an index and no slot?
            if (rightPrevSlot == null && leftPrevSlot == null)
            {
                throw new System.InvalidOperationException(string.Format("Both previous ProgramSlots are null at index {0}", index - 1));
            }

            // Pull out the environment
            Environment rightEnv = rightSlotToProcess == null ? null : rightSlotToProcess.CurrentEnvironment;
            Environment leftEnv = leftSlotToProcess == null ? null : leftSlotToProcess.CurrentEnvironment;
            Environment rightPreviousEnv = rightPrevSlot == null ? null : rightPrevSlot.CurrentEnvironment;
            Environment leftPreviousEnv = leftPrevSlot == null ? null : leftPrevSlot.CurrentEnvironment;

            // Pull out the DAI features
            bool DAIOnLeft = leftEnv == null ? false : leftEnv.ContainsFeatureWithId("DAI");
            bool DAIOnRight = rightEnv == null ? false : rightEnv.ContainsFeatureWithId("DAI");
            bool DAIOnPreviousRight = rightPreviousEnv == null ? false : rightPreviousEnv.ContainsFeatureWithId("DAI");
            bool DAIOnPreviousLeft = leftPreviousEnv == null ? false : leftPreviousEnv.ContainsFeatureWithId("DAI");

            // Rule 2 : Look for DAI on the previous slot, must have one
            if (!DAIOnPreviousRight && !DAIOnPreviousLeft)
            {
                return result;
            }

            // Get the index of items to move around
            int indexRightPrev = rightPrevSlot == null ? -1 : this._RightProgramSlots.IndexOf(rightPrevSlot);
            int indexRightSlot = rightSlotToProcess == null ? -1 : this._RightProgramSlots.IndexOf(rightSlotToProcess);
           
            int indexLeftPrev = leftPrevSlot == null ? -1 : this._LeftProgramSlots.IndexOf(leftPrevSlot);
            int indexLeftSlot = leftSlotToProcess == null ? -1 : this._LeftProgramSlots.IndexOf(leftSlotToProcess);

            // Rule 3 : Bail out, no point, we have done any swapping.
            if (indexRightPrev == indexRightSlot && indexLeftPrev == indexLeftSlot)
            {
                return result;
            }

            // if neither are found, return
            if (indexRightPrev < 0 && indexRightSlot < 0 && indexLeftPrev < 0 && indexLeftSlot < 0)
            {
                return result;
            }

            // Rule 4 : Ensure we dont have Natural DIR as well
            if ((rightEnv != null ? rightEnv.ContainsFeatureWithId("NaturalDirectionality") : false)
                || (leftEnv != null ? leftEnv.ContainsFeatureWithId("NaturalDirectionality") : false))
            {
                // If we are Natural DIR, then Shift together.
                if (this._RightProgramSlots != null)
                {
                    result |= this._RightProgramSlots.ShiftPrograms(indexRightPrev, indexRightSlot);
                }

                if (this._LeftProgramSlots != null)
                {
                    result |= this._LeftProgramSlots.ShiftPrograms(indexLeftPrev, indexLeftSlot);
                }

                return result;
            }

            // Rule 5 : The previous item must have a DAI slot, and the current slot must not have a DAI slot
            bool shiftRight = DAIOnPreviousRight && !DAIOnRight && rightSlotToProcess != null && rightSlotToProcess.IsActive;
            bool shiftLeft = DAIOnPreviousLeft && !DAIOnLeft && leftSlotToProcess != null && leftSlotToProcess.IsActive;

            if (shiftRight)
            {
                result |= this._RightProgramSlots.ShiftPrograms(indexRightPrev, indexRightSlot);
            }

            if (shiftLeft)
            {
                result |= this._LeftProgramSlots.ShiftPrograms(indexLeftPrev, indexLeftSlot);
            }

            return result;
        }

        /// <summary>
        /// Handle mismatch between all around binaural environment on left and right programslots.
        /// </summary>
        public void HandleBassMismatchOnBothSides()
        { 
            // Needs both sides; a single-sided fit has nothing to match.
            if (this._RightProgramSlots == null || this._LeftProgramSlots == null)
            {
                return;
            }

            int rightCount = this._RightProgramSlots.Count(s => s.CurrentEnvironment != null 
                                                             && s.CurrentEnvironment.Features.ContainsKey("NaturalDirectionality") 
                                                             && DataConversions.IsAllAroundBinaural(s.CurrentEnvironment));

            int leftCount = this._LeftProgramSlots.Count(s => s.CurrentEnvironment != null 
                                                           && s.CurrentEnvironment.Features.ContainsKey("NaturalDirectionality")
                                                           && DataConversions.IsAllAroundBinaural(s.CurrentEnvironment));

            // Only a different count of all-around binaural NaturalDirectionality slots triggers
            // the fix; equal counts in different positions are left as they are.
            if (rightCount != leftCount)
            {
                this.HandleBassMismatch(this._RightProgramSlots, this._LeftProgramSlots);
            }
        }

        /// <summary>
        /// Handles the bass mismatch.
        /// </summary>
        /// <param name="psRight">The _ program slot right.</param>
        /// <param name="psLeft">The _ program slot left.</param>
        private void HandleBassMismatch(ProgramSlots psRight, ProgramSlots psLeft)
        {
            if (psRight == null || psLeft == null)
            {
                return;
            }

            // Runs in both directions so that either side can receive the environment from the
            // other.
            this.SetMismatchedBassEnvironment(psRight, psLeft);
            this.SetMismatchedBassEnvironment(psLeft, psRight);
        }

        /// <summary>
        /// Sets the mismatched bass environment.
        /// </summary>
        /// <param name="slots">slots.</param>
        /// <param name="slotsOther">slots other.</param>
        private void SetMismatchedBassEnvironment(ProgramSlots slots, ProgramSlots slotsOther)
        {
            foreach (var slot in slots)
            {
                if (slot.CurrentEnvironment != null && !slot.CurrentEnvironment.Features.ContainsKey("NaturalDirectionality"))
                {
                    int index = slots.IndexOf(slot);

                    if (slotsOther.Count > index)
                    {
                        var other = slotsOther[index];

                        if (other.CurrentEnvironment != null && other.CurrentEnvironment.Features.ContainsKey("NaturalDirectionality"))
                        {
                            // The other side takes this slot's non-NaturalDirectionality
                            // environment object, so both slots then refer to the same instance.
                            other.CurrentEnvironment = slot.CurrentEnvironment;
                        }
                    }
                }
                else if (slot.CurrentEnvironment != null)
                {
                    int index = slots.IndexOf(slot);

                    // A NaturalDirectionality slot with no counterpart on the other side is reset
                    // to its default environment.
                    if (slotsOther.Count <= index)
                    {
                        slot.SetCurrentEnvironment(slot.DefaultEnvironmentName);
                    }
                }
            }
        }

        /// <summary>
        /// If there is a missmatch between wired and wireless devices then unify the Environment
        /// </summary>
        /// <param name="rightProgramSlots">Right Program Slot.</param>
        /// <param name="leftProgramSlots">Left Program Slot.</param>
        public void HandleWiredToWirelessMismatch(List<ProgramSlot> rightProgramSlots, List<ProgramSlot> leftProgramSlots)
        {
            if (rightProgramSlots == null || leftProgramSlots == null)
            {
                return;
            }

            // The left side is filled from the right first, then the right from the left.
            this.HandleMismatchedSlots(leftProgramSlots, rightProgramSlots);
            this.HandleMismatchedSlots(rightProgramSlots, leftProgramSlots);
        }

        /// <summary>
        /// Handles the mismatched slots.
        /// </summary>
        /// <param name="first">First.</param>
        /// <param name="second">Second.</param>
        private void HandleMismatchedSlots(List<ProgramSlot> first, List<ProgramSlot> second)
        {
            foreach (ProgramSlot slot in first)
            {  
                // Only slots with no environment are changed; slots that already have one are left
                // as they are.
                if (slot.CurrentEnvironment == null)
                {
                    // Retrieve environment ID of second/other program slot
                    int index = first.IndexOf(slot);
                    ProgramSlot slotOfOtherProduct = (index >= 0 && index < second.Count) ? second.ElementAt(index) : null;
                    string otherSlotEnvID = (slotOfOtherProduct != null && slotOfOtherProduct.CurrentEnvironment != null) ? second.ElementAt(index).CurrentEnvironment.ID : null;

                    // Try to find and set environment with the same ID
                    Environment environment = ((otherSlotEnvID != null)) ? slot.Environments.Find(s => s.ID == otherSlotEnvID) : null;

                    if (environment != null) 
                        slot.CurrentEnvironment = environment;
                    else
                        slot.CurrentEnvironment = null;
                }
            }
        }
    }
}

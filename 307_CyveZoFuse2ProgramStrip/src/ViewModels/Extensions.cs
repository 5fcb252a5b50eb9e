/*
 * Reports whether a program slot view model holds a DummyProgramSlot on either side; a null view
 * model yields false.
 */
using CyveZo.Fuse2.ProgramStrip.Support;

namespace CyveZo.Fuse2.ProgramStrip.ViewModels
{
    public static class Extensions
    {
        public static bool HasDummySlots(this ProgramSlotViewModel slotViewModel)
        {
            if (slotViewModel?.LeftProgramSlot is DummyProgramSlot || slotViewModel?.RightProgramSlot is DummyProgramSlot)
                return true;

            return false;
        }
    }
}

/*
 * Pairs a mismatch state value with a flag for whether to show a message.
 */
namespace CyveZo.Fuse3.Shared.Common
{
    public class ProgramMismatchState
    {
        public ProgramMismatchStates State { get; set; }

        public bool ShowMessage { get; set; }
    }
}

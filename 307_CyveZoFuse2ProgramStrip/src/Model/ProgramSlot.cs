/*
 * Describes one program slot by its environment id, program name and a TSG flag; only IsActive can
 * change after construction.
 */
namespace CyveZo.Fuse2.ProgramStrip.Model
{
    public class ProgramSlot
    {
        public ProgramSlot(short environmentId, string programName, bool isTsgEnabled)
        {
            EnvironmentId = environmentId;
            // A slot starts active only for a positive id, so 0 or a negative id gives an inactive
            // slot until a caller sets IsActive.
            IsActive = EnvironmentId > 0;
            ProgramName = programName;
            IsTsgEnabled = isTsgEnabled;
        }

        public bool IsActive { get; set; }

        public short EnvironmentId { get; private set; }
        public string ProgramName { get; private set; }
        public bool IsTsgEnabled { get; private set; }

        public bool IsDAI => EnvironmentId == 9;
    }
}

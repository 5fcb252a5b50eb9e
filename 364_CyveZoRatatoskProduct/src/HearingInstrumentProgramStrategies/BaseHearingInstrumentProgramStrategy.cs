/*
 * Shared base for hearing-instrument program strategies. It holds the HearingInstrumentProgram it
 * acts on and reaches the program's blackboard, commands, preset fields, links and instrument
 * through shortcut properties, so subclasses work on the program's state and keep none of their
 * own. Each shortcut reads through Program on every access, so it always reflects the program's
 * current blackboard and instrument. Subclasses implement the abstract session, read and write
 * operations, and change the preset type only through SetPresetTypeInternal.
 */
namespace CyveZo.Ratatosk.Product.HearingInstrumentProgramStrategies
{
    internal abstract class BaseHearingInstrumentProgramStrategy : IHearingInstrumentProgramStrategy
    {
        protected readonly HearingInstrumentProgram Program;

        protected ReadOnlyDictionary<string, BlackboardCommand> BlackboardCommands => Program.Blackboard.Commands;
        protected ReadOnlyDictionary<string, BlackboardProperty> BlackboardProperties => Blackboard.Properties;
        protected ProgramType ProgramType => Program.ProgramType;
        protected PresetType PresetType => Program.PresetType;
        /// <summary>
        /// The setter writes straight into the program, so a new number is seen by everything that
        /// holds the same HearingInstrumentProgram, not just this strategy.
        /// </summary>
        protected int PresetNumber { get { return Program.PresetNumber; } set { Program.PresetNumber = value; } }
        protected Blackboard Blackboard => Program.Blackboard;
        protected HearingInstrument HearingInstrument => Program.HearingInstrument;
        protected HearingInstrumentProgramLinkDictionary ProgramLinks => Program.ProgramLinks;
        protected NvramLayout.StorageLayout StorageLayout => Program.HearingInstrument.StorageLayout;
        protected bool IsAllowedInPreset => Program.IsAllowedInPreset;

        /// <summary>
        /// Every strategy instance shares the same named logger, so legacy and linked strategies
        /// log under one category.
        /// </summary>
        protected readonly NLog.Logger Logger = NLog.LogManager.GetLogger("Ratatosk.HearingInstrument.Program");

        protected BaseHearingInstrumentProgramStrategy(HearingInstrumentProgram program)
        {
            Program = program;
        }

        /// <summary>
        /// Gives subclasses access to the program's own SetPresetType, which they call after their
        /// preset-table bookkeeping has picked the new slot.
        /// </summary>
        protected void SetPresetTypeInternal(PresetType presetType)
        {
            Program.SetPresetType(presetType);
        }


        public abstract bool IsActive { get; set; }
        public abstract void SetPresetType(PresetType presetType);
        public abstract void StartProgram(Channel channel);
        public abstract void StopProgram(Channel channel);
        public abstract void Synchronize(Channel channel, SynchronizationType synchronizationType);
        public abstract void ReadProgram(Channel channel);
        public abstract void WriteProgram();
        public abstract void WriteProgram(Channel channel);
        public abstract void WriteGlobalPropertiesProgram();
        public abstract void WriteGlobalPropertiesProgram(Channel channel);
        public abstract void WriteProgramAsFastLoadPreset();
    }
}

/*
 * Abstract base for strategies that operate on a HearingInstrument. It keeps the instrument passed
 * to its constructor and exposes that instrument's logger, commands, programs, current program and
 * storage layout as protected shortcuts. Subclasses supply the five abstract operations.
 */
using System.Collections.ObjectModel;
using CyveZo.Ratatosk.NvramLayout;

namespace CyveZo.Ratatosk.Product.HearingInstrumentStrategies
{
    abstract class BaseHearingInstrumentStrategy : IHearingInstrumentStrategy
    {
        protected readonly HearingInstrument HearingInstrument;

        public abstract void StopRunningProgram(Channel channel);
        public abstract void CreatePrograms(Channel channel, bool shouldReadPrograms);
        public abstract void FinalProgramming();
        public abstract void PreFinalizeHearingInstrument(Side side);
        public abstract void ReserveFastLoadPresetNumbers();

        protected BaseHearingInstrumentStrategy(HearingInstrument hearingInstrument)
        {
            HearingInstrument = hearingInstrument;
        }

        /// <summary>
        /// Each shortcut reads the instrument's member on every access, so subclasses see its
        /// current value rather than one captured at construction.
        /// </summary>
        protected NLog.ILogger Logger => HearingInstrument.Logger;
        protected ReadOnlyDictionary<string, HearingInstrumentCommand> Commands => HearingInstrument.Commands;
        protected HearingInstrumentProgramCollection Programs => HearingInstrument.Programs;
        protected HearingInstrumentProgram Program => HearingInstrument.Program;
        protected StorageLayout StorageLayout => HearingInstrument.StorageLayout;
    }
}

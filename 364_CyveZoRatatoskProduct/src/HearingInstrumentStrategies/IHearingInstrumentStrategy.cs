/*
 * Contract for instrument-level steps: stopping the running program, creating programs, final
 * programming, pre-finalizing a side and reserving fast-load preset numbers.
 */
namespace CyveZo.Ratatosk.Product.HearingInstrumentStrategies
{
    internal interface IHearingInstrumentStrategy
    {
        void StopRunningProgram(Channel channel);

        void CreatePrograms(Channel channel,
                            bool shouldReadPrograms);

        void FinalProgramming();

        void PreFinalizeHearingInstrument(Side side);

        void ReserveFastLoadPresetNumbers();
    }
}

/*
 * Contract for per-program strategies: changing the preset type, starting, stopping and
 * synchronizing on a channel, reading, and writing the program, the global properties program or a
 * fast-load preset.
 */
namespace CyveZo.Ratatosk.Product.HearingInstrumentProgramStrategies
{
    internal interface IHearingInstrumentProgramStrategy
    {
        bool IsActive
        {
            get;
            set;
        }

        void SetPresetType(PresetType presetType);

        void StartProgram(Channel channel);

        void StopProgram(Channel channel);

        void Synchronize(Channel channel,
                         SynchronizationType synchronizationType);

        void ReadProgram(Channel channel);

        void WriteProgram();

        void WriteProgram(Channel channel);

        void WriteGlobalPropertiesProgram();

        void WriteGlobalPropertiesProgram(Channel channel);

        void WriteProgramAsFastLoadPreset();
    }
}

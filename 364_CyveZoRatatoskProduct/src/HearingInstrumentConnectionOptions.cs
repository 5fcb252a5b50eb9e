namespace CyveZo.Ratatosk.Product
{
    /// <summary>
    /// What a connect does beyond taking the channel: create the programs the instrument lacks,
    /// read the programs and read the operating system's preset.
    /// </summary>
    public class HearingInstrumentConnectionOptions
    {
        public bool CreateProgramsMissing { get; set; }

        public bool ReadPrograms { get; set; }

        public bool ReadOsPreset { get; set; }
    }
}

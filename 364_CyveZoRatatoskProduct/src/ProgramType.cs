namespace CyveZo.Ratatosk.Product
{
    using System;

    /// <summary>
    /// This specifies the program type
    /// </summary>
    [Serializable]
    public enum ProgramType
    {
        /// <summary>No program type: a program that cannot be used.</summary>
        Invalid = -1,

        /// <summary>A program type that is not known yet.</summary>
        Unknown = -2,

        /// <summary>
        /// Shows the global properties program which is the program that is running in the background
        /// </summary>
        GlobalPropertiesProgram = 0,

        /// <summary>
        /// The sound processing program
        /// </summary>
        [CanBePersistedToAPreset]
        SoundProcessing = 1,

        /// <summary>
        /// The Dfs Initialization program
        /// </summary>
        DfsInitialization = 2,

        /// <summary>
        /// The In Situ Audiometery program
        /// </summary>
        InSituAudiometry = 3,

        /// <summary>
        /// The Verification program
        /// </summary>
        VerificationProgram = 4,

        /// <summary>
        /// The Accessory program, i.e the remote control
        /// </summary>
        [CanBePersistedToAPreset]
        LinkedProgram = 5,

        /// <summary>
        /// A program started from one of the presets stored on the instrument
        /// </summary>
        Preset = 6,

        /// <summary>
        /// Marks an instrument whose feature data is built from each of its possible programs
        /// </summary>
        FeatureDataBuilding = 7,

        /// <summary>
        /// The operating system, which runs from its own code slot
        /// </summary>
        OperatingSystem = 8,

        FactoryDataHidden = 9,
    };
}

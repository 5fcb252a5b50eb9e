using System;

namespace CyveZo.Ratatosk.Product
{
    /// <summary>
    /// Links a program to a base program: the base program starts, stops and synchronises the linked program with it,
    /// links of lower priority first, while the link is active.
    /// </summary>
    public class HearingInstrumentProgramLink
    {
        private bool isActive;

        [ConfigurationProperty]
        public Guid Id { get; private set; }

        [ConfigurationProperty]
        public string Name { get; private set; }

        /// <summary>
        /// The order among the links of the base program; lower first.
        /// </summary>
        [ConfigurationProperty]
        public int Priority { get; private set; }

        /// <summary>
        /// The linked program.
        /// </summary>
        [ConfigurationProperty]
        public HearingInstrumentProgram Program { get; internal set; }

        /// <summary>
        /// The program the link belongs to.
        /// </summary>
        public HearingInstrumentProgram BaseProgram { get; internal set; }

        /// <summary>
        /// True while the linked program runs with the base program.
        /// </summary>
        public bool IsActive
        {
            get { return isActive; }
            set
            {
                if (isActive != value)
                {
                    isActive = value;
                    IsActiveIsDirty = true;
                }
            }
        }

        /// <summary>
        /// True when IsActive changed since the linked program was last started or stopped.
        /// </summary>
        public bool IsActiveIsDirty { get; private set; }

        public void SetPresetType(PresetType presetType)
        {
            Program.SetPresetType(presetType);
        }

        public void StartProgram(Channel channel)
        {
            Program.Start(channel);
            IsActiveIsDirty = false;
        }

        public void StopProgram(Channel channel)
        {
            Program.Stop(channel);
            IsActiveIsDirty = false;
        }

        public override string ToString()
        {
            return Name;
        }
    }
}

using System;
using System.Collections.Generic;
using CyveZo.Ratatosk.NvramLayout;

namespace CyveZo.Ratatosk.Product
{
    /// <summary>
    /// A hearing instrument of the product: its storage layout, its programs, and the channel it is connected through.
    /// </summary>
    public class HearingInstrument : IDisposable
    {
        private bool disposing;

        public HearingInstrument()
        {
            Programs = new HearingInstrumentProgramCollection(this);
        }

        [ConfigurationProperty]
        public string Name { get; set; }

        /// <summary>
        /// The configuration project the instrument's product comes from.
        /// </summary>
        [ConfigurationProperty]
        public string Project { get; private set; }

        /// <summary>
        /// The configuration project of the instrument's operating system.
        /// </summary>
        [ConfigurationProperty]
        public string OSProject { get; private set; }

        /// <summary>
        /// True when the programs of the instrument can be linked to a base program.
        /// </summary>
        [ConfigurationProperty]
        public bool SupportsLinkedPrograms { get; private set; }

        [ConfigurationProperty]
        public StorageLayout StorageLayout { get; internal set; }

        public HearingInstrumentProgramCollection Programs { get; private set; }

        /// <summary>
        /// The channel the instrument is connected through; null while it is not connected.
        /// </summary>
        public Channel Channel { get; private set; }

        public bool IsConnected
        {
            get { return Channel != null; }
        }

        public bool IsDisposed { get; private set; }

        public bool DisposedOrDisposing
        {
            get { return IsDisposed || disposing; }
        }

        public void Connect(Channel channel)
        {
            if (channel == null) { throw new ArgumentNullException("channel"); }
            if (IsDisposed) { throw new ObjectDisposedException(Name); }

            Channel = channel;
        }

        public void Disconnect()
        {
            Channel = null;
        }

        public IEnumerable<HearingInstrumentProgram> GetProgramsOfPresetType(PresetType presetType)
        {
            return Programs.GetProgramsOfPresetType(presetType);
        }

        public void Dispose()
        {
            if (DisposedOrDisposing)
            {
                return;
            }

            disposing = true;
            Disconnect();
            foreach (var program in Programs)
            {
                program.Dispose();
            }
            StorageLayout?.Dispose();
            IsDisposed = true;
            disposing = false;
        }

        public override string ToString()
        {
            return Name;
        }
    }
}

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using CyveZo.Ratatosk.NvramLayout;
using NLog;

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

        /// <summary>
        /// The name of the device the instrument's image is made for.
        /// </summary>
        [ConfigurationProperty]
        public string DeviceName { get; internal set; }

        [ConfigurationProperty]
        public ImageType ProductImageType { get; internal set; }

        /// <summary>
        /// The global properties program: it holds the instrument's commands and the operating system's properties.
        /// </summary>
        [ConfigurationProperty]
        public HearingInstrumentProgram Program { get; internal set; }

        /// <summary>
        /// One program of each type the instrument can run; new programs are created from these.
        /// </summary>
        [ConfigurationProperty]
        internal HearingInstrumentProgram[] PossibleProgramsBackingCollection { get; set; }

        public ReadOnlyDictionary<string, HearingInstrumentCommand> Commands
        {
            get { return Program.Commands; }
        }

        public ILogger Logger { get; } = LogManager.GetLogger("Ratatosk.HearingInstrument");

        public HearingInstrumentProgramCollection Programs { get; private set; }

        public HearingInstrumentMode Mode { get; set; }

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

        /// <summary>
        /// Creates the configured instrument of the given name, with the configuration locations of that instrument.
        /// </summary>
        public static HearingInstrument CreateHearingInstrument(string name)
        {
            Configuration.InitFirmwareLocations(name);
            return Configuration.CreateInstance<HearingInstrument>(name);
        }

        public static HearingInstrument CreateHearingInstrument(FittingNetworkNode node)
        {
            if (node == null) { throw new ArgumentNullException("node"); }

            return CreateHearingInstrument(node.DeviceName);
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

        /// <summary>
        /// The properties of the global properties program.
        /// </summary>
        public ReadOnlyDictionary<string, HearingInstrumentProperty> HearingInstrumentProperties
        {
            get { return Program.Properties; }
        }

        #region Pairing table

        /// <summary>
        /// The pairing table shared by the instruments of a session (pairing table versions up to 3).
        /// </summary>
        public static Accessory[] commonAccessories;

        public static IEnumerable<Accessory> ReadPairingTable()
        {
            return commonAccessories ?? new Accessory[0];
        }

        public static void WritePairingTable(IEnumerable<Accessory> accessories)
        {
            commonAccessories = accessories.ToArray();
        }

        public int PairingTableVersion
        {
            get { return Convert.ToInt32(HearingInstrumentProperties["Os.PairingTableVersion"].Value); }
        }

        public int PairingTableLength
        {
            get { return Convert.ToInt32(HearingInstrumentProperties["Os.PairingTableLength"].Value); }
        }

        /// <summary>
        /// True when the instrument holds no pairing table or one shorter than its table length.
        /// </summary>
        public bool IsNetworkTableInvalid
        {
            get
            {
                var table = HearingInstrumentProperties["PairingTable"].Value as Accessory[];
                return table == null || table.Length < PairingTableLength;
            }
        }

        public IEnumerable<Accessory> GetEmptyPairingTable()
        {
            return (IEnumerable<Accessory>)Commands["WirelessConfiguration.CreateCleanPairingTable"].Execute();
        }

        /// <summary>
        /// Reads the pairing table from the instrument's RAM, or from its NVRAM image when fromNvram is true.
        /// </summary>
        public IEnumerable<Accessory> ReadPairingTable(Channel channel, bool fromNvram)
        {
            var command = fromNvram ? "WirelessConfiguration.GetAccessoriesFromNvram" : "WirelessConfiguration.GetAccessoriesFromRam";
            return (IEnumerable<Accessory>)Commands[command].Execute(channel);
        }

        /// <summary>
        /// Writes the pairing table into the instrument's RAM, or into its NVRAM image when toNvram is true.
        /// </summary>
        public void WritePairingTable(Channel channel, bool toNvram, IEnumerable<Accessory> accessories)
        {
            var command = toNvram ? "WirelessConfiguration.PutAccessoriesIntoNvram" : "WirelessConfiguration.PutAccessoriesIntoRam";
            Commands[command].Execute(channel, accessories);
        }

        public bool GetDiscoverabilityStatus(Channel channel)
        {
            return (bool)Commands["WirelessConfiguration.GetDiscoverabilityStatus"].Execute(channel);
        }

        public void SetDisoverabilityStatus(Channel channel, short value)
        {
            Commands["WirelessConfiguration.SetDiscoverabilityStatusOverride"].Execute(channel, value);
        }

        public void ClearDiscoverabilityStatus(Channel channel)
        {
            Commands["WirelessConfiguration.SetDiscoverabilityStatus"].Execute(channel, false);
        }

        #endregion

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

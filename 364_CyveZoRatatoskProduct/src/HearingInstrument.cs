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

        /// <summary>
        /// Writes the do-not-boot flag through the start handler's shared command.
        /// </summary>
        public void SetDoNotBootFlag(Channel channel, bool value)
        {
            Commands["StartHandler.SetDoNotBootFlag"].Execute(channel, value);
        }

        public ILogger Logger { get; } = LogManager.GetLogger("Ratatosk.HearingInstrument");

        public HearingInstrumentProgramCollection Programs { get; private set; }

        /// <summary>
        /// Shares the properties, commands and calibration of the instrument's programs' blackboards.
        /// </summary>
        internal BlackboardsController Controller { get; } = new BlackboardsController();

        /// <summary>
        /// The programs stored in the instrument's normal presets.
        /// </summary>
        public IEnumerable<HearingInstrumentProgram> ProgramsForPreset
        {
            get { return Programs.GetProgramsOfPresetType(PresetType.NormalPreset); }
        }

        /// <summary>
        /// The programs stored in the instrument's automatic presets.
        /// </summary>
        public IEnumerable<HearingInstrumentProgram> AutoPrograms
        {
            get { return Programs.GetProgramsOfPresetType(PresetType.AutoPreset); }
        }

        /// <summary>
        /// The program types the instrument can create programs of.
        /// </summary>
        public IEnumerable<ProgramType> SupportedProgramTypes
        {
            get { return Programs.PossiblePrograms.Select(p => p.ProgramType).Distinct(); }
        }

        /// <summary>
        /// The instrument's id in the configuration store, the context its layout items' custom data is saved under.
        /// </summary>
        public Guid GetId()
        {
            return SqlDataPopulator.GetIdForItem(this);
        }

        public HearingInstrumentMode Mode { get; set; }

        /// <summary>
        /// The stage the instrument is set up for.
        /// </summary>
        public Stages StageEnum { get; set; }

        /// <summary>
        /// The channel the instrument is connected through; null while it is not connected.
        /// </summary>
        public Channel Channel { get; private set; }

        private bool? isConnected;

        /// <summary>
        /// Whether the instrument has a channel, unless a fitting step has set it.
        /// </summary>
        public bool IsConnected
        {
            get { return isConnected ?? Channel != null; }
            set { isConnected = value; }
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

        /// <summary>
        /// Creates the configured instrument that a product identification read from a channel names.
        /// </summary>
        public static HearingInstrument CreateHearingInstrument(ProductIdentificationItem productIdentification)
        {
            return CreateHearingInstrument(productIdentification.DeviceName);
        }

        /// <summary>
        /// Reads the product identification of the instrument on the channel: the storage layout
        /// its memory names, then that layout's product identification item. Null when the layout
        /// has none.
        /// </summary>
        public static ProductIdentificationItem DetectProductIdentification(Channel channel)
        {
            if (channel == null) { throw new ArgumentNullException("channel"); }

            var storageLayout = new StorageLayout(new StorageIdentifier { LayoutId = StorageIdentifier.FastRead(channel) });
            var productIdentification = storageLayout.ProductIdentificationItem;
            productIdentification?.Read(channel);
            return productIdentification;
        }

        public void Connect(Channel channel)
        {
            if (channel == null) { throw new ArgumentNullException("channel"); }
            if (IsDisposed) { throw new ObjectDisposedException(Name); }

            Channel = channel;
        }

        /// <summary>
        /// Takes the channel and, as the options ask, creates the programs the instrument lacks
        /// and reads the programs from it.
        /// </summary>
        public void Connect(Channel channel, HearingInstrumentConnectionOptions options)
        {
            Connect(channel, options.CreateProgramsMissing, options.ReadPrograms, options.ReadOsPreset);
        }

        public void Connect(Channel channel, bool createProgramsMissing, bool readPrograms, bool readOsPreset)
        {
            Connect(channel);
            if (createProgramsMissing && Programs.Count == 0)
            {
                foreach (var possibleProgram in Programs.PossiblePrograms)
                {
                    Programs.CreateProgram(possibleProgram);
                }
            }
            if (readPrograms)
            {
                foreach (var program in Programs.Where(p => p.CanReadProgram))
                {
                    program.ReadProgram(channel);
                }
            }
        }

        public void Disconnect()
        {
            Channel = null;
        }

        /// <summary>
        /// Stops the program running on the instrument, as the instrument's strategy (linked or
        /// legacy programs) does it.
        /// </summary>
        public void StopRunningProgram(Channel channel)
        {
            new HearingInstrumentStrategies.HearingInstrumentStrategyFactory().Create(this).StopRunningProgram(channel);
        }

        /// <summary>
        /// The properties of the global properties program.
        /// </summary>
        public ReadOnlyDictionary<string, HearingInstrumentProperty> HearingInstrumentProperties
        {
            get { return Program.Properties; }
        }

        #region Fitting block

        public FittingBlock FittingBlock => StorageLayout?.FittingBlock;

        public event EventHandler<HearingInstrumentFinalProgrammingProgressEventArgs> OnFinalProgrammingProgress;

        /// <summary>
        /// Reads the storage layout, the fitting block with it, from the instrument.
        /// </summary>
        public void Read(Channel channel)
        {
            StorageLayout.Read(channel);
        }

        public void FinalProgramming()
        {
            FinalProgramming(Channel);
        }

        /// <summary>
        /// Writes each program's settings and then the fitting block into the instrument's
        /// memory, telling the listeners after each step.
        /// </summary>
        public void FinalProgramming(Channel channel)
        {
            var programs = Programs.ToList();
            var total = programs.Count + 1;
            for (var i = 0; i < programs.Count; i++)
            {
                programs[i].Synchronize(channel);
                OnFinalProgrammingProgress?.Invoke(this, new HearingInstrumentFinalProgrammingProgressEventArgs(total, i + 1, $"Program {programs[i].Name}"));
            }
            FittingBlock?.Write(channel);
            OnFinalProgrammingProgress?.Invoke(this, new HearingInstrumentFinalProgrammingProgressEventArgs(total, total, "Fitting block"));
        }

        /// <summary>
        /// The fitting block's bytes, as written into the instrument.
        /// </summary>
        public byte[] CreateFittingBlockBuffer(FittingBlockOptions options)
        {
            FittingBlock.BeforeWrite();
            return FittingBlock.RawData;
        }

        public void LoadFromFittingBlock(byte[] data, bool readPrograms, bool hasReadOnlyPages)
        {
            FittingBlock.Read(data);
        }

        /// <summary>
        /// Writes the package's items into the instrument and boots it as the mode says.
        /// </summary>
        public void WriteImage(Channel channel, DeviceUpdatePackage package, BootType mode)
        {
            foreach (var item in package.LayoutItems)
            {
                item.Write(channel);
            }
            channel.Boot(mode);
        }

        public void TransferProgramsFromHearingInstrument(ref HearingInstrument source, Workflows.IAlialleRenInstrumentsOptions options)
        {
            var service = new Workflows.AlignProgramsService { PropertyIssueHandler = options.AligningProgramsIssueOccured };
            if (options.AligningProgramsIssueOccured == null)
            {
                service.PropertyIssueHandler += (sender, args) => options.DoIgnoreMissingProperties;
            }
            service.AlignPrograms(ref source, this);
        }

        public void Mute(Channel channel)
        {
            Commands["VolumeControl.SetMuteEnable"].Execute(channel, true);
        }

        public void UnMute(Channel channel)
        {
            Commands["VolumeControl.SetMuteEnable"].Execute(channel, false);
        }

        #endregion

        #region Pairing table

        private static Communication.CommunicationDevice associatedDevice;
        private static HearingInstrument associatedRight;
        private static HearingInstrument associatedLeft;

        /// <summary>
        /// Names the device and the instruments the static pairing table calls work on.
        /// </summary>
        public static void Associate(Communication.CommunicationDevice device, HearingInstrument right, HearingInstrument left)
        {
            associatedDevice = device;
            associatedRight = right;
            associatedLeft = left;
        }

        /// <summary>
        /// Each associated instrument's final programming progress, with its side.
        /// </summary>
        public static event EventHandler<BinauralHearingInstrumentFinalProgrammingProgressEventArgs> BinauralHearingInstrumentFinalProgrammingProgressHandler;

        /// <summary>
        /// Final programming of the instruments associated with the device, right then left.
        /// </summary>
        public static void FinalProgramming(Communication.CommunicationDevice device)
        {
            foreach (var (instrument, side) in new[] { (associatedRight, Side.Right), (associatedLeft, Side.Left) })
            {
                if (instrument == null)
                    continue;
                EventHandler<HearingInstrumentFinalProgrammingProgressEventArgs> relay = (sender, e) =>
                    BinauralHearingInstrumentFinalProgrammingProgressHandler?.Invoke(instrument, new BinauralHearingInstrumentFinalProgrammingProgressEventArgs(side, e));
                instrument.OnFinalProgrammingProgress += relay;
                try
                {
                    instrument.FinalProgramming(instrument.Channel ?? Channel.CreateChannel(device, side));
                }
                finally
                {
                    instrument.OnFinalProgrammingProgress -= relay;
                }
            }
        }

        private static AccessoryPairer pairer;

        public static event EventHandler<AccessoryDiscoveredEventArgs> AccessoryDiscoveredHandler;
        public static event EventHandler<AccessoryPairingCompletedEventArgs> AccessoryPairingCompletedHandler;
        public static event EventHandler<AccessoryPairingProgressEventArgs> AccessoryPairingProgressHandler;

        public static bool IsPairerBusy => pairer != null && pairer.IsBusy;

        /// <summary>
        /// Pairs accessories with the associated instruments for the duration (seconds).
        /// </summary>
        public static void PairAccessories(int duration)
        {
            pairer = AccessoryPairer.Create(associatedDevice);
            pairer.AccessoryDiscoveredHandler += (sender, e) => AccessoryDiscoveredHandler?.Invoke(sender, e);
            pairer.AccessoryPairingCompletedHandler += (sender, e) => AccessoryPairingCompletedHandler?.Invoke(sender, e);
            pairer.AccessoryPairingProgressHandler += (sender, e) => AccessoryPairingProgressHandler?.Invoke(sender, e);
            pairer.DoPairing(duration, associatedRight, associatedLeft);
        }

        public static void CancelPairing()
        {
            pairer?.Cancel();
        }

        /// <summary>
        /// The accessories of both associated instruments, each once; read from the instruments'
        /// memory when readFromHI, else the common table.
        /// </summary>
        public static IEnumerable<Accessory> GetConsolidatedPairingTable(bool readFromHI)
        {
            if (!readFromHI)
            {
                return ReadPairingTable();
            }
            var accessories = new List<Accessory>();
            foreach (var (instrument, side) in new[] { (associatedLeft, Side.Left), (associatedRight, Side.Right) })
            {
                if (instrument == null)
                {
                    continue;
                }
                var channel = instrument.Channel ?? Channel.CreateChannel(associatedDevice, side);
                accessories.AddRange(instrument.ReadPairingTable(channel, true).Where(a => !accessories.Contains(a)));
            }
            return accessories;
        }

        /// <summary>
        /// Gives the instrument on the side the other side's address for proximity pairing.
        /// </summary>
        public static void BleFixProximityPairing(Communication.IBluetoothLowEnergyDevice device, Side side, FittingNetworkNode node, FittingNetworkNode otherSideNode)
        {
            if (otherSideNode == null || node.IsProximityMatching(otherSideNode))
            {
                return;
            }
            node.OtherAddress = otherSideNode.Address;
            Channel.CreateChannel((Communication.CommunicationDevice)device, side).ConnectOtherAddress(node.OtherAddress);
        }

        public int MaximumNumberOfBlePairingEntries => GetEmptyPairingTable().Count(a => a.AccessoryType == AccessoryType.BleAccessory);

        public int MaximumNumberOfProximityPairingEntries => GetEmptyPairingTable().Count(a => a.AccessoryType != AccessoryType.BleAccessory);

        /// <summary>
        /// The pairing table shared by the instruments of a session (pairing table versions up to 3).
        /// </summary>
        public static Accessory[] commonAccessories;

        public static IEnumerable<Accessory> ReadPairingTable()
        {
            return commonAccessories ?? new Accessory[0];
        }

        /// <summary>
        /// The pairing table of the associated instrument on the side, read from its memory; empty when none is associated there.
        /// </summary>
        public static IEnumerable<Accessory> ReadPairingTable(Side side)
        {
            var instrument = side == Side.Left ? associatedLeft : associatedRight;
            if (instrument == null)
            {
                return new Accessory[0];
            }
            return instrument.ReadPairingTable(instrument.Channel ?? Channel.CreateChannel(associatedDevice, side), true);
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

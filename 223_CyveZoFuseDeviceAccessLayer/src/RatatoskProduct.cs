/*
 * Wraps one hearing instrument for one ear and drives all traffic with it over a channel on the
 * shared communication device: connecting, reading, identification and InfoSpace data, DFS
 * initialization, boot flags, battery checks and wireless settings. Connect sets up or reuses the
 * channel and a device monitor, connects the instrument, synchronizes its programs when the stored
 * cookie differs, then writes a fresh cookie and caches the slot counts, leaving the channel and
 * instrument in place for the other methods. ExecuteCommand serializes instrument commands per
 * side through lock objects that RatatoskInstrumentPrograms exposes. Connect, Read and
 * ExecuteCommand release the device manager's comm device lock in a finally block. Device monitor
 * events are re-raised as this object's own events, and Dispose tears the monitor down and drops
 * the instrument, channel and DFS program.
 */
namespace CyveZo.Fuse.DeviceAccessLayer
{
    using CyveZo.Fuse.Common;
    using CyveZo.Fuse.DeviceAccessLayer.InfoSpaceService;
    using CyveZo.Fuse.Support;
    using CyveZo.Ratatosk;
    using CyveZo.Ratatosk.Communication;
    using CyveZo.Ratatosk.Core;
    using CyveZo.Ratatosk.Helpers;
    using CyveZo.Ratatosk.Product;
    using CyveZo.Ratatosk.Numeric;
    using CyveZo.Ratatosk.NvramLayout;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Threading;
    using System.Windows.Threading;
    using System.Xml;
    using System.Xml.Linq;

    /// <summary>
    /// Implements both product interfaces for one ear; one instance owns the channel, the device
    /// monitor and the cached DFS program for that side, and its Lock property exposes a private
    /// object for synchronization callers.
    /// </summary>
    public class RatatoskProduct:IRatatoskProduct, IProductSynchronization
    {
        /// <summary>
        /// Shared names and numbers; the two MelodyPlayer command names are looked up in a sound
        /// processing program's command table during Connect, and the two poll intervals go to the
        /// device monitor in StartCommunicationMonitoring.
        /// </summary>
        public static class Constants
        {
            public const short ConnectionPollInterval = 500;
            public const short BatteryPollInterval = 5000;
            public const short MaximumAccessoryProgramCount = 3;
            public const string StopBeepingCommand = "MelodyPlayer.Abort";
            public const string IsDoneBeepingCommand = "MelodyPlayer.IsDone";
            public const int AllProgramCount = 8;
            public const int AccessoryProgramStartIndex = 4; //acessory programs start at index 4
            public const string GATTDBLayoutItemName = "GattDatabase";
            public const string GATTEntryModelNumber = "DevInfoModelNumber";
            public const string GATTEntryManufacturerName = "DevInfoManufacturerName";
            public const string GATTEntrySerialNumber = "DevInfoSerialNumber";
            public const string OldGattDBLayoutName = "CyveZo.Ratatosk.Platforms.OperatingSystem.Palpatine4.GattDatabaseLayoutItem";
        }

        /// <summary>
        /// Communication device the current channel was created on; SetupChannel compares its id
        /// name with the device manager's current id to decide whether the channel can be reused.
        /// </summary>
        private CyveZo.Ratatosk.Communication.CommunicationDevice _CommDevice;
        private RatatoskInstrumentProperties _InstrumentProperties;
        private RatatoskProductProperties _ProductProperties;
        /// <summary>
        /// Holds the cookie value this object last wrote to the instrument; Connect compares the
        /// instrument's stored cookie against it to decide whether programs must be synchronized.
        /// </summary>
        private RatatoskInstrumentCookie _Cookie;
        private bool _IsConnected;
        /// <summary>
        /// Set when Connect ends in an exception and cleared after a full success; while it is set,
        /// the next Connect on a wired device cold-boots the channel before connecting.
        /// </summary>
        private bool _FailedConnect;

        /// <summary>
        /// Counts cached by ReadProgrammedSlotCount; ProgrammedSlotCount and GetActiveSlotCount
        /// report these and do not query the instrument.
        /// </summary>
        private int _PersistedNormalProgramCount;
        private int _PersistedAcessoryProgramCount;
        /// <summary>
        /// Created by SetupDeviceMonitoring and set back to null by RemoveDeviceMonitoring, so
        /// every monitoring call checks it for null first.
        /// </summary>
        private IDeviceMonitor _DeviceMonitor;
        /// <summary>
        /// The single DFS initialization program shared by every DFS call; CreateProgram hands out
        /// this same instance until Dispose deletes it.
        /// </summary>
        private IRatatoskProgram _DfsProgram;
        private CyveZo.Fuse.Common.EarSide _Side;
        private CyveZo.Ratatosk.Product.HearingInstrument _HearingInstrument;
        private string _DriverName;
        private CyveZo.Ratatosk.Channel _Channel;
        private RatatoskInstrumentPrograms _InstrumentPrograms;
        public CyveZo.Fuse.Common.EarSide InstrumentSide { get { return _Side; } set { _Side = value; } }
        public CyveZo.Ratatosk.Product.HearingInstrument HearingInstrument { get { return _HearingInstrument; } private set { _HearingInstrument = value; } }
        public string DriverName { get { return _DriverName; } set { _DriverName = value; } }
        public CyveZo.Ratatosk.Channel Channel { get { return _Channel; } private set { _Channel = value; } }
        public RatatoskInstrumentPrograms InstrumentPrograms { get { return _InstrumentPrograms; } private set { _InstrumentPrograms = value; } }
        /// <summary>
        /// Sum of the two cached counts, e.g. 3 normal and 1 accessory program read at the last
        /// connect give 4; it stays 0 until ReadProgrammedSlotCount runs on a connected instrument.
        /// </summary>
        public int ProgrammedSlotCount
        {
            get
            {
                return _PersistedNormalProgramCount + _PersistedAcessoryProgramCount;
            }
        }
        /// <summary>
        /// Set true by Connect and false by Disconnect or a monitor disconnect event;
        /// ResetWirelessConnectionStatus can copy the library's own connection state into it.
        /// </summary>
        public bool IsConnected
        {
            get
            {
                return _IsConnected;
            }
        }
        public int SignalStrength
        {
            get
            {
                // While the device is powering down the Device Monitor may not be available to get Signal Strength
                if (_DeviceMonitor == null)
                {
                    return -1;
                }

                return _DeviceMonitor.SignalStrength;
            }
        }

        /// <summary>
        /// These are raised only by forwarding the matching device monitor events, with this
        /// product as sender.
        /// </summary>
        public event EventHandler<ConnectionStatusEventArgs> ConnectionStatus;
        public event EventHandler<BatteryStatusEventArgs> BatteryStatus;
        public event EventHandler<SignalStrengthEventArgs> SignalStrengthStatus;
        /// <summary>
        /// Returned by the Lock property; nothing in this class takes this lock itself.
        /// </summary>
        private object _SyncLock = new object();

        /// <summary>
        /// Private so that every instance is built with a side, an instrument and a driver id.
        /// </summary>
        private RatatoskProduct()
        {
        }

        /// <summary>
        /// Builds the property, program and cookie helpers around the given instrument and creates
        /// the cached DFS program; no channel exists yet, so Connect must run before any device
        /// access.
        /// </summary>
        public RatatoskProduct(CyveZo.Fuse.Common.EarSide side, CyveZo.Ratatosk.Product.HearingInstrument hi, string driverId)
        {
            _HearingInstrument = hi;
            _Side = side;
            _DriverName = driverId;
            _DfsProgram = null;
            _InstrumentProperties = new RatatoskInstrumentProperties(_HearingInstrument);
            _InstrumentPrograms = new RatatoskInstrumentPrograms(_HearingInstrument, this);
            _Cookie = new RatatoskInstrumentCookie();

            // Always null on a new instance, so this block always runs and seeds the
            // identification item from the instrument's storage layout; Connect refreshes it after
            // connecting.
            if (_ProductProperties == null)
            {
                _ProductProperties = new RatatoskProductProperties();
                _ProductProperties.ProductIdentification = _HearingInstrument.StorageLayout.ProductIdentificationItem;
            }

            // _DfsProgram was just set to null, so CreateProgram builds the cached DFS program
            // here; RatatoskInstrumentPrograms is created first, and the program is built with
            // this product.
            if (_DfsProgram == null)
            {
                _DfsProgram = CreateProgram(CyveZo.Ratatosk.Product.ProgramType.DfsInitialization);
            }
        }

        /// <summary>
        /// Connects the instrument over a set-up channel and prepares it for fitting; returns the
        /// SetupChannel failure status unchanged, DfsInitIntegrity for any exception raised after
        /// the channel is ready, and Success otherwise.
        /// </summary>
        public CyveZo.Fuse.Common.CommunicationStatusMessage Connect()
        {
            CyveZo.Fuse.Common.CommunicationStatusMessage result = CyveZo.Fuse.Common.CommunicationStatusMessage.Success;
            // When the channel cannot be set up this returns before the try, so the device manager
            // unlock in the finally block does not run on that path.
            result = SetupChannel();
            if (result != Common.CommunicationStatusMessage.Success)
            {
                return result;
            }
            try
            {
                //try to recover from a failed connect
                if (_FailedConnect && !_CommDevice.IsWireless)
                {
                    // A wireless device is never cold-booted here, even after a failed connect.
                    _Channel.Boot(CyveZo.Ratatosk.BootType.ColdStart);
                }
              
                try
                {
                    // A LayoutException with the instrument still connected is absorbed and the
                    // CorruptGattDB boot flag is set instead; a rethrown one reaches the outer
                    // catch, which marks the connect as failed and yields DfsInitIntegrity.
                    HearingInstrument.Connect(_Channel);
                }
                catch (CyveZo.Ratatosk.LayoutException)
                {
                    //if no communication with the HI is being established, pass the LayoutException on
                    if (this.HearingInstrument.IsConnected == false)
                    {
                        throw;
                    }

                    //Attempt to set the no-boot-flag - let it fail on its own
                    SetDoNotBootFlag(CyveZo.Fuse.Common.FuseDoNotBootFlag.CorruptGattDB);
                }

                // Any path that leaves the instrument unconnected ends here in the outer catch.
                if (!HearingInstrument.IsConnected)
                    throw new Exception("Connect Failed");

                //Stop the melody when connecting in the middle of playing the melody.
                CyveZo.Ratatosk.Product.HearingInstrumentProgram dfsProgram = HearingInstrument.Programs.FirstOrDefault(p => p.ProgramType == CyveZo.Ratatosk.Product.ProgramType.SoundProcessing);
                // The first sound processing program is used only as the holder of the melody
                // commands; if the IsDone command is missing the melody counts as over, and if the
                // Abort command is missing nothing is stopped.
                if (dfsProgram != null)
                {
                    bool melodyIsOver = true;

                    if (dfsProgram.Commands.ContainsKey(Constants.IsDoneBeepingCommand))
                        melodyIsOver = (bool)dfsProgram.Commands[Constants.IsDoneBeepingCommand].Execute(this._Channel, null);

                    if (!melodyIsOver && dfsProgram.Commands.ContainsKey(Constants.StopBeepingCommand))
                    {
                        dfsProgram.Commands[Constants.StopBeepingCommand].Execute(this._Channel, null);
                    }
                }

                //NOTE - This avoids re-syncing with any changes made to InfoSpace
                if (this._HearingInstrument.ReadCookie(_Channel) != this._Cookie.Value)
                {
                    // Runs only when the instrument's cookie differs from the one this object last
                    // wrote, i.e. on the first connect of this instance or after something else
                    // rewrote the cookie.
                    HearingInstrument.Program.Synchronize(this._Channel);
                }

                // Refreshes the identification item after connecting, which LogConnection reads
                // next.
                _ProductProperties.ProductIdentification = HearingInstrument.StorageLayout.ProductIdentificationItem;

                LogConnection();

                //NOTE - This avoids re-syncing with any changes not tracked by InfoSpace
                //We must ALWAYS use a new cookie until we get rid of the Instrument Status screen!!!!
                this._Cookie.Value = RatatoskInstrumentCookie.GenerateNewCookie();
                // This instance keeps the value it writes, so a later Connect on the same object
                // finds a matching cookie and skips the synchronize step unless another writer
                // changed it.
                this._HearingInstrument.WriteCookie(this._Channel, this._Cookie.Value);

                // result is still Success here, because every failure before this point either
                // returned early or threw, so this sets the flag true.
                _IsConnected = (result == Common.CommunicationStatusMessage.Success);

                // Caches the slot counts now that the instrument is connected, which
                // ReadProgrammedSlotCount requires.
                ReadProgrammedSlotCount();

                //Nofity DeviceManager of raw DFS Data - There is a need to set the Device Manager only in the case of connect and when the DFS Melody data is present
                if(_IsConnected)
                {
                    // Pending raw DFS data for this side is written to the instrument once and
                    // then cleared from the device manager, so a later connect does not write it
                    // again.
                    string dfsRawData = DeviceManager.GetUpdatedRawDFSData((CyveZo.Fuse.Common.EarSide)_Side);
                    if (!string.IsNullOrEmpty(dfsRawData))
                    {
                        SetDFSData(dfsRawData, true);
                        DeviceManager.ResetUpdatedRawDFSData((CyveZo.Fuse.Common.EarSide)_Side);
                    }
                }

                // Reached only when every step succeeded; clearing the flag stops the next wired
                // connect from cold-booting.
                _FailedConnect = false;
            }
            catch (Exception ex)
            {
                //Catches protocol errors or communication errors
                CyveZo.Fuse.Support.ExceptionHandler.HandleException(ex);
                // The exception is handled rather than rethrown; the caller learns of the failure
                // only from the DfsInitIntegrity status.
                _FailedConnect = true;
                result = CyveZo.Fuse.Common.CommunicationStatusMessage.DfsInitIntegrity;
            }
            finally
            {
                // Runs on success and on every exception raised after the channel was set up.
                DeviceManager.UnlockCommDevice();
            }
            return result;

        }

        /// <summary>
        /// Stops the monitor but keeps it, so StartCommunicationMonitoring can restart it; the
        /// channel and the instrument connection are left as they are.
        /// </summary>
        public void Disconnect()
        {
            StopCommunicationMonitoring();
            CyveZo.Fuse.DeviceAccessLayer.RatatoskInstrumentPrograms.ResetRunningProgramField(_Side);
            _IsConnected = false;
        }

        /// <summary>
        /// Writes one log line per identification field for the connected side; it needs _Channel
        /// and the refreshed identification item, so Connect calls it only after both are in place.
        /// </summary>
        private void LogConnection()
        {
            //- version
            CyveZo.Fuse.Support.Logger.LogData("--" + this._Channel.Side.ToString() + " device connected",false);

            //Use ToString() or CyveZo.Fuse.Support.Logger.LogData will break
            CyveZo.Fuse.Support.Logger.LogData("- Device ID:          " + _ProductProperties.GetProductInfo(CyveZo.Fuse.Common.IdentificationInfo.ModelIdentifier).ToString(), false);
            CyveZo.Fuse.Support.Logger.LogData("- Serial Number:      " + _ProductProperties.GetProductInfo(CyveZo.Fuse.Common.IdentificationInfo.SerialNumber).ToString(), false);
            CyveZo.Fuse.Support.Logger.LogData("- Private Label:      " + _ProductProperties.GetProductInfo(CyveZo.Fuse.Common.IdentificationInfo.PrivateLabel).ToString(), false);
            CyveZo.Fuse.Support.Logger.LogData("- Options:            " + _ProductProperties.GetProductInfo(CyveZo.Fuse.Common.IdentificationInfo.Options).ToString(), false);
            CyveZo.Fuse.Support.Logger.LogData("- Fitted Side:        " + _ProductProperties.GetProductInfo(CyveZo.Fuse.Common.IdentificationInfo.FittingSide).ToString(), false);
            CyveZo.Fuse.Support.Logger.LogData("- Network Addr:       " + _ProductProperties.GetProductInfo(CyveZo.Fuse.Common.IdentificationInfo.NetworkAddress).ToString(), false);
            CyveZo.Fuse.Support.Logger.LogData("- Other Network Addr: " + _ProductProperties.GetProductInfo(CyveZo.Fuse.Common.IdentificationInfo.OtherNetworkAddress).ToString(), false);
            CyveZo.Fuse.Support.Logger.LogData("- Modify Date:        " + _ProductProperties.GetProductInfo(CyveZo.Fuse.Common.IdentificationInfo.DateCommissioned).ToString(), false);
            CyveZo.Fuse.Support.Logger.LogData("- CDI:                " + _ProductProperties.GetProductInfo(CyveZo.Fuse.Common.IdentificationInfo.CDIId).ToString(), false);
            CyveZo.Fuse.Support.Logger.LogData("- TDI:                " + _ProductProperties.GetProductInfo(CyveZo.Fuse.Common.IdentificationInfo.TDIId).ToString(), false);
        }

        /// <summary>
        /// Returns the PIN code stored in the fitting software data item, or 0 when the storage
        /// layout has no such item or any step throws; the error is handled and not rethrown.
        /// </summary>
        public short ReadPinCode()
        {
            short pinCode = 0;
            try
            {
                if (_HearingInstrument.StorageLayout.LayoutItems.ContainsKey("FittingSoftwareDataItem"))
                {
                    _HearingInstrument.StopRunningProgram(_Channel);//not calling through the RatatoskInstrumentPrograms member since the running program property must NOT be reset
                    CyveZo.Fuse.DeviceAccessLayer.RatatoskInstrumentPrograms.ResetRunningProgramField(_Side);
                    // The item is read over the channel before its PinCode property is fetched by
                    // name through reflection.
                    _HearingInstrument.StorageLayout.LayoutItems["FittingSoftwareDataItem"].Read(_Channel);
                    pinCode = CyveZo.Ratatosk.ReflectionHelper.GetProperty<short>(_HearingInstrument.StorageLayout.LayoutItems["FittingSoftwareDataItem"], "PinCode");
                }
            }
            catch (Exception ex)
            {
                CyveZo.Fuse.Support.ExceptionHandler.HandleException(ex);
            }
            return pinCode;
        }

        /// <summary>
        /// Reads the whole instrument over the channel after stopping its running program; returns
        /// true on success and false after handling any exception, and the device manager's comm
        /// device lock is released either way.
        /// </summary>
        public bool Read()
        {
            try
            {
                CyveZo.Fuse.Support.Logger.LogDebugData("RAT - Reading HIs", false);
                HearingInstrument.StopRunningProgram(_Channel);//not calling through the RatatoskInstrumentPrograms member since the running program property must NOT be reset
                RatatoskInstrumentPrograms.ResetRunningProgramField(_Side);
                HearingInstrument.Read(_Channel);    
                return true;
            }
            catch (Exception ex)
            {
                CyveZo.Fuse.Support.ExceptionHandler.HandleException(ex);
            }
            finally
            {
                DeviceManager.UnlockCommDevice();
            }
            return false;
        }

        /// <summary>
        /// Fills a freshly created instrument object with programs so its design CDI image covers
        /// every preset: free normal and auto presets each get a sound processing program, and
        /// every other supported type except Invalid gets one auxiliary program; returns null after
        /// handling any error.
        /// </summary>
        private System.Xml.Linq.XElement BuildCDIImageFromDatabase(Ratatosk.Product.HearingInstrument hiCDI)
        {
            System.Xml.Linq.XElement CoreDriverImageXElement = null;

            try 
            {
                if (hiCDI != null && this._HearingInstrument != null)
                {
                    int cnt = 0;
                    // The free count is read once before each loop, so creating programs inside it
                    // does not change how many are made; e.g. 3 free normal presets give exactly 3
                    // new programs.
                    cnt = hiCDI.Programs.GetNumberOfFreePresetsOfPresetType(PresetType.NormalPreset);
                    for (int i = 0; i < cnt; i++)
                    {
                        CyveZo.Ratatosk.Product.HearingInstrumentProgram prog1 = hiCDI.Programs.CreateProgram(CyveZo.Ratatosk.Product.ProgramType.SoundProcessing);
                        prog1.PresetType = CyveZo.Ratatosk.Product.PresetType.NormalPreset;
                    }

                    cnt = hiCDI.Programs.GetNumberOfFreePresetsOfPresetType(PresetType.AutoPreset);
                    for (int i = 0; i < cnt; i++)
                    {
                        CyveZo.Ratatosk.Product.HearingInstrumentProgram prog1 = hiCDI.Programs.CreateProgram(CyveZo.Ratatosk.Product.ProgramType.SoundProcessing);
                        prog1.PresetType = CyveZo.Ratatosk.Product.PresetType.AutoPreset;
                    }
                    foreach (CyveZo.Ratatosk.Product.ProgramType programType in hiCDI.SupportedProgramTypes)
                    {
                        if (programType != CyveZo.Ratatosk.Product.ProgramType.Invalid && programType != CyveZo.Ratatosk.Product.ProgramType.SoundProcessing)
                        {
                            hiCDI.Programs.CreateProgram(programType).PresetType = CyveZo.Ratatosk.Product.PresetType.Auxiliary;
                        }
                    }

                    // Builds the image from the filled instrument with no template element, for
                    // the design CDI scenario.
                    CoreDriverImageXElement = CyveZo.Ratatosk.Production.StorageLayoutDeviceImageBuilder.BuildDeviceImage(hiCDI, CyveZo.Ratatosk.Helpers.Scenario.DesignCdi, null);
                }

                else
                {
                    throw new Exception("The Hearing Instrument Object should not be null");
                }
            }
            catch (Exception ex)
            {
                CoreDriverImageXElement = null;
                CyveZo.Fuse.Support.ExceptionHandler.HandleException(ex);
            }

            return CoreDriverImageXElement;

        
        }

        /// <summary>
        /// Creates a new instrument object for the given Guid and builds its CDI image; an empty
        /// Guid or any handled error gives null.
        /// </summary>
        private System.Xml.Linq.XElement BuildCDIImageFromDatabase(Guid InstrumentGuid)
        {
            try
            {
                if (!InstrumentGuid.Equals(System.Guid.Empty))
                {
                    return BuildCDIImageFromDatabase(CyveZo.Ratatosk.Configuration.CreateInstance<CyveZo.Ratatosk.Product.HearingInstrument>(InstrumentGuid));
                }

               
            }
            catch (Exception ex)
            {
                CyveZo.Fuse.Support.ExceptionHandler.HandleException(ex);
            }

            return null;

        }

        /// <summary>
        /// Same as the Guid overload but keyed by driver id; a null or empty id gives null without
        /// creating anything.
        /// </summary>
        private System.Xml.Linq.XElement BuildCDIImageFromDatabase(string instrumentDriverID)
        {
            if (!String.IsNullOrEmpty(instrumentDriverID))
            {
                try
                {
                    return BuildCDIImageFromDatabase(CyveZo.Ratatosk.Configuration.CreateInstance<CyveZo.Ratatosk.Product.HearingInstrument>(instrumentDriverID));

                }
                catch (Exception ex)
                {
                    CyveZo.Fuse.Support.ExceptionHandler.HandleException(ex);
                }
            }
            return null;
        }


        /// <summary>
        /// Finds the CDI template for a driver: if the configured CDIPath folder holds a file named
        /// after the driver id it is loaded, otherwise the image is built from the database; e.g.
        /// CDIPath P and id D look for P\D.xml. An empty id or any handled error gives null.
        /// </summary>
        private System.Xml.Linq.XElement GetCDIRootElement(string instrumentDriverID)
        {
            System.Xml.Linq.XElement cdiRootXElement = null;

            try
            {
                if (!string.IsNullOrEmpty(instrumentDriverID))
                {
                    string fileName = string.Format("{0}\\{1}.xml", CyveZo.Fuse.Config.ConfigMan.Instance.GetAppPreference("CDIPath"), instrumentDriverID);
                    if (!string.IsNullOrEmpty(fileName))
                    {
                        FileInfo cdiFile = new FileInfo(fileName);
                        if (cdiFile == null)
                        {
                            throw new Exception("Unable to Create FileIfor for the CDI file" + fileName);
                        }
                        else
                        {

                            if (cdiFile.Exists)
                            {
                                cdiRootXElement = System.Xml.Linq.XElement.Load(fileName);
                            }
                            else
                            {
                                cdiRootXElement = this.BuildCDIImageFromDatabase(instrumentDriverID);
                            }
                        }
                    }
                }
            }

            catch (Exception ex)
            {
                cdiRootXElement = null;
                CyveZo.Fuse.Support.ExceptionHandler.HandleException(ex);
            }

           return cdiRootXElement;        
        }

        /// <summary>
        /// Saves the instrument's current state as a device image to fdiFileName, using the CDI
        /// root from GetCDIRootElement as the template for the CtcFromInstrument scenario; returns
        /// false after handling the error when the template or image cannot be built or saving
        /// throws.
        /// </summary>
        public bool WriteToFile(string fdiFileName, string instrumentDriverID, string deviceModelNameFromProduct)
        {
            System.Xml.Linq.XElement cdiRootXElement = null;
            System.Xml.Linq.XElement deviceImageXElement = null;

            bool status = true;

            try
            {
                cdiRootXElement = this.GetCDIRootElement(instrumentDriverID);
                if (cdiRootXElement != null)
                {
                    deviceImageXElement = CyveZo.Ratatosk.Production.StorageLayoutDeviceImageBuilder.BuildDeviceImage(this._HearingInstrument, CyveZo.Ratatosk.Helpers.Scenario.CtcFromInstrument, cdiRootXElement);
                    if (deviceImageXElement != null)
                    {
                        deviceImageXElement.Save(fdiFileName);
                    }
                    else
                    {
                        throw new Exception("Unable to Create the FDI  Image Xelement- Please Verify");
                    }
                   
                }
                else
                {
                    throw new Exception("Unable to Create the Algo Device Image Xelement- Please Verify");
                }
               
            }
            catch (Exception ex)
            {
                CyveZo.Fuse.Support.ExceptionHandler.HandleException(ex);
                status = false;

            }
            finally
            {
                cdiRootXElement = null;
                deviceImageXElement = null;
            }

            return status;
        }

        /// <summary>
        /// Looks only at the instrument-level command table, not at any program's commands.
        /// </summary>
        public bool DoesCommandExistOnHI(string CommandName)
        {
            return HearingInstrument.Commands.ContainsKey(CommandName);
        }

        /// <summary>
        /// Read and Write pass the channel and storage layout to the handler, while the GetData and
        /// SetData methods below pass only the storage layout.
        /// </summary>
        public void ReadInfoSpaceLayoutItem()
        {
            FittingSoftwareInfoSpaceHandler.ReadLayoutItem(this._Channel, this._HearingInstrument.StorageLayout);
        }

        /// <summary>
        /// The Algo variants use FittingSoftwareDataItemInfoSpaceHandler and the others
        /// FittingSoftwareInfoSpaceHandler; both act on the same storage layout.
        /// </summary>
        public void ReadAlgoInfoSpaceLayoutItem()
        {
            FittingSoftwareDataItemInfoSpaceHandler.ReadLayoutItem(this._Channel, this._HearingInstrument.StorageLayout);
        }

        public void WriteInfoSpaceLayoutItem()
        {
            FittingSoftwareInfoSpaceHandler.WriteLayoutItem(this._Channel, this._HearingInstrument.StorageLayout);
        }

        /// <summary>
        /// Passes the caller's bytes straight through, with the channel and layout, to the
        /// handler's optimized write.
        /// </summary>
        public void WriteInfoSpaceLayoutItemOptimized(byte[] data)
        {
            FittingSoftwareInfoSpaceHandler.WriteLayoutItemOptimized(this._Channel, this._HearingInstrument.StorageLayout, data);
        }

        public byte[] GetAlgoInfoSpaceData()
        {
            return  FittingSoftwareDataItemInfoSpaceHandler.GetData(this._HearingInstrument.StorageLayout);
        }

        public void SetAlgoInfoSpaceData(byte[] data)
        {
             FittingSoftwareDataItemInfoSpaceHandler.SetData(this._HearingInstrument.StorageLayout, data);
        }

        public void WriteAlgoInfoSpaceLayoutItem()
        {
            FittingSoftwareDataItemInfoSpaceHandler.WriteLayoutItem(this._Channel, this._HearingInstrument.StorageLayout);
        }

        public byte[] GetInfoSpaceData()
        {
            return FittingSoftwareInfoSpaceHandler.GetData(this._HearingInstrument.StorageLayout);
        }

        public void SetInfoSpaceData(byte[] data)
        {
            FittingSoftwareInfoSpaceHandler.SetData(this._HearingInstrument.StorageLayout, data);
        }

        /// <summary>
        /// Sets the other network address to 0 on the identification item held in the storage
        /// layout; nothing is written over the channel here.
        /// </summary>
        public void ResetOtherNetworkAddress()
        {
            HearingInstrument.StorageLayout.ProductIdentificationItem.OtherNetworkAddress = new CyveZo.Ratatosk.NetworkAddress(0);
        }

        /// <summary>
        /// Polled while a calibration started by CalibrateDFS runs; the command is run on the given
        /// program with the instrument passed along.
        /// </summary>
        public object GetDFSInitializationProgress(IRatatoskProgram dfsProgram)
        {
            return dfsProgram.ExecuteCommand("DfsInitialization.InitializationProgress", HearingInstrument);
        }


        /// <summary>
        /// Writes raw DFS data into the cached DFS program, converting its format to match the
        /// device model first, and with online set commits it to the instrument; null or empty data
        /// does nothing.
        /// </summary>
        public void SetDFSData(string rawData, bool online)
        {
            if (rawData != null && rawData.Length > 0)
            {
                IRatatoskProgram dfsProgram = CreateProgram(CyveZo.Ratatosk.Product.ProgramType.DfsInitialization);
                string deviceModel = this._ProductProperties.GetProductInfo(CyveZo.Fuse.Common.IdentificationInfo.ModelIdentifier).ToString();

                // Lengths are compared with 1266: shorter data on a device where
                // IsOldPalpatineSydneyDevice is false goes through ConvertToCurrentDFSRawData,
                // data of exactly 1266 on a device where it is true goes through
                // ConvertCurrentDFSRawDataToOldPalpatineRawData, and e.g. 1300 characters on
                // either kind pass unchanged.
                if (rawData.Length < 1266 && !RatatoskUtilities.IsOldPalpatineSydneyDevice(deviceModel))
                {
                    rawData = RatatoskUtilities.ConvertToCurrentDFSRawData(rawData);
                }
                else if (rawData.Length == 1266 && RatatoskUtilities.IsOldPalpatineSydneyDevice(deviceModel))
                {
                    rawData = RatatoskUtilities.ConvertCurrentDFSRawDataToOldPalpatineRawData(rawData);
                }

                // Stores the data in the program offline; only the commit below sends it to the
                // instrument.
                dfsProgram.ExecuteCommandOffline("DfsInitialization.SetInitializationData", rawData);

                if (online)
                {
                    try
                    {
                        // Synchronization for this side is blocked while the DFS data is committed
                        // and unblocked in the finally block even if the commit throws; the
                        // exception itself is not caught here.
                        CyveZo.Fuse.DeviceAccessLayer.RatatoskInstrumentPrograms.BlockSynchronization(_Side);
                        //Write DFS
                        dfsProgram.ExecuteCommand("DfsInitialization.CommitDfsInit", HearingInstrument);
                    }
                    finally
                    {
                        CyveZo.Fuse.DeviceAccessLayer.RatatoskInstrumentPrograms.UnblockSynchronization(_Side);
                    }
                }
            }
        }

        /// <summary>
        /// Configures the cached DFS program with the calibration parameters, starts it and starts
        /// initialization, then returns it so the caller can poll progress and fetch the result
        /// with the other DFS methods.
        /// </summary>
        public IRatatoskProgram CalibrateDFS(double length, double intensity, string type, bool autoLevelEnabled, bool logIsEnabled, string logFileName)
        {
            IRatatoskProgram dfsProgram = CreateProgram(CyveZo.Ratatosk.Product.ProgramType.DfsInitialization);
            dfsProgram.GetPropertyObject("DfsInitialization.NoiseAmplitude").Set(intensity);
            dfsProgram.GetPropertyObject("DfsInitialization.NoiseDuration").Set(length);
            dfsProgram.GetPropertyObject("DfsInitialization.DfsType").Set(type);
            dfsProgram.GetPropertyObject("DfsInitialization.AutoLevelEnabled").Set(autoLevelEnabled); 
            //twisted names but left it as is to avoid confusion with algo developers and Ratatosk
            dfsProgram.GetPropertyObject("InternalDfsInitialization.LoggingEnabled").Set(logIsEnabled); 
            dfsProgram.GetPropertyObject("InternalDfsInitialization.LogFileName").Set(logFileName); 

            dfsProgram.Start();
            dfsProgram.ExecuteCommand("DfsInitialization.StartInitialization");
            return dfsProgram;
        }

        public string GetRawDFSData(IRatatoskProgram dfsProgram)
        {
            string dfsData = string.Empty;
            if (dfsProgram != null)
            {
                object data = dfsProgram.ExecuteCommand("DfsInitialization.GetInitializationData");

                // A null command result yields an empty string, as does a null program above.
                dfsData = (data != null) ? data.ToString() : string.Empty;
            }
            return dfsData;
        }
        public string GetDFSLogData(IRatatoskProgram dfsProgram)
        {
            return dfsProgram.ExecuteCommand("DfsInitialization.LogString").ToString();
        }

        public string GetDFSLogFileName(IRatatoskProgram dfsProgram)
        {
            return dfsProgram.ExecuteCommand("InternalDfsInitialization.LogFileName").ToString();
        }
        /// <summary>
        /// Every call returns the same cached DFS program, while CreateInSituProgram and
        /// CreateProgram return a new object each time.
        /// </summary>
        public IRatatoskProgram CreateDFSProgram()
        {
            return CreateProgram(CyveZo.Ratatosk.Product.ProgramType.DfsInitialization);
        }

        public IRatatoskProgram CreateInSituProgram()
        {
            return CreateProgram(CyveZo.Ratatosk.Product.ProgramType.InSituAudiometry);
        }

        public IRatatoskProgram CreateProgram()
        {
            return CreateProgram(CyveZo.Ratatosk.Product.ProgramType.SoundProcessing);
        }


        /// <summary>
        /// Only DfsInitialization programs are cached; if the field is null, as after Dispose, a
        /// new DFS program is built and cached here.
        /// </summary>
        private IRatatoskProgram CreateProgram(CyveZo.Ratatosk.Product.ProgramType type)
        {
            IRatatoskProgram Program = null;
            if (type == CyveZo.Ratatosk.Product.ProgramType.DfsInitialization)
            {
                if (_DfsProgram == null)
                {
                    _DfsProgram = new RatatoskProgram(this, type);
                }
                Program = _DfsProgram;
            }
            else
            {

                Program = new RatatoskProgram(this, type);
            }
            return Program;
        }

        /// <summary>
        /// Reports the cached count for Normal or Accessory mode; any other mode gives 0.
        /// </summary>
        public int GetActiveSlotCount(ProgramPresetMode PresetMode)
        {
            switch (PresetMode)
            {
                case ProgramPresetMode.Normal:
                    return _PersistedNormalProgramCount;
                case ProgramPresetMode.Accessory:
                    return _PersistedAcessoryProgramCount;
                default:
                    break;
            }
            return 0;
        }

        /// <summary>
        /// Counts programs whose CanReadProgram is true among preset programs and among auto
        /// programs; with no instrument, or one that is not connected, the previous counts are
        /// kept.
        /// </summary>
        public void ReadProgrammedSlotCount()
        {
            if (this.HearingInstrument != null)
            {
                if (HearingInstrument.IsConnected)
                {
                    _PersistedNormalProgramCount = HearingInstrument.ProgramsForPreset.Count(p => p.CanReadProgram);
                    _PersistedAcessoryProgramCount = HearingInstrument.AutoPrograms.Count(p => p.CanReadProgram);
                }
            }
        }

        /// <summary>
        /// Keeps only auto-preset programs whose preset number is 4; ToList snapshots the matches
        /// so removing them does not change the sequence being enumerated.
        /// </summary>
        private void RemoveExtraAccessoryPrograms()
        {
            HearingInstrument.Programs.Where(p => (p.PresetType == CyveZo.Ratatosk.Product.PresetType.AutoPreset) && (p.PresetNumber != 4)).ToList().ForEach(p => HearingInstrument.Programs.RemoveProgram(p));
        }

        /// <summary>
        /// Accessory mode drops auto presets by preset number and ignores reference; every other
        /// mode removes programs of the matching preset type that do not back one of the reference
        /// programs.
        /// </summary>
        public void RemoveExtraPrograms(ProgramPresetMode type, IEnumerable<IRatatoskProgram> reference)
        {
            if (type == ProgramPresetMode.Accessory)
            {
                RemoveExtraAccessoryPrograms();
            }
            else
            {
                // Every reference item must be a RatatoskProgram, since Cast throws
                // InvalidCastException otherwise.
                IEnumerable<CyveZo.Ratatosk.Product.HearingInstrumentProgram> referencePrograms = reference.Cast<RatatoskProgram>().Select(rp => rp.Program);
                // Normal maps to NormalPreset and any other non-accessory mode to Auxiliary.
                CyveZo.Ratatosk.Product.PresetType preset = (type == ProgramPresetMode.Accessory) ? CyveZo.Ratatosk.Product.PresetType.AutoPreset : (type == ProgramPresetMode.Normal) ? CyveZo.Ratatosk.Product.PresetType.NormalPreset : CyveZo.Ratatosk.Product.PresetType.Auxiliary;
                HearingInstrument.Programs.Where(p => (p.PresetType == preset) && !referencePrograms.Contains(p)).ToList().ForEach(p => HearingInstrument.Programs.RemoveProgram(p));
            }
        }


        /// <summary>
        /// Both property calls delegate to the RatatoskInstrumentProperties built in the
        /// constructor over the same instrument.
        /// </summary>
        public IRatatoskProperty GetPropertyObject(string PropertyID)
        {
                IRatatoskProperty property = _InstrumentProperties.GetPropertyObject(PropertyID);
                return property;
            
        }

        public bool DoesPropertyExistOnHI(string PropertyID)
        {
            return _InstrumentProperties.DoesPropertyExistOnHI(PropertyID);
        }

        /// <summary>
        /// SaveIdentificationData is the method here that writes _ProductProperties to the
        /// instrument.
        /// </summary>
        public void SetIdentificationField(CyveZo.Fuse.Common.IdentificationInfo Item, object Value)
        {
            _ProductProperties.SetProductInfo(Item, Value);
        }

        public object GetIdentificationField(CyveZo.Fuse.Common.IdentificationInfo Item)
        {
            return _ProductProperties.GetProductInfo(Item);
        }
        

        /// <summary>
        /// Always fetches the comm device and creates a new channel, replacing _CommDevice and
        /// _Channel, then writes the identification data; the device monitor is not rebuilt, a null
        /// channel returns ChannelNotCreated, and a write exception is dropped without handling and
        /// reported as WriteFailed.
        /// </summary>
        public CyveZo.Fuse.Common.CommunicationStatusMessage SaveIdentificationData()
        {
            _CommDevice = DeviceManager.GetCommunicationDevice();
            _Channel = CreateChannel(_CommDevice, _Side);
            if (_Channel == null)
            {
                return CyveZo.Fuse.Common.CommunicationStatusMessage.ChannelNotCreated;
            }

            try
            {
                _ProductProperties.Write(_Channel);
            }
            catch (Exception)
            {
                return CyveZo.Fuse.Common.CommunicationStatusMessage.WriteFailed;
            }
            return CyveZo.Fuse.Common.CommunicationStatusMessage.Success;
        }

        /// <summary>
        /// Starts polling only if SetupChannel has created a monitor; the intervals are the
        /// Constants values 500 and 5000 and the device manager's signal strength detection rate.
        /// </summary>
        public void StartCommunicationMonitoring()
        {
            if (_DeviceMonitor != null)
            {

                short connectionPollInterval = Constants.ConnectionPollInterval;
                short batteryPollInterval = Constants.BatteryPollInterval;
                short signalStrengthDetectionRate = DeviceManager.WirelessStrengthDetectionRate;
                _DeviceMonitor.Start(connectionPollInterval, batteryPollInterval, signalStrengthDetectionRate);
            }
        }

        public void StopCommunicationMonitoring()
        {
            if (_DeviceMonitor != null)
            {
                _DeviceMonitor.Stop();
            }
        }

        /// <summary>
        /// Each pause and resume call is a no-op when no monitor exists, e.g. before the first
        /// Connect or after Dispose.
        /// </summary>
        public void PauseCommunicationMonitoring()
        {
            if (_DeviceMonitor != null)
            {
                _DeviceMonitor.PauseConnectionMonitoring();
            }
        }

        public void ResumeCommunicationMonitoring()
        {
            if (_DeviceMonitor != null)
            {
                _DeviceMonitor.ResumeConnectionMonitoring();
            }
        }
        public void PauseBatteryMonitoring()
        {
            if (_DeviceMonitor != null)
            {
                _DeviceMonitor.PauseBatteryMonitoring();
            }
        }

        public void ResumeBatteryMonitoring()
        {
            if (_DeviceMonitor != null)
            {
                _DeviceMonitor.ResumeBatteryMonitoring();
            }
        }


        /// <summary>
        /// The instrument's DoNotBootFlag layout item, a 16-bit value, read from the instrument.
        /// </summary>
        private short ReadDoNotBootFlag()
        {
            LayoutItem doNotBootFlag = _HearingInstrument.StorageLayout.LayoutItems["DoNotBootFlag"];
            doNotBootFlag.Read(_Channel);
            return doNotBootFlag.GetInt16(0);
        }

        /// <summary>
        /// Sets the value at offset 0 in the item and then writes the item over the channel,
        /// mirroring ReadDoNotBootFlag.
        /// </summary>
        private void WriteDoNotBootFlag(short value)
        {
            LayoutItem doNotBootFlag = _HearingInstrument.StorageLayout.LayoutItems["DoNotBootFlag"];
            doNotBootFlag.SetData(0, value);
            doNotBootFlag.Write(_Channel);
        }

        /// <summary>
        /// Reads the boot flag and, when the stored value is not below 8, treats it as corrupt: it
        /// writes 4 back to the instrument and returns that instead.
        /// </summary>
        public CyveZo.Fuse.Common.FuseDoNotBootFlag GetDoNotBootFlag()
        {
            // The ushort cast turns negative stored values into large ones, e.g. -1 becomes
            // 0xFFFF, so they also fall into the corrupt branch.
            ushort DoNotBootFlagValue = (ushort)ReadDoNotBootFlag();
            
            if (DoNotBootFlagValue >= 0x8)
            {
                DoNotBootFlagValue = 4;
                CyveZo.Fuse.Support.Logger.LogDebugData("RAT - Setting CORRUPTED DoNotBootFlag " + _Channel.Side.ToString() + " to " + DoNotBootFlagValue.ToString(), false); 
                WriteDoNotBootFlag((short)DoNotBootFlagValue);
            }

            return (CyveZo.Fuse.Common.FuseDoNotBootFlag) ((short) DoNotBootFlagValue);
        }

        /// <summary>
        /// Adds flag to the instrument's boot flag bits by read-modify-write: e.g. stored 0x1 with
        /// flag 0x2 writes and returns 0x3, while a flag whose bits are all set already returns the
        /// stored value with no write. Passing BootOk skips the read and writes BootOk itself.
        /// </summary>
        public CyveZo.Fuse.Common.FuseDoNotBootFlag SetDoNotBootFlag(CyveZo.Fuse.Common.FuseDoNotBootFlag flag)
        {
            CyveZo.Fuse.Common.FuseDoNotBootFlag newFlag = CyveZo.Fuse.Common.FuseDoNotBootFlag.BootOk;

            try
            {
                CyveZo.Fuse.Support.Logger.LogTimeStudyStart("SetDoNotBootFlag");

                if (flag != CyveZo.Fuse.Common.FuseDoNotBootFlag.BootOk)
                {
                    ushort DoNotBootFlagValue = (ushort)ReadDoNotBootFlag();

                    newFlag = (CyveZo.Fuse.Common.FuseDoNotBootFlag)DoNotBootFlagValue;

                    // This early return still runs the finally block, so the time study is always
                    // closed.
                    if ((newFlag & flag) == flag)
                        return newFlag;

                    newFlag = newFlag | flag;
                }

                CyveZo.Fuse.Support.Logger.LogDebugData("RAT - Setting DoNotBootFlag " + _Channel.Side.ToString() + " to " + ((short)newFlag).ToString(), false);
                WriteDoNotBootFlag((short)newFlag);
            }
            finally
            {
                CyveZo.Fuse.Support.Logger.LogTimeStudyEnd("SetDoNotBootFlag", "SetDoNotBootFlag Time:");
            }
            return newFlag;
        }

        /// <summary>
        /// Clears flag's bits from the instrument's boot flag: e.g. stored 0x3 with flag 0x2 writes
        /// and returns 0x1. If not all of flag's bits are set, the stored value is returned with no
        /// write; BootOk skips the read and writes BootOk.
        /// </summary>
        public CyveZo.Fuse.Common.FuseDoNotBootFlag ResetDoNotBootFlag(CyveZo.Fuse.Common.FuseDoNotBootFlag flag)
        {
            CyveZo.Fuse.Common.FuseDoNotBootFlag newFlag = CyveZo.Fuse.Common.FuseDoNotBootFlag.BootOk;
            try
            {
                CyveZo.Fuse.Support.Logger.LogTimeStudyStart("ResetDoNotBootFlag");
                if (flag != CyveZo.Fuse.Common.FuseDoNotBootFlag.BootOk)
                {

                    ushort DoNotBootFlagValue = (ushort)ReadDoNotBootFlag();

                    newFlag = (CyveZo.Fuse.Common.FuseDoNotBootFlag)DoNotBootFlagValue;

                    if ((newFlag & flag) != flag)
                        return newFlag;

                    newFlag &= (~flag);
                }

                CyveZo.Fuse.Support.Logger.LogDebugData("RAT - Setting DoNotBootFlag " + _Channel.Side.ToString() + " to " + ((short)newFlag).ToString(), false);
                WriteDoNotBootFlag((short)newFlag);
            }
            finally
            {
                CyveZo.Fuse.Support.Logger.LogTimeStudyEnd("ResetDoNotBootFlag", "ResetDoNotBootFlag Time:");
            }
            return newFlag;
        }

        /// <summary>
        /// Runs the reset command on the cached DFS program against the instrument.
        /// </summary>
        public void ClearDFS()
        {
            IRatatoskProgram dfsProgram = CreateProgram(CyveZo.Ratatosk.Product.ProgramType.DfsInitialization);
            if (dfsProgram != null)
                dfsProgram.ExecuteCommand("DfsInitialization.ResetInitData", HearingInstrument);
        }


        /// <summary>
        /// Both commands go through ExecuteCommand, so a missing command or a failure is handled
        /// there; the reset in RAM runs before the commit to nonvolatile memory.
        /// </summary>
        public void ResetADL()
        {
            ExecuteCommand("DataLogging.ResetDataInRam", null);
            ExecuteCommand("DataLogging.CommitToNvram", null);
        }


        public bool IsFreshInstrument()
        {
            return _ProductProperties.IsFreshInstrument();
        }

        /// <summary>
        /// Tears down the monitor, clears this side's running program field, deletes the cached DFS
        /// program and drops the channel, program collection and instrument; methods that use
        /// HearingInstrument or _HearingInstrument without a null check cannot be used afterwards.
        /// </summary>
        public void Dispose()
        {
            RemoveDeviceMonitoring();
            CyveZo.Fuse.DeviceAccessLayer.RatatoskInstrumentPrograms.ResetRunningProgramField(_Side);
            _Channel = null;

            if (_DfsProgram != null)
            {
                _DfsProgram.Delete();
                _DfsProgram = null;
            }

            if (_InstrumentPrograms != null)
            {
                _InstrumentPrograms = null;
            }
            if (HearingInstrument != null)
            {
                HearingInstrument = null;
            }
        }

        /// <summary>
        /// Runs the telecoil DFS update only when the cached DFS program offers that command;
        /// otherwise nothing happens.
        /// </summary>
        public void UpdateTelDFSData()
        {
            IRatatoskProgram dfsProgram = CreateProgram(CyveZo.Ratatosk.Product.ProgramType.DfsInitialization);

            if (dfsProgram != null && dfsProgram.DoesCommandExistOnProgram("DfsInitialization.UpdateTelecoilDfsData"))
                dfsProgram.ExecuteCommand("DfsInitialization.UpdateTelecoilDfsData", HearingInstrument);
        }

        /// <summary>
        /// Reads the flag from the instrument's current program; a missing instrument, program or
        /// property gives false.
        /// </summary>
        private bool IsAutoPhonePresetEnabled()
        {

            bool isAutoPhonePresetEnabled = false;
            if (HearingInstrument != null)
            {
                CyveZo.Ratatosk.Product.HearingInstrumentProgram dfsProgram = HearingInstrument.Program;
                if ((dfsProgram != null) && dfsProgram.Properties.ContainsKey("Os.IsAutoPhonePresetEnabled"))
                {
                    isAutoPhonePresetEnabled = (bool)dfsProgram.Properties["Os.IsAutoPhonePresetEnabled"].Value;
                }
            }
            return isAutoPhonePresetEnabled;
          
        }

        /// <summary>
        /// Any WirelessMode value other than DISABLED, in any letter case, counts as enabled; e.g.
        /// Disabled is off and any other text is on, while a missing property gives false.
        /// </summary>
        private bool IsWirelessEnabled()
        {

            bool isWirelessEnabled = false;
            if (HearingInstrument != null)
            {
                CyveZo.Ratatosk.Product.HearingInstrumentProgram dfsProgram = HearingInstrument.Program;

                if ((dfsProgram != null) && dfsProgram.Properties.ContainsKey("Os.WirelessMode"))
                {
                    //string comparison is case sensitive by default
                    if ((dfsProgram.Properties["Os.WirelessMode"].Value).ToString().ToUpperInvariant() != "DISABLED")
                    {
                        isWirelessEnabled = true;
                    }
                }
            }
            return isWirelessEnabled;
        }

        /// <summary>
        /// Writes the blackboard properties only when the flag would change: enabling sets the flag
        /// and its sense port to Port5, disabling clears only the flag and leaves the sense port as
        /// it was.
        /// </summary>
        public void UpdateAnalogVCOsParams(bool EnableAVC)
        {
            if (HearingInstrument != null)
            {
                CyveZo.Ratatosk.Product.HearingInstrumentProgram dfsProgram = HearingInstrument.Program;
                if ((dfsProgram != null) && dfsProgram.Blackboard.Properties.ContainsKey("Os.IsAnalogVolumeControlEnabled"))
                {
                    bool existingValue = (bool)dfsProgram.Blackboard.Properties["Os.IsAnalogVolumeControlEnabled"].Value;
                    if (EnableAVC)
                    {
                        if (!existingValue)
                        {
                            dfsProgram.Blackboard.Properties["Os.IsAnalogVolumeControlEnabled"].Value = true;
                            dfsProgram.Blackboard.Properties["Os.AnalogVolumeControlSensePort"].Value = "Port5";
                        }
                    }
                    else
                    {
                        if (existingValue == true)
                        {
                            dfsProgram.Blackboard.Properties["Os.IsAnalogVolumeControlEnabled"].Value = false;
                        }
                    }


                }


            }

        }

        /// <summary>
        /// Forces the short-press volume threshold on the current program's blackboard to its
        /// minimum value, writing only when the two differ.
        /// </summary>
        public void UpdateVCButtonThresoldOsParams()
        {
            if (HearingInstrument != null)
            {
                CyveZo.Ratatosk.Product.HearingInstrumentProgram dfsProgram = HearingInstrument.Program;
                if ((dfsProgram != null) && dfsProgram.Blackboard.Properties.ContainsKey("Os.VolumeUpDownShortThreshold"))
                {
                    if (dfsProgram.Blackboard.Properties["Os.VolumeUpDownShortThreshold"].MinimumValue != dfsProgram.Blackboard.Properties["Os.VolumeUpDownShortThreshold"].Value)
                    {
                        dfsProgram.Blackboard.Properties["Os.VolumeUpDownShortThreshold"].Value = dfsProgram.Blackboard.Properties["Os.VolumeUpDownShortThreshold"].MinimumValue;
                    }
                }

            }

        }

        /// <summary>
        /// Maps each allowed BandsplitLevel value, in order, to the cutoff frequency at the same
        /// index in the blackboard array: e.g. allowed values A, B and array [1000, 2000] give A to
        /// 1000 and B to 2000. Returns an empty dictionary, never null, when anything is missing,
        /// the value is not an int array, or the counts differ.
        /// </summary>
        public Dictionary<string, int> GetBandSplitCutOffFrequencies()
        {
            Dictionary<string, int> bandsplitCutoff = new Dictionary<string, int>();
            if( HearingInstrument != null)
            {
                // Uses the first sound processing program, not HearingInstrument.Program as the
                // methods above do.
                CyveZo.Ratatosk.Product.HearingInstrumentProgram dfsProgram = this.HearingInstrument.Programs.FirstOrDefault(p => p.ProgramType == ProgramType.SoundProcessing);
                CyveZo.Ratatosk.Product.BlackboardProperty bandSplitCutofffreq;

                if (dfsProgram != null && dfsProgram.Blackboard.Properties.TryGetValue("Directionality.BandSplitCutOffFrequency", out bandSplitCutofffreq))
                {
                    object bandSplitCutOffValuesRaw = bandSplitCutofffreq.Value;
                    CyveZo.Ratatosk.Product.HearingInstrumentProperty bandsplitLevel;
                    // The type test compares the runtime type name with System.Int32[], so only a
                    // plain int array is accepted.
                    if (bandSplitCutOffValuesRaw != null && (dfsProgram.Properties.TryGetValue("Directionality.BandsplitLevel", out bandsplitLevel)) && bandSplitCutOffValuesRaw.GetType().ToString() == "System.Int32[]")
                    {
                        int[] bandSplitCutOffValues = (int[])bandSplitCutOffValuesRaw;
                        if (bandSplitCutOffValues.Count() == bandsplitLevel.AllowedValues.Count())
                        {
                            int cnt = 0;
                            foreach (string bsl in bandsplitLevel.AllowedValues)
                            {
                                bandsplitCutoff[bsl] = bandSplitCutOffValues[cnt++];
                            }
                        }
                        else
                        {
                            CyveZo.Fuse.Support.Logger.LogDebugData("RAT - BandsplitLevel enum count does not match blackboard property value count", false);
                        }
                    }
                }
            }
            return bandsplitCutoff;
        }


        /// <summary>
        /// Swaps two programs of the same preset type through RatatoskInstrumentPrograms; null or
        /// non-RatatoskProgram arguments throw, while a missing underlying program, the same
        /// instance twice or differing preset types give false without changing anything.
        /// </summary>
        public bool SwapPrograms(IRatatoskProgram program1, IRatatoskProgram program2)
        {
            RatatoskProgram ratatoskProgram1 = program1 as RatatoskProgram;
            RatatoskProgram ratatoskProgram2 = program2 as RatatoskProgram;

            if ((ratatoskProgram1 == null) || (ratatoskProgram2 == null))
            {
                throw new ArgumentNullException("You must provide two valid RatatoskProgram instances to use this method.");
            }

            if ((ratatoskProgram1.Program == null) || (ratatoskProgram2.Program == null))
            {
                return false;
            }

            if (ratatoskProgram1.Program.InstanceId == ratatoskProgram2.Program.InstanceId)
            {
                return false;
            }

            if (ratatoskProgram1.Program.PresetType != ratatoskProgram2.Program.PresetType)
            {
                return false;
            }

             return _InstrumentPrograms.SwapPrograms(ratatoskProgram1.Program, ratatoskProgram2.Program);
        }


        /// <summary>
        /// Sets each sound processing program's MirrorServicePresetBasedMain.Enable to its
        /// MirrorServicePresetBasedPB.Enable when enabling, or to false when disabling, then sets
        /// Os.IsMirrorServiceEnabled to whether any PB value is true. E.g. PB values true and false
        /// with enable true give Main true and false; with enable false both become false, yet the
        /// instrument flag is true both times.
        /// </summary>
        public void EnableEarToEarSynchronization(bool enableOrDisable)
        {
			try
			{
				if (_HearingInstrument != null)
				{
				    bool isMirrorServiceEnabled = false;
					foreach( CyveZo.Ratatosk.Product.HearingInstrumentProgram hp in _HearingInstrument.Programs)
					{
						 if (hp.ProgramType == CyveZo.Ratatosk.Product.ProgramType.SoundProcessing)
						 {
							 // A program without the MirrorServicePresetBasedPB.Enable property
							 // uses false here.
							 bool yPb = false;
							 if( hp.Properties.ContainsKey("MirrorServicePresetBasedPB.Enable"))
							 {
							   yPb = (bool)hp.Properties["MirrorServicePresetBasedPB.Enable"].Value;
							   if (!isMirrorServiceEnabled)
								  isMirrorServiceEnabled = yPb;
							 }
							 if (hp.Properties.ContainsKey("MirrorServicePresetBasedMain.Enable"))
							 {
								hp.Properties["MirrorServicePresetBasedMain.Enable"].Value = (enableOrDisable==false)?enableOrDisable:yPb;
							 }
						 }
					}
					if( _HearingInstrument.HearingInstrumentProperties.ContainsKey("Os.IsMirrorServiceEnabled"))
					{
						_HearingInstrument.HearingInstrumentProperties["Os.IsMirrorServiceEnabled"].Value = isMirrorServiceEnabled;
					}
				}
			}
			catch (Exception ex)
			{
				CyveZo.Fuse.Support.ExceptionHandler.HandleException(ex);
			}
        }

        /// <summary>
        /// The patient name and accessory calls delegate to GattTableDataItemHandler with this
        /// instrument.
        /// </summary>
        public string GetDevicePatientFirstName()
        {
            return GattTableDataItemHandler.GetDevicePatientFirstName(this._HearingInstrument);
        }
        public void SetDevicePatientFirstName(string PatientFirstName)
        {
            GattTableDataItemHandler.SetDevicePatientFirstName(PatientFirstName, this._HearingInstrument);
        }

        public CyveZo.Fuse.Common.FuseAccessories GetBLEDevices()
        {
            return GattTableDataItemHandler.GetGattBLEDevices(this._Side, this._HearingInstrument);
        }

        //If this data is unbounded, we need to specify count a s well so that the function does not keep 
        //adding the devices without clearing all the previous data which was there in the Database
        public void SetBLEDevices(IEnumerable<Common.FuseAccessory> bLEDevices)
        {
            // Paired accessories are skipped; for each unpaired one, ClearBLEDevice is called for
            // this side with index 0, and an empty sequence changes nothing.
            foreach (FuseAccessory bLEDevice in bLEDevices)
            {
                if (!bLEDevice.IsPaired)
                {
                    GattTableDataItemHandler.ClearBLEDevice(this._Side, 0, this._HearingInstrument);
                }
            }
        }

        /// <summary>
        /// Copies the library's own connection state into the flag reported by IsConnected; with no
        /// instrument the flag is left as is.
        /// </summary>
        public void ResetWirelessConnectionStatus()
        {
            if (this._HearingInstrument != null)
            {
                this._IsConnected = this._HearingInstrument.IsConnected;
            }
        }

        /// <summary>
        /// Treats any instrument whose storage layout has a RadioFirmware item as a BLE device.
        /// </summary>
        public bool IsBLEDevice()
        {
            if (this._HearingInstrument != null && this._HearingInstrument.StorageLayout.LayoutItems.ContainsKey("RadioFirmware"))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Writes the brand only when the new name is non-empty, the Brand property exists with a
        /// non-null value, and that value differs; a property currently holding null is never
        /// written.
        /// </summary>
        public void SetBLEDeviceBrandName(string brandName)
        {
            if (this._HearingInstrument != null && !string.IsNullOrEmpty(brandName) 
                && this._HearingInstrument.HearingInstrumentProperties.ContainsKey("Brand") 
                && this._HearingInstrument.HearingInstrumentProperties["Brand"].Value!= null && this._HearingInstrument.HearingInstrumentProperties["Brand"].Value.ToString() != brandName)
              {
                    this._HearingInstrument.HearingInstrumentProperties["Brand"].Value = brandName;
              }
        }

        /// <summary>
        /// Same conditions as SetBLEDeviceBrandName, applied to the ModelName property.
        /// </summary>
        public void SetBLEDeviceModelName(string modelName)
        {
            if (this._HearingInstrument != null && !string.IsNullOrEmpty(modelName) 
                && this._HearingInstrument.HearingInstrumentProperties.ContainsKey("ModelName")
                && this._HearingInstrument.HearingInstrumentProperties["ModelName"].Value != null && this._HearingInstrument.HearingInstrumentProperties["ModelName"].Value.ToString() != modelName)
            {
                this._HearingInstrument.HearingInstrumentProperties["ModelName"].Value = modelName;
            }
        }

        /// <summary>
        /// Returns null when there is no instrument, no Brand property or a null value; the model
        /// name getter below works the same way.
        /// </summary>
        public string GetBLEDeviceBrandName()
        {
            string result = null;

            if (this._HearingInstrument != null 
                && this._HearingInstrument.HearingInstrumentProperties.ContainsKey("Brand") 
                && this._HearingInstrument.HearingInstrumentProperties["Brand"].Value != null)
            { 
                result = this._HearingInstrument.HearingInstrumentProperties["Brand"].Value.ToString();
            }

            return result;
        }

        public string GetBLEDeviceModelName()
        {
            string result = null;

            if (this._HearingInstrument != null && 
                this._HearingInstrument.HearingInstrumentProperties.ContainsKey("ModelName")
                && this._HearingInstrument.HearingInstrumentProperties["ModelName"].Value != null)
            {
                result = this._HearingInstrument.HearingInstrumentProperties["ModelName"].Value.ToString();
            }

            return result;
        }

        /// <summary>
        /// Looks up the correction curve for the given power level configuration, always asking for
        /// the closed coupler type, in the curve collection on the current program's blackboard;
        /// returns null when the property, a dictionary of curves or a matching key is missing.
        /// </summary>
        public SysCurve Get2ccCorfigCurve(string powerLevelConfigure)
        {
            Dictionary<string, Curve> allCorfigCurves = new Dictionary<string, Curve>();
            SysCurve configForAudioInput = null;

            if (this._HearingInstrument != null)
            {
                if (this._HearingInstrument.Program.Blackboard.Properties.ContainsKey("UIInformation.CorfigConfigurationCorfigCorrectionCurveCollection"))
                {
                    // The as cast yields null when the value is not a Dictionary of string to
                    // Curve, which the checks below treat as having no curves.
                    allCorfigCurves = this._HearingInstrument.Program.Blackboard.Properties["UIInformation.CorfigConfigurationCorfigCorrectionCurveCollection"].Value as Dictionary<string, Curve>;
                    string key = string.Empty;
                    if(allCorfigCurves !=null && allCorfigCurves.Keys != null)
                    {
                        key = GetKeyForCouplerConfig(powerLevelConfigure, CouplerTypes.CouplerClosed, allCorfigCurves.Keys.ToList<string>());
                    }
                    // An unknown configuration gives an empty key and is skipped; a None key is
                    // still looked up and matches only if the collection has an entry with that
                    // name.
                    if (allCorfigCurves != null && !string.IsNullOrEmpty(key))
                    {
                        if (allCorfigCurves.ContainsKey(key))
                        {
                            configForAudioInput = allCorfigCurves[key].ToSysCurve();
                        }
                    }
                }


            }
            return configForAudioInput;
        }

        /// <summary>
        /// Maps a power level configuration and coupler type to a curve key: CouplerClosed picks
        /// the 2cc key and CouplerOpen the 711 key, e.g. HighPowerOpen with CouplerClosed gives HP
        /// 2cc Open. Low power configurations are searched in listKeys, other coupler types give
        /// None, and an unknown configuration gives an empty string.
        /// </summary>
        internal string GetKeyForCouplerConfig(string deviceConfigurationValue, CouplerTypes couplerType, List<string> listKeys)
        {
            string couplerConfig = string.Empty;
            switch (deviceConfigurationValue)
            {
                case "NormalPowerClosed":
                    {
                        switch (couplerType)
                        {
                            case Common.CouplerTypes.CouplerClosed:
                                couplerConfig = CouplerKeys.NP_2cc_Closed; break;
                            case Common.CouplerTypes.CouplerOpen:
                                couplerConfig = CouplerKeys.NP_711_Closed; break;
                            default:
                                couplerConfig = CouplerKeys.None; break;
                        }
                        break;
                    }
                case "NormalPowerOpen":
                    {
                        switch (couplerType)
                        {
                            case Common.CouplerTypes.CouplerClosed:
                                couplerConfig = CouplerKeys.NP_2cc_Open; break;
                            case Common.CouplerTypes.CouplerOpen:
                                couplerConfig = CouplerKeys.NP_711_Open; break;
                            default:
                                couplerConfig = CouplerKeys.None; break;
                        }
                        break;
                    }
                
                case "HighPowerClosed":
                    {
                        switch (couplerType)
                        {
                            case Common.CouplerTypes.CouplerClosed:
                                couplerConfig = CouplerKeys.HP_2cc_Closed; break;
                            case Common.CouplerTypes.CouplerOpen:
                                couplerConfig = CouplerKeys.HP_711_Closed; break;
                            default:
                                couplerConfig = CouplerKeys.None; break;
                        }
                        break;
                    }
                case "HighPowerOpen":
                    {
                        switch (couplerType)
                        {
                            case Common.CouplerTypes.CouplerClosed:
                                couplerConfig = CouplerKeys.HP_2cc_Open; break;
                            case Common.CouplerTypes.CouplerOpen:
                                couplerConfig = CouplerKeys.HP_711_Open; break;
                            default:
                                couplerConfig = CouplerKeys.None; break;
                        }
                        break;
                    }
                case "LowPowerLowNoiseClosed":                
                case "LowPowerLowNoiseOpen":
                    {
                        couplerConfig = GetIllMappedCouplerType(deviceConfigurationValue, couplerType, listKeys);
                        break;
                    }
                default:
                    {
                        break;
                    }
            }
            return couplerConfig;
        }

        /// <summary>
        /// Picks the first key in listKeys that starts with L and contains the suffix for the
        /// configuration and coupler type, e.g. LowPowerLowNoiseClosed with CouplerClosed over keys
        /// NP 2cc Closed and LP 2cc Closed gives LP 2cc Closed. A null or empty list, no match or
        /// an unlisted configuration gives None.
        /// </summary>
        private string GetIllMappedCouplerType(string deviceConfigurationValue, CouplerTypes couplerType, List<String> listKeys = null)
        {
            string couplerConfig = CouplerKeys.None;
            if (listKeys == null || listKeys.Count() == 0)
            {
                return couplerConfig;
            }

            if (deviceConfigurationValue == "LowPowerLowNoiseClosed")
            {
                switch (couplerType)
                {
                    //Closed
                    //2cc                    
                    case Common.CouplerTypes.CouplerClosed:
                        // The search runs twice, once to test for a match and once to take it;
                        // both use the same predicate on the same list, so they find the same key.
                        if (listKeys.Find(key => key.StartsWith("L") && key.Contains(CouplerKeys.Closed_2cc)) != null)
                        {
                            couplerConfig = listKeys.Find(key => key.StartsWith("L") && key.Contains(CouplerKeys.Closed_2cc)).ToString();
                        }
                        break;
                        //711
                    case Common.CouplerTypes.CouplerOpen:
                        if (listKeys.Find(key => key.StartsWith("L") && key.Contains(CouplerKeys.Closed_711)) != null)
                        {
                            couplerConfig = listKeys.Find(key => key.StartsWith("L") && key.Contains(CouplerKeys.Closed_711)).ToString();
                        }
                        break;
                    default:
                        couplerConfig = CouplerKeys.None; break;
                }

            }
            if (deviceConfigurationValue == "LowPowerLowNoiseOpen")
            {
                switch (couplerType)
                {
                    //Open
                    //2cc
                    case Common.CouplerTypes.CouplerClosed:
                        if (listKeys.Find(key => key.StartsWith("L") && key.Contains(CouplerKeys.Open_2cc)) != null)
                        {
                            couplerConfig = listKeys.Find(key => key.StartsWith("L") && key.Contains(CouplerKeys.Open_2cc)).ToString();
                        }
                        break;
                    //711
                    case Common.CouplerTypes.CouplerOpen:
                        if (listKeys.Find(key => key.StartsWith("L") && key.Contains(CouplerKeys.Open_711)) != null)
                        {
                            couplerConfig = listKeys.Find(key => key.StartsWith("L") && key.Contains(CouplerKeys.Open_711)).ToString();
                        }
                        break;
                    default:
                        couplerConfig = CouplerKeys.None; break;
                }
            }
            if (string.IsNullOrEmpty(couplerConfig))
            {
                couplerConfig = CouplerKeys.None;
            }

            return couplerConfig;
        }

        #region Private static Class to keep coupler config type keys
        /// <summary>
        /// Key strings for the curve collection; the first group are full keys, and the last four
        /// are suffixes matched by substring in GetIllMappedCouplerType.
        /// </summary>
        private static class CouplerKeys
        {
            public const string None = "None";
            public const string NP_2cc_Closed = "NP 2cc Closed";
            public const string NP_711_Closed = "NP 711 Closed";
            public const string NP_2cc_Open = "NP 2cc Open";
            public const string NP_711_Open = "NP 711 Open";
            public const string HP_2cc_Closed = "HP 2cc Closed";
            public const string HP_711_Closed = "HP 711 Closed";
            public const string HP_2cc_Open = "HP 2cc Open";
            public const string HP_711_Open = "HP 711 Open";
            public const string Closed_2cc = "2cc Closed";
            public const string Closed_711 = "711 Closed";
            public const string Open_2cc = "2cc Open";
            public const string Open_711 = "711 Open";

        }
        #endregion

        #region IProductSynchronization Members


        /// <summary>
        /// Exposes _SyncLock to IProductSynchronization callers.
        /// </summary>
        public object Lock
        {
            get 
            { 
                return _SyncLock; 
            }
        }


        #endregion 
        
        #region IRatatoskProduct IsBatteryLow
        
        /// <summary>
        /// Delegates to IsLowBattery, which runs the battery command directly and not through
        /// ExecuteCommand, so no side lock is taken, the comm device is not unlocked and exceptions
        /// reach the caller.
        /// </summary>
        public bool IsBatteryLow()
        {
            return IsLowBattery();
        }
        

        #endregion

        #region IRatatoskProduct Execute Command Method

        /// <summary>
        /// Runs an instrument-level command on this side's channel and returns its result, or null
        /// when the command does not exist, the channel is null or execution fails; those failures
        /// are handled here, so a null result cannot be told apart from a command that returns null
        /// itself.
        /// </summary>
        public object ExecuteCommand(string CommandName, params object[] Parameters)
        {
            try
            {
                if (!this._HearingInstrument.Commands.ContainsKey(CommandName))
                    throw new CyveZo.Fuse.Support.DFuseException(string.Format("Failed to execute the command {0}. It does not exist on the hearing Instrument.", CommandName), CyveZo.Fuse.Support.ExceptionSeverity.Intermediate, 0);

                if (this._Channel != null)
                {
                    try
                    {

                        // The mute state is recorded on the program collection before the command
                        // runs, only when the first parameter is a bool; it stays recorded even if
                        // the command then fails.
                        if ("VolumeControl.SetMuteEnable" == (((string)(CommandName))) && ((Parameters.Length > 0) && (Parameters[0] is bool)))
                        {
                            _InstrumentPrograms.Muted = ((bool)(Parameters[0]));
                        }

                        // The per-side lock objects belong to RatatoskInstrumentPrograms, so a
                        // command for one ear is serialized with any other code that takes the
                        // same lock.
                        if (_Channel.Side == CyveZo.Ratatosk.Side.Right)
                        {
                            lock(RatatoskInstrumentPrograms.SyncLockRight)
                            {
                                return _HearingInstrument.Commands[CommandName].Execute(_Channel, Parameters);
                            }

                        }
                        else
                        {
                            lock (RatatoskInstrumentPrograms.SyncLockLeft)
                            {

                                return _HearingInstrument.Commands[CommandName].Execute(_Channel, Parameters);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // Only this command name gets a fallback value; every other failure is
                        // wrapped with the command name and side and passed to the outer catch.
                        if (CommandName == "LowBatHandler.IsBatteryOk")//PSYD Low Bat bug (see 110146, 111058). 
                            return true;//Ignore it - assume battery is Ok. This can also occur in Nike DFS, but we can ignore because InitData is the only command used.
                        throw new CyveZo.Fuse.Support.DFuseException(string.Format("Unable to execute command {0} on hearing instrument - side: {1}.", CommandName, _Channel.Side.ToString()), CyveZo.Fuse.Support.ExceptionSeverity.Intermediate, 0, ex);
                    }
                    finally
                    {
                        // Runs after every attempt that reached the channel, success or failure; a
                        // null channel skips both execution and this unlock.
                        DeviceManager.UnlockCommDevice();
                    }
                }
            }
            catch (Exception ex)
            {
                CyveZo.Fuse.Support.ExceptionHandler.HandleException(ex);
            }


            return null;
        }

        /// <summary>
        /// The instrument answers with a pair of an ok flag and a voltage; low battery means not ok
        /// with a real voltage, while int.MinValue marks a dead battery and is reported as not low.
        /// An instrument without the IsBatteryOk command is reported as not low.
        /// </summary>
        private bool IsLowBattery()
        {
            bool lowBat = false;

            if (this._HearingInstrument.Commands.ContainsKey("LowBatHandler.IsBatteryOk"))
            {

                CyveZo.Ratatosk.Pair<bool, int> result = (CyveZo.Ratatosk.Pair<bool, int>)this._HearingInstrument.Commands["LowBatHandler.IsBatteryOkWithAnswer"].Execute(_Channel);
                bool bOk = result.First;
                int voltage = result.Second;

                if (bOk)
                {
                    lowBat = false; //battery is OK
                }
                else
                {
                    if (voltage != int.MinValue) //valid voltage, battery voltage is too low (but not dead)
                    {
                        lowBat = true;
                    }
                    else //not a valid voltage, battery is dead
                    {
                        lowBat = false; //NOTE - Ratatosk considers dead battery as 'Not Ok'
                    }

                }

            }

            return lowBat;
        }
        #endregion 

        /// <summary>
        /// EarSide RIGHT_EAR maps to the right channel side and every other value to the left.
        /// </summary>
        static internal CyveZo.Ratatosk.Channel CreateChannel(CyveZo.Ratatosk.Communication.CommunicationDevice CommDevice, CyveZo.Fuse.Common.EarSide side)
        {
            return CyveZo.Ratatosk.Channel.CreateChannel(CommDevice, (side == CyveZo.Fuse.Common.EarSide.RIGHT_EAR) ? CyveZo.Ratatosk.Side.Right : CyveZo.Ratatosk.Side.Left);
        }

        /// <summary>
        /// Keeps the existing channel while the comm device id name still matches the device
        /// manager's current id; otherwise it removes the old monitor, fetches the current device,
        /// creates a channel and builds a new monitor. On any error it removes the monitor, clears
        /// the channel and returns DeviceNotConnected.
        /// </summary>
        private CyveZo.Fuse.Common.CommunicationStatusMessage SetupChannel()
        {
            try
            {
                if (_Channel != null && _CommDevice != null && _CommDevice.CommunicationDeviceId.Name == DeviceManager.GetCommunicationDeviceId())
                {
                    return CyveZo.Fuse.Common.CommunicationStatusMessage.Success;
                }

                // The old monitor is detached and disposed before _CommDevice changes, so a new
                // one is always built for the new device.
                RemoveDeviceMonitoring();

                _CommDevice = DeviceManager.GetCommunicationDevice();
                

                _Channel = DeviceAccessLayer.RatatoskProduct.CreateChannel(_CommDevice, _Side);
                if (_Channel == null)
                    throw new Exception("Channel was not created");

                SetupDeviceMonitoring();
            }
            catch (Exception ex)
            {
                CyveZo.Fuse.Support.ExceptionHandler.HandleException(ex);
                RemoveDeviceMonitoring();
                _Channel = null;
                return CyveZo.Fuse.Common.CommunicationStatusMessage.DeviceNotConnected;
            }
            return CyveZo.Fuse.Common.CommunicationStatusMessage.Success;
        }

        private void SetupDeviceMonitoring()
        {
            // The monitor is given a dispatcher context bound to the main thread, and its four
            // events are handled by the methods below.
            System.Windows.Threading.DispatcherSynchronizationContext syncContext = new System.Windows.Threading.DispatcherSynchronizationContext(CyveZo.Fuse.Common.ThreadManager.MainThread);

            _DeviceMonitor = new DeviceMonitor(_Side, _CommDevice, this, syncContext);
            _DeviceMonitor.ConnectionStatus += new System.EventHandler<ConnectionStatusEventArgs>(DeviceMonitor_ConnectionStatus);
            _DeviceMonitor.BatteryStatus += new System.EventHandler<BatteryStatusEventArgs>(DeviceMonitor_BatteryStatus);
            _DeviceMonitor.SignalStrengthStatus += new System.EventHandler<SignalStrengthEventArgs>(DeviceMonitor_SignalStrengthStatus);
            _DeviceMonitor.Error += new System.EventHandler<ErrorEventArgs>(DeviceMonitor_Error);
        }
        /// <summary>
        /// Unsubscribing with new delegate instances works because delegates compare equal by
        /// target and method.
        /// </summary>
        private void RemoveDeviceMonitoring()
        {
            if (_DeviceMonitor != null)
            {
                _DeviceMonitor.ConnectionStatus -= new System.EventHandler<ConnectionStatusEventArgs>(DeviceMonitor_ConnectionStatus);
                _DeviceMonitor.BatteryStatus -= new System.EventHandler<BatteryStatusEventArgs>(DeviceMonitor_BatteryStatus);
                _DeviceMonitor.SignalStrengthStatus -= new System.EventHandler<SignalStrengthEventArgs>(DeviceMonitor_SignalStrengthStatus);
                _DeviceMonitor.Error -= new System.EventHandler<ErrorEventArgs>(DeviceMonitor_Error);
                _DeviceMonitor.Dispose();
                _DeviceMonitor = null;
            }
        }
        /// <summary>
        /// Asks the channel to check its connection; no channel or any exception gives false.
        /// </summary>
        public bool IsChannelConnected()
        {
            if (_Channel != null)
            {
                try
                {
                    return (_Channel.CheckConnection());
                }
                catch (Exception)
                {
                    return false;
                }
            }
            return false;
        }

        /// <summary>
        /// A disconnect clears IsConnected and this side's running program field before subscribers
        /// see the event; connect events are only forwarded.
        /// </summary>
        private void DeviceMonitor_ConnectionStatus(object sender, ConnectionStatusEventArgs e)
        {
            if (!e.IsConnected)
            {
                _IsConnected = false;
                CyveZo.Fuse.DeviceAccessLayer.RatatoskInstrumentPrograms.ResetRunningProgramField(_Side);
            }
            if (ConnectionStatus != null)
            {
                ConnectionStatus(this, e);
            }
        }

        /// <summary>
        /// Forwards the battery event with this product as sender.
        /// </summary>
        private void DeviceMonitor_BatteryStatus(object sender, BatteryStatusEventArgs e)
        {
            if (BatteryStatus != null)
            {
                BatteryStatus(this, e);
            }
        }

        private void DeviceMonitor_SignalStrengthStatus(object sender, SignalStrengthEventArgs e)
        {
            if (SignalStrengthStatus != null)
            {
                SignalStrengthStatus(this, e);
            }
        }

        /// <summary>
        /// The error is thrown and caught so the handler receives a new exception carrying the
        /// monitor's error as inner exception, with a stack trace from this point; a null error is
        /// ignored.
        /// </summary>
        private void DeviceMonitor_Error(object sender, ErrorEventArgs e)
        {
            if (e.Error != null)
            {
                try
                {
                    throw new Exception("An error occurred on the device monitoring background thread.", e.Error);
                }
                catch (Exception ex)
                {
                    CyveZo.Fuse.Support.ExceptionHandler.HandleException(ex);
                }
            }
        }
    }
}

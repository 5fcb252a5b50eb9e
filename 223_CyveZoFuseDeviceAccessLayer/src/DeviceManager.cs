/*
 * Manages accessory pairing for the left and right hearing instruments, and writes device data as
 * XML for ROC export. It reads, resets and writes pairing tables through the static
 * HearingInstrument API. It converts between domain FuseAccessory objects and Ratatosk Accessory
 * objects in both directions, and it forwards the static HearingInstrument pairing events to this
 * manager's own events once InitializeAccessories has subscribed to them. The export helpers walk
 * instruments, programs, info-space storage and pairing tables, using reflection to turn each
 * public property into an XML element. Two parsers read back the date strings the export writes.
 */
using CyveZo.Fuse.Common;
using CyveZo.Fuse.DataStorage;
using CyveZo.Fuse.DeviceAccessLayer.InfoSpaceService;
using CyveZo.Fuse.DeviceAccessLayer.Interfaces;
using CyveZo.Fuse.DomainSupport;
using CyveZo.Fuse.Library.StringService;
using CyveZo.Fuse.Support;
using CyveZo.Ratatosk;
using CyveZo.Ratatosk.Communication;
using CyveZo.Ratatosk.Communication.Windows.DeviceChangeNotification;
using CyveZo.Ratatosk.Helpers;
using CyveZo.Ratatosk.NvramLayout;
using CyveZo.Ratatosk.Numeric;
using CyveZo.Ratatosk.Product;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Xml;
using System.Xml.Linq;

namespace CyveZo.Fuse.DeviceAccessLayer
{
    public partial class DeviceManager : IDeviceManager
    {
        /// <summary>
        /// WritePairingTableForFDICreation looks up this command name in the active program's
        /// Commands table; when the lookup yields nothing, no pairing data is written for that
        /// side.
        /// </summary>
        private const string _CmdWirelessConfigurationAccessoryUpdate = "WirelessConfiguration.PutAccessoriesIntoLayoutItem";
        /// <summary>
        /// These names are compared with AccessoryType.ToString() in
        /// ConvertToJALLERIXAccessoryType, so each must match an enum member name exactly; a type
        /// whose name matches none of them converts to null.
        /// </summary>
        private const string _BluetoothBridge = "BluetoothBridge";
        private const string _StationaryAuditoryStream = "StationaryAuditoryStreamer";
        private const string _RemoteControl = "RemoteControl";
        private const string _BluetoothBridge2 = "BluetoothBridge2";
        private const string _StationaryAuditoryStream2 = "StationaryAuditoryStreamer2";
        private const string _RemoteControl2 = "RemoteControl2";
        private const string _SpouseMicrophone = "SpouseMicrophone";
        private const string _BleAccessory = "BleAccessory";
        private const int NORMAL_PROGRAM_COUNT = 4;

        private ProductIdentificationItem _RightProductIdentificationItem = null;
        private ProductIdentificationItem _LeftProductIdentificationItem = null;
        private bool _Reconnecting = false;

        private static bool _IsCommunicationRefreshNeeded = false;
        private const int _DefaultDiscorveryTime = 30; // sec
        private const int _DefaultWirelessStrengthDetectionRate = 1000; // ms
        private const int _DefaultWirelessStrengthAverageRate = 3; // steps

        /// <summary>
        /// In case it is required to find a certain (generation) device during discovery.
        /// </summary>
        private List<DetectedDeviceInformation> _DevicesToLookFor = null; // list of detected devices to look for - it is empty when not in use.

        private ObjectName _ProgressText;
        private const int CyveZoVendorId = 5872;
        private const int SpeedLinkId = 1;
        private const int AirLinkId = 3;
        private const string UsbType = "USB";
        private const string RalvatiaSignature = "Ralvatia Signature";
        /// <summary>
        /// Instrument per side; ResetPairingTable and WritePairingTableForFDICreation treat null as
        /// "no instrument on this side" and skip that side's read or write.
        /// </summary>
        private HearingInstrument _RightHearingInstrument;
        private HearingInstrument _LeftHearingInstrument;
        private readonly bool _CheckProductAvailability;
        private const string _DeviceCalibrationSetupString = "DeviceCalibrationSetup";
        private DeviceChangeNotificationHandler _Handler;
        private string _GattDeviceModelName;
        private string _GattDeviceManufacturerName;
        private string _LastKnownDeviceDriverId;
        private const string _CorfigConfig = "CorfigConfiguration";
        private const string _VentConfig = "VentConfiguration";
        private HearingInstrument _DeviceUpdateHICurrent;
        private const string _DoNotBootFlagLayoutItemName = "DoNotBootFlag";
        private const string _BackupLayoutItemEndName = "Backup";
        private const string _NvramName = "Nvram";
        private const string _StopBeepingCommand = "MelodyPlayer.Abort";
        private const string _IsDoneBeepingCommand = "MelodyPlayer.IsDone";
        private const int _PageSize = 2048;
        private const int _NumberOfFdiWriteAttempts = 6;
        private const string _FittingSWDataItemLayoutName = "FittingSoftwareDataItem";
        private static string _PreviousUsedCommunicatonDeviceName;
        private bool _WasRefreshedCommunicationDevices;
        private bool _FittingDongleOpened;
        private static CommunicationDevice _CommunicationDevice;
        private static string _RAWDfsDataRightUpdated = string.Empty;
        private static string _RAWDfsDataLeftUpdated = string.Empty;

        #region accessory
        /// <summary>
        /// Raised with a Success status and the converted accessory, which is null when the
        /// discovered type has no mapping in ConvertToJALLERIXAccessoryType.
        /// </summary>
        public event AccessoryDiscoveredHandler AccessoryDiscovered;

        /// <summary>
        /// Raised with the converted accessory list and the cancel flag from the Ratatosk
        /// completion event.
        /// </summary>
        public event PairingCompletedHandler PairingCompleted;

        /// <summary>
        /// Sign up for the device manager accessory events
        /// </summary>
        private void InitializeAccessories()
        {
            // These are static HearingInstrument events, so pairing activity on either side
            // reaches this manager. Calling this method twice would attach each handler twice and
            // forward every event twice.
            HearingInstrument.AccessoryDiscoveredHandler += HearingInstrument_AccessoryDiscoveredHandler;
            HearingInstrument.AccessoryPairingCompletedHandler += HearingInstrument_AccessoryPairingCompletedHandler;
            HearingInstrument.AccessoryPairingProgressHandler += HearingInstrument_AccessoryPairingProgressHandler;
        }

        /// <summary> Method make the fitting software devices discoverable. </summary>
        /// <param name="SearchTime">time in seconds</param>
        public CommunicationStatusMessage PairAccessories(int SearchTime)
        {
            try
            {
                // SearchTime is passed through unchanged; the accessories found arrive later
                // through AccessoryDiscovered and PairingCompleted, not through the return value.
                HearingInstrument.PairAccessories(SearchTime);
                return CommunicationStatusMessage.Success;
            }
            catch (Exception ex)
            {
                // Any exception is reported and turned into PairAccessoriesFailed, so the caller
                // receives a status rather than an exception.
                ExceptionHandler.HandleException(ex);
                return CommunicationStatusMessage.PairAccessoriesFailed;
            }
        }

        /// <summary> Stop Pairing. </summary>
        public void StopPairing()
        {
            try
            {
                // Cancelling only while the pairer is busy makes StopPairing a no-op when no
                // pairing is running.
                if (HearingInstrument.IsPairerBusy)
                {
                    HearingInstrument.CancelPairing();
                }
            }
            catch (Exception ex)
            {
                // The failure is reported and swallowed; the caller gets no indication that
                // cancelling failed.
                ExceptionHandler.HandleException(ex);
            }
        }

        /// <summary> Returns the list of known accessories.
        /// If communication is not possible, it will return the last known stored list.
        public IEnumerable<FuseAccessory> ReadPairingTable(EarSide? earSide = null)
        {
            IEnumerable<Accessory> accessories = new List<Accessory>(); // default is an empty list

            try
            {
                // Only LEFT_EAR or RIGHT_EAR reads a single side; null or any other EarSide value
                // reads through the overload that takes no side.
                if((earSide != null) && (earSide == EarSide.LEFT_EAR || earSide == EarSide.RIGHT_EAR))
                {
                    CyveZo.Ratatosk.Side side = (earSide == EarSide.RIGHT_EAR) ? Side.Right : Side.Left;
                    accessories = HearingInstrument.ReadPairingTable(side);
                }
                else
                {
                    accessories = HearingInstrument.ReadPairingTable();
                }
            }
            catch (Exception ex)
            {
                // Failures are rethrown as a Warning-severity DFuseException with code -1; only
                // the inner exception's message is carried into the new message.
                throw new DFuseException("ReadPairingTable command failed. " + ex.Message, ExceptionSeverity.Warning, -1);
            }

            // Accessories with an unmapped type are dropped here. The result is null when the
            // Ratatosk call returned null.
            return ConvertToDomainAccessoryList(accessories);
        }

        /// <summary> Resets the pairing. </summary>
        /// <returns>List of FuseAccessory</returns>
        public IEnumerable<FuseAccessory> ResetPairingTable(EarSide earSide)
        {
            // Both accepted sides overwrite this default, and every other side throws below, so
            // the default is never used for a write.
            CyveZo.Ratatosk.Side side = CyveZo.Ratatosk.Side.Right; // setting default Side.
            HearingInstrument hearingInstrument = null;

            if (earSide == EarSide.RIGHT_EAR)
            {
                hearingInstrument = _RightHearingInstrument;
                side = CyveZo.Ratatosk.Side.Right;
            }
            else if (earSide == EarSide.LEFT_EAR)
            {
                hearingInstrument = _LeftHearingInstrument;
                side = CyveZo.Ratatosk.Side.Left;
            }

            // Only a single ear, Left or Right, is accepted; any other side is refused before
            // anything is written.
            if (earSide != EarSide.LEFT_EAR && earSide != EarSide.RIGHT_EAR)
            {
                throw new DFuseException("ResetPairingTable - Illegal Accessory side", ExceptionSeverity.Intermediate, -1);
            }

            // When the selected side has no instrument, accessories stays null and an empty table
            // is written below.
            IEnumerable<Accessory> accessories = null;

            // FW-14337: We can try and reset a unilateral device, which only has one hearing instrument. If so do not read the accessories
            if (hearingInstrument != null)
            {
                accessories = HearingInstrument.ReadPairingTable(side);
            }

            List<Accessory> accessoryList = null;

            if (accessories != null)
            {
                // The sequence is copied into a list so the address and pairing changes made to
                // its items are the same objects that get written back.
                accessoryList = accessories.ToList();

                foreach (Accessory accessory in accessoryList)
                {
                    // Addresses 0 and -1 are kept as they are; any other address is cleared. For
                    // example, an accessory at address 4711 is rewritten with address 0.
                    if (accessory.NetworkAddress.Address != 0 && accessory.NetworkAddress.Address != -1)
                    {
                        accessory.NetworkAddress = new NetworkAddress(0);
                    }

                    // Every paired entry is unpaired, so the table keeps its entries but no longer
                    // holds any pairing.
                    if (accessory.IsPaired)
                    {
                        accessory.UnPair();
                    }
                }
            }
            else
            {
                accessoryList = new List<Accessory>();
            }

            // The cleared (or empty) list is written through the static call, which takes no side
            // argument.
            HearingInstrument.WritePairingTable(accessoryList);

            // The caller receives the table as it was written, converted to domain accessories.
            return ConvertToDomainAccessoryList(accessoryList);
        }
        #endregion

        #region helper methods for pairing table commands

        /// <summary>
        /// Write a pairing table unique for (side-specific) FDI creation.
        /// </summary>
        /// <param name="side">EarSide</param>
        /// <param name="Accessories">pairing table for 1st generation PCC</param>
        public void WritePairingTableForFDICreation(EarSide side, IEnumerable<FuseAccessory> Accessories)
        {
            IEnumerable<Accessory> accessories = null;

            try
            {
                // Conversion runs inside the try block, so an unknown accessory type is reported
                // by ExceptionHandler instead of reaching the caller, unlike in WritePairingTable.
                accessories = ConvertDomainAccessoriesToRatoatoskList(Accessories);
                // RIGHT_EAR selects the right program, and every other side value selects the left
                // one. A missing instrument yields a null program, so nothing is executed.
                HearingInstrumentProgram ActiveProgram = ((side == EarSide.RIGHT_EAR) ? _RightHearingInstrument?.Program : _LeftHearingInstrument?.Program);
                // The command runs only when the program exists and its Commands lookup returns an
                // entry for the accessory update command.
                if ((ActiveProgram != null) && (ActiveProgram.Commands[_CmdWirelessConfigurationAccessoryUpdate] != null))
                {
                    ActiveProgram.Commands[_CmdWirelessConfigurationAccessoryUpdate].Execute(accessories);
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }
            finally
            {
                accessories = null;
            }
        }

        /// <summary> This method writes the pairing table to the device list. </summary>
        /// <param name="Accessories">List of Accessories</param>
        public void WritePairingTable(IEnumerable<FuseAccessory> Accessories)
        {
            // Conversion happens before the try block, so an unknown accessory type throws
            // DFuseException to the caller, while failures of the write itself are only reported.
            IEnumerable<Accessory> accessories = ConvertDomainAccessoriesToRatoatoskList(Accessories);

            try
            {
                HearingInstrument.WritePairingTable(accessories);
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }
        }

        /// <summary>
        /// Helper method to convert a list of FuseAccessory to a list of RatotoskAccessory
        /// </summary>
        /// <param name="domainAccessories">IEnumerable of FuseAccessory</param>
        /// <returns></returns>
        private List<Accessory> ConvertDomainAccessoriesToRatoatoskList(IEnumerable<FuseAccessory> domainAccessories)
        {
            // The result keeps the input order. Each domain entry produces exactly one Ratatosk
            // accessory or aborts the whole conversion.
            List<Accessory> ratatoskAccessories = new List<Accessory>();
            Accessory accessory = null;

            foreach (FuseAccessory deviceIDs in domainAccessories)
            {
                // For BTB, SAS and RemoteControl, Generation 2 selects the "2" type. Any other
                // generation number, such as 0 or 3, selects the first-generation type.
                switch (deviceIDs.Type)
                {
                    case FuseAccessoryType.BTB:
                        accessory = new ProximityAccessory(deviceIDs.Generation == 2 ? AccessoryType.BluetoothBridge2 : AccessoryType.BluetoothBridge);
                        break;

                    case FuseAccessoryType.SAS:
                        accessory = new ProximityAccessory(deviceIDs.Generation == 2 ? AccessoryType.StationaryAuditoryStreamer2 : AccessoryType.StationaryAuditoryStreamer);
                        break;

                    case FuseAccessoryType.RemoteControl:
                        accessory = new ProximityAccessory(deviceIDs.Generation == 2 ? AccessoryType.RemoteControl2 : AccessoryType.RemoteControl);
                        break;

                    case FuseAccessoryType.SpouseMicrophone:
                        accessory = new ProximityAccessory(AccessoryType.SpouseMicrophone);
                        break;

                    case FuseAccessoryType.BLE:
                        // If either the BLE name or its info is missing, a BleAccessory with an
                        // empty name and info 0 is created, so the entry still takes its place in
                        // the table.
                        if (deviceIDs.BleDeviceName == null || deviceIDs.BleInfo == null)
                        {
                            accessory = new BleAccessory(string.Empty, 0);
                        }
                        else
                        {
                            accessory = new BleAccessory(deviceIDs.BleDeviceName, deviceIDs.BleInfo);
                        }

                        // A valid but unpaired BLE entry is unpaired explicitly. Invalid entries
                        // are disabled below instead.
                        if (deviceIDs.IsValid && !deviceIDs.IsPaired)
                        {
                            accessory.UnPair();
                        }
                        break;

                    default:
                        // One unknown type aborts the whole list: no partial list is returned.
                        throw new DFuseException("WritingPairingTable command failed.  Unknown accessory type detected.", ExceptionSeverity.Warning, -1);
                }

                if (accessory != null)
                {
                    // Valid entries take their serial number as network address. Invalid entries
                    // keep their default address, are disabled, and are still added to the list.
                    if (deviceIDs.IsValid)
                    {
                        accessory.NetworkAddress.Address = deviceIDs.SerialNumber;
                    }
                    else
                    {
                        accessory.Disable();
                    }

                    ratatoskAccessories.Add(accessory);
                }
            }
            return ratatoskAccessories;
        }

        /// <summary>
        /// Helper method to convert an AccessoryType from the DAL to the JALLERIX Domain.
        /// </summary>
        /// <param name="accessory">accessory</param>
        /// <returns>FuseAccessory/returns>
        private FuseAccessory ConvertToJALLERIXAccessoryType(Accessory accessory)
        {
            FuseAccessory convertedAccessory = null;
            byte[] bleInfo = null;
            // The mapping works on the enum member's name rather than its value, using the name
            // constants declared at the top of the class.
            string type = accessory.AccessoryType.ToString();

            if (type.Equals(_BluetoothBridge2))
            {
                convertedAccessory = new FuseAccessory(FuseAccessoryType.BTB, 2 /* generation */);
            }
            else if (type.Equals(_BluetoothBridge))
            {
                convertedAccessory = new FuseAccessory(FuseAccessoryType.BTB, 1 /* generation */);
            }
            else if (type.Equals(_StationaryAuditoryStream2))
            {
                convertedAccessory = new FuseAccessory(FuseAccessoryType.SAS, 2 /* generation */);
            }
            else if (type.Equals(_StationaryAuditoryStream))
            {
                convertedAccessory = new FuseAccessory(FuseAccessoryType.SAS, 1 /* generation */);
            }
            else if (type.Equals(_RemoteControl2))
            {
                // Only the remote-control types pass the network address into the constructor; the
                // other proximity types receive it only through Pair below.
                convertedAccessory = new FuseAccessory(FuseAccessoryType.RemoteControl, 2 /* generation */, accessory.NetworkAddress.Address);
            }
            else if (type.Equals(_RemoteControl))
            {
                convertedAccessory = new FuseAccessory(FuseAccessoryType.RemoteControl, 1 /* generation */, accessory.NetworkAddress.Address);
            }
            else if (type.Equals(_SpouseMicrophone))
            {
                convertedAccessory = new FuseAccessory(FuseAccessoryType.SpouseMicrophone);
            }
            else if (type.Equals(_BleAccessory))
            {
                // If the name is BleAccessory but the object is not a BleAccessory instance,
                // convertedAccessory stays null and the method returns null.
                BleAccessory bleAccessory = accessory as BleAccessory;
                if (bleAccessory != null)
                {
                    bleInfo = bleAccessory.GetBytes();
                    convertedAccessory = new FuseAccessory(FuseAccessoryType.BLE, accessory.Name, bleAccessory.BleAddress, bleInfo);
                }
            }

            // Unmapped types, including AccessoryType.Unknown, fall through to return null.
            // ConvertToDomainAccessoryList drops these null results, but the discovery handler
            // passes them on.
            if (convertedAccessory != null)
            {
 
                if (convertedAccessory.Type == FuseAccessoryType.BLE)
                {
                    // this is a BLE device
                    BleAccessory bleAccessory = accessory as BleAccessory;
                    if (bleAccessory != null)
                    {
                        // The BLE pairing state comes from the device's own IsPaired flag, and the
                        // bleInfo bytes already read above are reused.
                        convertedAccessory.PairBle(accessory.NetworkAddress.Address, bleAccessory.BleAddress, bleAccessory.IsPaired, bleInfo);
                    }
                }
                else
                {
                    // proximity accessory
                    convertedAccessory.Pair(accessory.NetworkAddress.Address);
                }
                return convertedAccessory;
            }

            return null;
        }

        /// <summary>
        /// Converts a list of Accessory objects to FuseAccessory Objects.
        /// </summary>
        /// <param name="Accessories">List of Accessories from the DAL</param>
        /// <returns>Returns a list of FuseAccessory objects</returns>
        private IEnumerable<FuseAccessory> ConvertToDomainAccessoryList(IEnumerable<Accessory> Accessories)
        {
            // Null input gives a null result rather than an empty list, so callers must handle
            // null.
            if (Accessories != null)
            {
                List<FuseAccessory> accessories = new List<FuseAccessory>();

                foreach (Accessory accessory in Accessories)
                {
                    FuseAccessory convertedAccessory = ConvertToJALLERIXAccessoryType(accessory);
                    if (convertedAccessory != null)
                    {
                        accessories.Add(convertedAccessory);
                    }
                }

                // Wraps the filtered list in FuseAccessories, which is returned as
                // IEnumerable<FuseAccessory>.
                return new FuseAccessories(accessories);
            }

            return null;
        }
        #endregion

        #region Accessory event handlers

        private void HearingInstrument_AccessoryPairingProgressHandler(object sender, AccessoryPairingProgressEventArgs e)
        {
            // Progress is forwarded only when someone is subscribed. The percentage is passed
            // unchanged, with no user state.
            if (this.ProgressChanged != null)
            {
                ProgressChangedEventArgs progressChangedEvent = new ProgressChangedEventArgs(e.Percentage, null);
                ProgressChanged(this, progressChangedEvent);
            }
        }

        private void HearingInstrument_AccessoryDiscoveredHandler(object sender, AccessoryDiscoveredEventArgs e)
        {
            if (AccessoryDiscovered != null)
            {
                FuseAccessory accessory = ConvertToJALLERIXAccessoryType(e.Accessory);
                // The event and its arguments are passed to ThreadManager.MainThread.Invoke
                // instead of being raised directly on the calling thread.
                ThreadManager.MainThread.Invoke(AccessoryDiscovered, CommunicationStatusMessage.Success, accessory);
            }
        }

        private void HearingInstrument_AccessoryPairingCompletedHandler(object sender, AccessoryPairingCompletedEventArgs e)
        {
            if (PairingCompleted != null)
            {
                IEnumerable<FuseAccessory> accessories = ConvertToDomainAccessoryList(e.Accessories);
                // The accessory list is converted before dispatch; it can be null if the event
                // carried no accessories.
                ThreadManager.MainThread.Invoke(PairingCompleted, accessories, e.Canceled);
            }
        }
        #endregion

        #region IROCFittingData implementation

        public event FuseWorkerCompletedEventHandler ROCBackupProcessCompleted;

        public event FuseWorkerCompletedEventHandler ROCRestoreProcessCompleted;

        /// <summary>
        /// Method to export BC1.0 data to ROC file
        /// </summary>
        /// <param name="SerialNumber">Serial number of the device</param>
        /// <param name="writer">XML Data writer</param>
        /// <param name="side">Ear Side</param>
        private void ROCExportInfoSpaceJALLERIXData(string SerialNumber, XmlWriter writer, EarSide side)
        {
            // The storage for this serial number is written as a parsed XML subtree at the
            // writer's current position, and the writer is flushed afterwards.
            InfoSpaceStorage storage = InfoSpaceService.InfoSpace.GetStorage(SerialNumber);

            if (storage != null)
            {
                string xmlFormatStr = storage.ToXmlString();
                if (!string.IsNullOrWhiteSpace(xmlFormatStr))
                {
                    // XElement.Parse throws on malformed XML, and the exception propagates out of
                    // the export.
                    XElement xElements = XElement.Parse(xmlFormatStr);
                    xElements.WriteTo(writer);
                    writer.Flush();
                }
            }

            // The raw per-side info-space bytes are a separate source from the storage above, so
            // either, both or neither may appear in the output.
            byte[] rawInfoSpaceStorage = FittingSoftwareInfoSpaceHandler.ReadInfoSpaceData(side); // Get the device data space for both devices

            if (rawInfoSpaceStorage != null && rawInfoSpaceStorage.Length > 0)
            {
                writer.WriteStartElement("RawInfoSpaceStorage");
                writer.WriteValue(Convert.ToBase64String(rawInfoSpaceStorage));
                writer.WriteEndElement();
            }
        }

        /// <summary>
        /// Method to export AlgoFittingData to ROC file
        /// </summary>
        /// <param name="writer">XML Data writer</param>
        /// <param name="side">Ear Side</param>
        private void ROCExportAlgoInfoSpaceData(XmlWriter writer, EarSide side)
        {
            byte[] infoSpaceStorage = FittingSoftwareDataItemInfoSpaceHandler.ReadInfoSpaceData(side);

            // Null or empty data writes no element at all, so a reader must treat
            // AlgoRawInfoSpaceStorage as optional.
            if (infoSpaceStorage != null && infoSpaceStorage.Length > 0)
            {
                writer.WriteStartElement("AlgoRawInfoSpaceStorage");
                writer.WriteValue(Convert.ToBase64String(infoSpaceStorage));
                writer.WriteEndElement();
            }
        }

        /// <summary>
        /// Method to export BC1.0 data to ROC file
        /// </summary>
        /// <param name="hi">HearingInstrument</param>
        /// <param name="writer">XML Data writer</param>
        private void ROCExportDeviceData(HearingInstrument Hi, XmlWriter writer)
        {
            // The product identification item comes first and is skipped when null. The programs
            // follow inside one HearingInstrumentPrograms element.
            ROCWriteLayoutItemDetails(Hi.StorageLayout.ProductIdentificationItem, writer);
            writer.WriteStartElement("HearingInstrumentPrograms");

            // Hi.Program is written first, then every entry of Hi.Programs, each as an element
            // named after the program.
            ROCWriteHearingInstrumentProgramProperties(Hi.Program, writer);
            foreach (HearingInstrumentProgram program in Hi.Programs)
            {
                ROCWriteHearingInstrumentProgramProperties(program, writer);
            }

            writer.WriteEndElement();
        }

        /// <summary>
        /// Export the current pairing table
        /// </summary>
        /// <param name="channel"></param>
        /// <param name="Hi">hi object</param>
        /// <param name="writer">XmlWriter</param>
        private void ROCWritePairingTableItems(Channel channel, HearingInstrument Hi, XmlWriter writer)
        {
            // Entries of type Unknown are skipped. The Accessories element is still written,
            // possibly empty, whenever the read returned a list.
            IEnumerable<Accessory> accessories = Hi.ReadPairingTable(channel, true);
            if (accessories != null)
            {
                writer.WriteStartElement("Accessories");
                foreach (Accessory accessory in accessories)
                {
                    if (accessory.AccessoryType != AccessoryType.Unknown)
                    {
                        writer.WriteStartElement("Accessory");
                        ROCWriteAllProperties(accessory, writer);
                        writer.WriteEndElement(); //Accessory
                    }
                }

                writer.WriteEndElement(); // Accessories
            }
        }

        /// <summary>
        /// Export MMI-NVRAM data to ROC file
        /// </summary>
        /// <param name="RawMSgData">Raw message data</param>
        /// <param name="Writer">XML Data writer</param>
        private void ROCExportMsgData(string RawMSgData, XmlWriter Writer)
        {        
            // Null or whitespace-only data writes no MSG element.
            if (!string.IsNullOrWhiteSpace(RawMSgData))
            {
                Writer.WriteStartElement("MSG");
                Writer.WriteValue(RawMSgData);
                Writer.WriteEndElement();
            }
        }

        /// <summary>
        /// Method to export ADL data to ROC files
        /// </summary>
        /// <param name="side">Ear Side</param>
        /// <param name="Writer">XML Data writer</param>
        private void ROCExportAdlData(EarSide side, XmlWriter Writer)
        {
            // Non-empty ADL data is written as Base64 text; an empty array writes no element.
            byte[] ADLData = ADLLayoutDataHandler.ReadADLData(side);

            if (ADLData.Length > 0)
            {
                Writer.WriteStartElement("ADL");
                Writer.WriteValue(Convert.ToBase64String(ADLData));
                Writer.WriteEndElement();
            }
        }

        #region Private FileWriting functions

        private void ROCWriteLayoutItemDetails(CyveZo.Ratatosk.NvramLayout.LayoutItem item, XmlWriter writer)
        {
            // A missing layout item writes nothing, so the surrounding element simply lacks it.
            if (item == null)
            {
                return;
            }

            writer.WriteStartElement(item.Name);
            ROCWriteAllProperties(item, writer);
            writer.WriteEndElement(); // ItemName
        }

        /// <summary>
        /// An element named after the program holds its reflected properties, followed by a
        /// Properties element. Through the two-argument overload, IncludeReadOnly is false, so
        /// read-only properties appear with the placeholder text "read-only" instead of their
        /// value.
        /// </summary>
        private void ROCWriteHearingInstrumentProgramProperties(HearingInstrumentProgram program, bool IncludeReadOnly, XmlWriter writer)
        {
            writer.WriteStartElement(program.Name);

            ROCWriteAllProperties(program, writer);

            writer.WriteStartElement("Properties");

            foreach (HearingInstrumentProperty property in program.Properties.Values)
            {
                if (IncludeReadOnly || !property.IsReadOnly)
                {
                    writer.WriteStartElement(property.Name);
                    ROCWriteValueProperty(property, writer);
                    writer.WriteEndElement();
                }
                else
                {
                    writer.WriteElementString(property.Name, "read-only");
                }
            }

            writer.WriteEndElement(); // Properties

            writer.WriteEndElement(); // program's name    
        }

        private void ROCWriteHearingInstrumentProgramProperties(HearingInstrumentProgram program, XmlWriter writer)
        {
            ROCWriteHearingInstrumentProgramProperties(program, false, writer);
        }

        private void ROCWriteValueProperty(object item, XmlWriter writer)
        {
            // Only a public property literally named "Value" is written. An item without one
            // produces no output, not even an empty element.
            PropertyInfo valueProperty = item.GetType().GetProperty("Value");
            if (valueProperty != null)
            {
                object value = valueProperty.GetValue(item, null);
                if (value != null)
                {
                    // A collection value is expanded by ROCExtractValues directly into the current
                    // element, with no wrapper element named after the property as
                    // ROCWriteAllProperties adds.
                    ICollection collection = value as ICollection;

                    if (collection == null)
                    {
                        // The type checks use exact equality, so a subclass of Curve,
                        // NetworkAddress or Calibration falls through to the ToString branch.
                        if (value.GetType() == typeof(Curve))
                        {
                            Curve curve = value as Curve;
                            ROCExtractValues(curve.Pairs, writer);
                        }
                        else if (value.GetType() == typeof(NetworkAddress))
                        {
                            NetworkAddress ad = (NetworkAddress)value;
                            writer.WriteElementString(valueProperty.Name, ad.Address.ToString());
                        }
                        else if (value.GetType() == typeof(Calibration))
                        {
                            // Each property in the calibration's ActiveSet is written by recursing
                            // into this method. Nested calibrations nest their elements the same
                            // way.
                            Calibration calibration = (Calibration)value;
                            writer.WriteStartElement(calibration.Name);
                            foreach (CalibrationProperty property in calibration.ActiveSet)
                            {
                                writer.WriteStartElement(property.Name);
                                ROCWriteValueProperty(property, writer);
                                writer.WriteEndElement();
                            }
                            writer.WriteEndElement();
                        }
                        else if (value.GetType() == typeof(DateTime))
                        {
                            // The "u" pattern yields the sortable form ending in 'Z';
                            // ROC_ConvertDate and ROC_ConvertDateOffset look for that 'Z' when
                            // reading the value back.
                            writer.WriteElementString(valueProperty.Name, ((DateTime)value).ToString("u"));
                        }
                        else if (value.GetType() == typeof(DateTimeOffset))
                        {
                            writer.WriteElementString(valueProperty.Name, ((DateTimeOffset)value).ToString("u"));
                        }
                        else if (value.GetType() == typeof(double))
                        {
                            // InvariantCulture keeps '.' as the decimal separator whatever the
                            // machine culture, so 1.5 is written as "1.5", never "1,5".
                            writer.WriteElementString(valueProperty.Name, ((double)value).ToString(CultureInfo.InvariantCulture));
                        }
                        else if (value.GetType() == typeof(float))
                        {
                            writer.WriteElementString(valueProperty.Name, ((float)value).ToString(CultureInfo.InvariantCulture));
                        }
                        else
                        {
                            writer.WriteElementString(valueProperty.Name, value.ToString());
                        }
                    }
                    else
                    {
                        ROCExtractValues(collection, writer);
                    }
                }
                else
                {
                    // A null Value is written as an empty element so that its name is still
                    // present.
                    writer.WriteElementString(valueProperty.Name, string.Empty);
                }
            }
        }

        private void ROCWriteAllProperties(object item, XmlWriter writer)
        {
            // Every public instance property is exported. GetProperties does not guarantee any
            // order, so element order is not something a reader can rely on.
            PropertyInfo[] properties = item.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance);
            foreach (PropertyInfo property in properties)
            {
                // Properties named in ignoredPropertyList are skipped entirely, with no element
                // written.
                if (!ignoredPropertyList.Contains(property.Name))
                {
                    object value = property.GetValue(item, null);
                    if (value != null)
                    {
                        ICollection collection = value as ICollection;

                        if (collection == null)
                        {
                            if (value.GetType() == typeof(Curve))
                            {
                                Curve curve = value as Curve;
                                writer.WriteStartElement(property.Name);
                                ROCExtractValues(curve.Pairs, writer);
                                writer.WriteEndElement();
                            }
                            else if (value.GetType() == typeof(NetworkAddress))
                            {
                                NetworkAddress ad = (NetworkAddress)value;
                                writer.WriteElementString(property.Name, ad.Address.ToString());
                            }
                            else if (value.GetType() == typeof(DateTime))
                            {
                                writer.WriteElementString(property.Name, ((DateTime)value).ToString("u"));
                            }
                            else if (value.GetType() == typeof(DateTimeOffset))
                            {
                                writer.WriteElementString(property.Name, ((DateTimeOffset)value).ToString("u"));
                            }
                            else if (value.GetType() == typeof(double))
                            {
                                writer.WriteElementString(property.Name, ((double)value).ToString(CultureInfo.InvariantCulture));
                            }
                            else if (value.GetType() == typeof(float))
                            {
                                writer.WriteElementString(property.Name, ((float)value).ToString(CultureInfo.InvariantCulture));
                            }
                            else
                            {
                                writer.WriteElementString(property.Name, value.ToString());
                            }
                        }
                        else
                        {
                            // Unlike ROCWriteValueProperty, collections here are wrapped in an
                            // element named after the property.
                            writer.WriteStartElement(property.Name);
                            ROCExtractValues(collection, writer);
                            writer.WriteEndElement();
                        }
                    }
                    else
                    {
                        writer.WriteElementString(property.Name, string.Empty);
                    }
                }
            }
        }

        private void ROCExtractValues(ICollection values, XmlWriter writer)
        {
            IEnumerator en = values.GetEnumerator();

            while (en.MoveNext())
            {
                try
                {
                    // The runtime type name decides the format: a Curve[] becomes one Curve
                    // element of Points per curve. Any other collection is treated as a sequence
                    // of KeyValuePair<double, double>.
                    if (values.GetType().Name == "Curve[]")
                    {
                        Curve newCurve = (Curve)en.Current;

                        writer.WriteStartElement("Curve");

                        foreach (KeyValuePair<double, double> pair in newCurve.Pairs)
                        {
                            writer.WriteStartElement("Point");
                            writer.WriteElementString("Key", pair.Key.ToString(CultureInfo.InvariantCulture));
                            // Only the value is rounded, to three decimals, while the key is
                            // written in full; for example, 0.12345 is written as "0.123".
                            writer.WriteElementString("Value", Math.Round(pair.Value, 3).ToString(CultureInfo.InvariantCulture)); //round for inaccuracies in the decode library
                            writer.WriteEndElement();
                        }

                        writer.WriteEndElement();
                    }
                    else
                    {
                        // Items that are not double pairs fail this cast and are handled by the
                        // catch block below.
                        KeyValuePair<double, double> kvp = (KeyValuePair<double, double>)en.Current;

                        writer.WriteStartElement("Point");
                        writer.WriteElementString("Key", kvp.Key.ToString(CultureInfo.InvariantCulture));
                        writer.WriteElementString("Value", kvp.Value.ToString(CultureInfo.InvariantCulture));
                        writer.WriteEndElement();
                    }
                }
                catch
                {
                    // The fallback writes the item's ToString text as CollectionValue. Text
                    // containing a NUL character is skipped, because XML cannot hold that
                    // character.
                    if (!en.Current.ToString().Contains("\x00"))
                    {
                        writer.WriteElementString("CollectionValue", en.Current.ToString());
                    }
                }
            }
        }
        #endregion Private File Writing methods

        #region DateTime converter methods to Support all Custom pattern cultures

        private DateTimeOffset ROC_ConvertDateOffset(string dateTimeString)
        {
            DateTimeOffset dateTimeOffset = DateTimeOffset.MinValue;
            // Strings containing 'Z', as written by the "u" pattern, are parsed with
            // InvariantCulture. Other strings use en-US. Both treat a string with no zone as UTC,
            // and a failed parse returns DateTimeOffset.MinValue.
            if (dateTimeString.Contains('Z'))
            {
                DateTimeOffset.TryParse(dateTimeString, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal, out dateTimeOffset);
                return dateTimeOffset;
            }
            // The second argument asks for user overrides, so if the user's current culture is
            // en-US, their customised settings affect the parse.
            IFormatProvider culture = new CultureInfo("en-US", true);
            DateTimeOffset.TryParse(dateTimeString, culture, DateTimeStyles.AssumeUniversal, out dateTimeOffset);
            return dateTimeOffset;
        }

        private DateTime ROC_ConvertDate(string dateTimeString)
        {
            DateTime dateTime = DateTime.MinValue;
            if (dateTimeString.Contains('Z'))
            {
                // A string with 'Z' is parsed into local time and then converted back with
                // ToUniversalTime, so the UTC instant that was exported is returned.
                if (DateTime.TryParse(dateTimeString, CultureInfo.InvariantCulture, DateTimeStyles.AssumeLocal, out dateTime))
                {
                    return dateTime.ToUniversalTime();
                }
            }
            else
            {
                IFormatProvider culture = new CultureInfo("en-US", true);
                // A string without 'Z' is taken as UTC when it has no zone, but unlike the 'Z'
                // branch the result is not passed through ToUniversalTime. A failed parse returns
                // DateTime.MinValue.
                DateTime.TryParse(dateTimeString, culture, DateTimeStyles.AssumeUniversal, out dateTime);
                return dateTime;
            }
            // Reached only when a 'Z' string fails to parse; dateTime then holds the default value
            // TryParse leaves behind, DateTime.MinValue.
            return dateTime;
        }
        #endregion
        #endregion
    }
}

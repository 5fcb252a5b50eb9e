/*
 * Restores a hearing instrument from an XML backup file on a background worker.
 * ROCRestoreDeviceFromFileAsync checks its arguments and hands the ear side, file name and
 * serial-number flag to AsyncManager.Run. The worker ROCPerformRestoreDeviceFromFile passes them
 * to ROCRestoreDeviceFromFile, which loads the file, sets up a channel, detects the attached
 * device, creates and connects an instrument and clears its programs. It then restores in a fixed
 * order: product identification, ADL, calibration and DFS data, accessories, InfoSpace, presets,
 * wireless mode, audiograms when the file has no raw InfoSpace, and algo InfoSpace for raw
 * backups, before FinalProgramming. Every step returns a BackupRestoreStatusMessage, and the first
 * result other than Success ends the run; property values are parsed from XML by
 * ROCBuildPropertyValue through ROCSetPropertyValue.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;

using CyveZo.Fuse.Common;
using CyveZo.Fuse.DataStorage;
using CyveZo.Fuse.DeviceAccessLayer.InfoSpaceService;
using CyveZo.Fuse.DeviceAccessLayer.Interfaces;
using CyveZo.Fuse.DomainSupport;
using CyveZo.Fuse.Support;
using CyveZo.Ratatosk;
using CyveZo.Ratatosk.Communication;
using CyveZo.Ratatosk.NvramLayout;
using CyveZo.Ratatosk.Numeric;
using CyveZo.Ratatosk.Product;

namespace CyveZo.Fuse.DeviceAccessLayer
{
    public partial class DeviceManager : IDeviceManager
    {
        #region Events and Properties
        public event FuseWorkerCompletedEventHandler ConnectProcessCompleted;
        public event FuseWorkerCompletedEventHandler WirelessReconnectProcessCompleted;

        public DetectedDeviceInformation? RightFullDetectedDevice { get; private set; }
        public DetectedDeviceInformation? LeftFullDetectedDevice { get; private set; }
        #endregion Events and Properties

        #region Private Methods
        /// <summary>
        /// Chooses the parse by the property's declared Type. A Curve[] reads one Curve per Curve
        /// child, and a Curve reads Point children directly. Arrays of byte, short, int, double or
        /// string take one element per CollectionValue child, in document order. DateTime goes
        /// through ROC_ConvertDate, and any other non-array type uses its TypeDescriptor converter
        /// on the Value child. Parse errors are thrown to the caller.
        /// </summary>
        private object ROCBuildPropertyValue(HearingInstrumentProperty Property, XElement xProperty)
        {
            Type type = Property.Type;
            if (type == typeof(Curve[]))
            {
                List<Curve> curves = new List<Curve>();
                foreach (XElement xCurve in xProperty.Elements("Curve"))
                {
                    Curve curve = new Curve();
                    foreach (XElement xPoint in xCurve.Elements("Point"))
                    {
                        // Invariant culture makes "20.5" parse the same on any machine locale. A
                        // Point whose Key or Value child is missing throws. For example, Key 250
                        // and Value 20.5 add the pair 250 → 20.5 to the curve.
                        double key = double.Parse(xPoint.Element("Key").Value, CultureInfo.InvariantCulture);
                        double value = double.Parse(xPoint.Element("Value").Value, CultureInfo.InvariantCulture);
                        curve.Pairs.Add(key, value);
                    }
                    if (curve != null)
                        curves.Add(curve);
                }
                return curves.ToArray();
            }
            if (type == typeof(Curve))
            {
                Curve curve = new Curve();
                // A single Curve has its Point elements directly under the property element, with
                // no Curve wrapper.
                foreach (XElement xPoint in xProperty.Elements("Point"))
                {
                    double key = double.Parse(xPoint.Element("Key").Value, CultureInfo.InvariantCulture);
                    double value = double.Parse(xPoint.Element("Value").Value, CultureInfo.InvariantCulture);
                    curve.Pairs.Add(key, value);
                }
                return curve;
            }
            else
                if (type.IsArray)
                {
                    // A CollectionValue outside 0–255 makes byte.Parse throw OverflowException,
                    // which ROCSetPropertyValue turns into RestoreFailed.
                    if (type == typeof(byte[]))
                    {
                        List<byte> Values = new List<byte>();
                        foreach (XElement xVal in xProperty.Elements("CollectionValue"))
                        {
                            byte Val = byte.Parse(xVal.Value.ToString());
                            Values.Add(Val);
                        }
                        return Values.ToArray();
                    }

                    if (type == typeof(short[]))
                    {
                        List<short> Values = new List<short>();
                        foreach (XElement xVal in xProperty.Elements("CollectionValue"))
                        {
                            short Val = short.Parse(xVal.Value.ToString());
                            Values.Add(Val);
                        }
                        return Values.ToArray();
                    }

                    if (type == typeof(int[]))
                    {
                        List<int> Values = new List<int>();
                        foreach (XElement xVal in xProperty.Elements("CollectionValue"))
                        {
                            int Val = int.Parse(xVal.Value.ToString());
                            Values.Add(Val);
                        }
                        return Values.ToArray();
                    }

                    if (type == typeof(double[]))
                    {
                        List<double> Values = new List<double>();
                        foreach (XElement xVal in xProperty.Elements("CollectionValue"))
                        {
                            double Val = double.Parse(xVal.Value.ToString(CultureInfo.InvariantCulture));
                            Values.Add(Val);
                        }
                        return Values.ToArray();
                    }

                    // Strings are taken as they appear in the element, with no parsing.
                    if (type == typeof(string[]))
                    {
                        List<string> Values = new List<string>();
                        foreach (XElement xVal in xProperty.Elements("CollectionValue"))
                        {
                            string Val = xVal.Value.ToString();
                            Values.Add(Val);
                        }
                        return Values.ToArray();
                    }


                }
                else
                {
                    // DateTime values get their own conversion through ROC_ConvertDate instead of
                    // the generic converter below.
                    if (type == typeof(DateTime))
                        return ROC_ConvertDate(xProperty.Element("Value").Value.ToString());
                    // Covers enums, booleans and numbers by converting the Value child's text with
                    // invariant culture. For example, an int property with Value "42" yields 42. A
                    // missing Value child throws.
                    return System.ComponentModel.TypeDescriptor.GetConverter(type).ConvertFromString(null, CultureInfo.InvariantCulture, xProperty.Element("Value").Value.ToString());
                }
            // Reached only for array types other than the five handled above, so such properties
            // are assigned null.
            return null;
        }

        /// <summary>
        /// Finds the child element named after the property. If there is no such element, the
        /// property keeps its current value and the result is still Success, so a backup that lacks
        /// a property does not fail the restore. Null arguments, or any exception from parsing or
        /// from the Value setter, give RestoreFailed.
        /// </summary>
        private BackupRestoreStatusMessage ROCSetPropertyValue(HearingInstrumentProperty HiProp, XElement XProperties)
        {
            if (XProperties == null || HiProp == null)
                return BackupRestoreStatusMessage.RestoreFailed;
            try
            {
                XElement xProperty = XProperties.Element(HiProp.Name.ToString());
                if (xProperty != null)
                    HiProp.Value = ROCBuildPropertyValue(HiProp, xProperty);
            }
            catch
            {
                return BackupRestoreStatusMessage.RestoreFailed;
            }
            return BackupRestoreStatusMessage.Success;
        }

        /// <summary>
        /// A missing OsProgram/Properties section, a failed property or a bad program entry return
        /// RestoreFailed. Exceptions thrown along the way return RestoreDataFailed instead, so
        /// callers can tell structural gaps from parse failures.
        /// </summary>
        private BackupRestoreStatusMessage ROCRestorePresets(XElement presets, HearingInstrument HiDest)
        {
            BackupRestoreStatusMessage retMsg = BackupRestoreStatusMessage.RestoreDataFailed;
            if (presets == null)
                return BackupRestoreStatusMessage.RestoreFailed;
            try
            {
                //OsProgram
                XElement xOsProgram = presets.Element("OsProgram");
                XElement xOsProperties = null;
                if (xOsProgram != null)
                    xOsProperties = xOsProgram.Element("Properties");
                if (xOsProperties == null)
                    return BackupRestoreStatusMessage.RestoreFailed;
                //Restore OS properties (Binaural indipendent)
                foreach (HearingInstrumentProperty property in HiDest.HearingInstrumentProperties)
                {
                    // Skips read-only properties and those tied to logging, calibration,
                    // correction curves and device identity. Contains works on substrings, so any
                    // name holding "Calibrations" is skipped, while FirmwareRevision, Brand and
                    // ModelName must match exactly. DeviceCalibrationSetup is restored separately
                    // by ROCRestoreMsg.
                    if (!property.IsReadOnly &&
                        !property.Name.Contains("DataLogging.") &&
                        !property.Name.Contains("DeviceCalibrationSetup") &&
                        !property.Name.Contains("CorfigCorrectionCurve") &&
                        !property.Name.Contains("VentCorrectionCurve") &&
                        !property.Name.Equals("FirmwareRevision") &&
                        !property.Name.Equals("Brand") &&
                        !property.Name.Equals("ModelName") &&
                        !property.Name.Contains("Calibrations"))
                        if (ROCSetPropertyValue(property, xOsProperties) != BackupRestoreStatusMessage.Success)
                            return BackupRestoreStatusMessage.RestoreFailed;
                }

                // Now restore the user programs
                foreach (XElement xHiProgram in presets.Elements("Basic"))
                {
                    XElement xProperties = xHiProgram.Element("Properties");
                    if (xProperties == null)
                        return BackupRestoreStatusMessage.RestoreFailed;
                    ProgramType programType =
                        (ProgramType)Enum.Parse(typeof(ProgramType), xHiProgram.Element("ProgramType").Value.ToString());
                    // Any Basic entry whose ProgramType is not GlobalPropertiesProgram fails the
                    // whole restore rather than being skipped. An unknown type name makes
                    // Enum.Parse throw, which gives RestoreDataFailed.
                    if (programType != ProgramType.GlobalPropertiesProgram) return BackupRestoreStatusMessage.RestoreFailed;
                    // When CreateProgram returns null, the entry is passed over silently and the
                    // loop goes on to the next Basic element.
                    HearingInstrumentProgram desProgram = HiDest.Programs.CreateProgram(programType);
                    // restore non read only properties.
                    if (desProgram != null)
                    {
                        //Restore InputMode first
                        if (ROCSetPropertyValue(desProgram.Properties["InputMode"], xProperties) !=
                            BackupRestoreStatusMessage.Success)
                            return BackupRestoreStatusMessage.RestoreFailed;
                        //Restore remaining properties
                        foreach (HearingInstrumentProperty property in desProgram.Properties)
                        {
                            // InputMode was restored just above and is excluded here by substring,
                            // so each IsEnabled check sees the backup's input mode already
                            // applied. Disabled and read-only properties keep the values the new
                            // program was created with.
                            if (!property.IsReadOnly && !property.Name.Contains("InputMode") && property.IsEnabled &&
                                ROCSetPropertyValue(property, xProperties) != BackupRestoreStatusMessage.Success)
                                return BackupRestoreStatusMessage.RestoreFailed;
                        }
                        // PresetType is matched by enum name. A missing element or an unknown name
                        // throws and ends in RestoreDataFailed.
                        desProgram.PresetType =
                            (PresetType)
                            Enum.Parse(typeof(PresetType), xHiProgram.Element("PresetType").Value.ToString());
                    }
                }
                retMsg = BackupRestoreStatusMessage.Success;
            }
            catch
            {
                return BackupRestoreStatusMessage.RestoreDataFailed;
            }
            return retMsg;
        }

        /// <summary>
        /// If the ADL element is absent, the result is Success and nothing is written. An element
        /// that decodes to zero bytes is also skipped. Otherwise the bytes are placed in the
        /// storage layout with SetData, then written to the device over the channel; that order is
        /// required because WriteLayoutItem writes what the layout holds.
        /// </summary>
        private BackupRestoreStatusMessage ROCRestoreAdl(XElement adl, HearingInstrument hiDest, Channel channel)
        {
            BackupRestoreStatusMessage retMsg = BackupRestoreStatusMessage.RestoreDataFailed;
            try
            {
                if (adl != null)
                {
                    // Text that is not valid Base64 makes Convert.FromBase64String throw
                    // FormatException, which returns RestoreDataFailed.
                    byte[] adlArray = Convert.FromBase64String(adl.Value.ToString());
                    if (adlArray.Length != 0)
                    {
                        ADLLayoutDataHandler.SetData(hiDest.StorageLayout, adlArray);
                        ADLLayoutDataHandler.WriteLayoutItem(channel, hiDest.StorageLayout);
                    }
                }
                retMsg = BackupRestoreStatusMessage.Success;
            }
            catch
            {
                return BackupRestoreStatusMessage.RestoreDataFailed;
            }
            return retMsg;
        }

        /// <summary>
        /// DeviceCalibrationSetup is restored from the OS properties first, and its failure is
        /// reported as RestoreInvalidDeviceCalibrationSetup. DFS data is then handled only when a
        /// MSG element exists. It goes through a temporary SoundProcessing program that runs the
        /// DFS commands and is removed afterwards. When MSG is absent, or that program cannot be
        /// created, the Success from the calibration step is returned.
        /// </summary>
        private BackupRestoreStatusMessage ROCRestoreMsg(XElement MsgData, HearingInstrument hiDest, XElement xHiProperties, string DeviceName, Channel channel)
        {
            BackupRestoreStatusMessage retMsg = BackupRestoreStatusMessage.RestoreDataFailed;
            try
            {
                // Device setup calibration data
                retMsg = ROCSetPropertyValue(hiDest.Program.Properties["DeviceCalibrationSetup"], xHiProperties);
                if (retMsg != BackupRestoreStatusMessage.Success) return BackupRestoreStatusMessage.RestoreInvalidDeviceCalibrationSetup; 
                if (MsgData != null)
                {

                    string strInitDfsData = MsgData.Value.ToString();
                    //create another program to commit the DFS Calibration data, the Algo program is used since the Os program is readonly
                    HearingInstrumentProgram programDSS = hiDest.Programs.CreateProgram(ProgramType.SoundProcessing);
                    if (programDSS != null)
                    {
                        // When data is present it is first stored with SetInitializationData and
                        // then committed over the channel with CommitDfsInit; the helper program
                        // is removed afterwards. When the MSG text is empty, ResetInitData runs
                        // instead.
                        if (!string.IsNullOrEmpty(strInitDfsData) && strInitDfsData.Length > 0)
                        {
                            // Picks a conversion by the string length and the device kind. Data
                            // shorter than 1266 characters for a device that is not an old
                            // Palpatine Sydney device is converted to the current format. Data of
                            // exactly 1266 characters for an old device is converted to the old
                            // format. Every other combination is sent unchanged; for example, 1266
                            // characters for a newer device passes as it is.
                            if (strInitDfsData.Length < 1266 && !RatatoskUtilities.IsOldPalpatineSydneyDevice(DeviceName))
                            {
                                strInitDfsData = RatatoskUtilities.ConvertToCurrentDFSRawData(strInitDfsData);
                            }
                            else if (strInitDfsData.Length == 1266 && RatatoskUtilities.IsOldPalpatineSydneyDevice(DeviceName))
                            {
                               strInitDfsData =  RatatoskUtilities.ConvertCurrentDFSRawDataToOldPalpatineRawData(strInitDfsData);
                            }

                            // Get the params resources for the DFS set data
                            programDSS.Commands["DfsInitialization.SetInitializationData"].Execute(strInitDfsData);
                            // Commit the DFS Data
                            programDSS.Commands["DfsInitialization.CommitDfsInit"].Execute(channel, hiDest);
                            // Once done will remove the Algo program from the Device
                            hiDest.Programs.RemoveProgram(programDSS);
                        }
                        else
                        {
                            //reset after restoring where DFSdata does not exists on the backup
                            programDSS.Commands["DfsInitialization.ResetInitData"].Execute(channel, hiDest);
                            hiDest.Programs.RemoveProgram(programDSS);
                        }
                        retMsg = BackupRestoreStatusMessage.Success;
                    }
                }
            }
            catch
            {
                return BackupRestoreStatusMessage.RestoreDataFailed;
            }
            return retMsg;
        }

        /// <summary>
        /// Parses each Accessory element into a type, matched by enum name, and an integer network
        /// address. The full list is then written in one call to the static
        /// HearingInstrument.WritePairingTable; hiDest is only null-checked. An empty Accessories
        /// element writes an empty list. An absent element gives Success without writing.
        /// </summary>
        private BackupRestoreStatusMessage ROCRestoreAccessories(XElement XAccessories, HearingInstrument hiDest)
        {
            BackupRestoreStatusMessage retMsg = BackupRestoreStatusMessage.RestoreDataFailed;
            try
            {
                if (XAccessories != null && hiDest != null)
                {
                    List<Accessory> accessories = new List<Accessory>();
                    foreach (XElement accessory in XAccessories.Elements("Accessory"))
                    {
                        AccessoryType accessoryType =
                            (AccessoryType)Enum.Parse(typeof(AccessoryType), accessory.Element("AccessoryType").Value.ToString());
                        NetworkAddress networkAddress = new NetworkAddress(int.Parse(accessory.Element("NetworkAddress").Value.ToString()));
                        Accessory acc = new Accessory(accessoryType, networkAddress);
                        accessories.Add(acc);
                    }
                    // Runs only after every entry has parsed, so a bad entry throws before
                    // anything is written and returns RestoreDataFailed.
                    HearingInstrument.WritePairingTable(accessories);
                }
                retMsg = BackupRestoreStatusMessage.Success;
            }
            catch
            {
                retMsg = BackupRestoreStatusMessage.RestoreDataFailed;
            }
            return retMsg;
        }

        /// <summary>
        /// Sets Os.WirelessMode to one of three values and runs after ROCRestorePresets, so it
        /// replaces whatever mode the presets restored. For example, wireless enabled on platform
        /// P1 with no PushButton option, but with an Os.ButtonShortEvent property present, gives
        /// FlightModeButtonInitiated.
        /// </summary>
        private void ROCForceFlightMode (HearingInstrument HI)
        {
            if (HI != null)
            {
                // This is the value kept when IsWirelessEnabled is false.
                string mode = "FlightModeDisabled";
                //if atleast one flightmode supporte enabled in OS 
                if (IsWirelessEnabled(HI))
                {
                    mode = "FlightModeNotButtonInitiated";
                    //the device supports button initiated flightmode on Platform <= P2 and device options supports it
                    DeviceNameComponents dnComponents = GetDeviceNamesComponents(HI.StorageLayout.ProductIdentificationItem.DeviceName);
                    if (!string.IsNullOrEmpty(dnComponents.Platform))
                    {
                        // Button-initiated mode is considered only for the P2, PPrime and P1
                        // platforms. Other platforms, or an empty platform component, stay at
                        // FlightModeNotButtonInitiated.
                        if ((ROCIsP2(dnComponents.Platform) || ROCIsPPrime(dnComponents.Platform) || ROCIsP1(dnComponents.Platform)))
                        {
                            if (HasDeviceOption(HI.StorageLayout.ProductIdentificationItem.OptionsForDevice, DeviceOptions.PushButton) || HasMultiButtonSupport(HI))
                                mode = "FlightModeButtonInitiated";
                        }
                    }
                }

                // The value is written only when the lookup yields a property.
                var mProp = HI.HearingInstrumentProperties["Os.WirelessMode"];
                if (mProp != null)
                    mProp.Value = mode;
            }
        }

        /// <summary>
        /// Same pattern as ROCRestoreAdl, but it has no zero-length check. An absent element gives
        /// Success without writing, and the caller then rebuilds the InfoSpace from audiograms
        /// instead.
        /// </summary>
        private BackupRestoreStatusMessage ROCRestoreInfoSpace(XElement InfoSpace, HearingInstrument hiDest, Channel channel)
        {
            BackupRestoreStatusMessage retMsg = BackupRestoreStatusMessage.RestoreDataFailed;
            try
            {
                if (InfoSpace != null && hiDest != null && channel != null)
                {
                    byte[] bInfoSpace = Convert.FromBase64String(InfoSpace.Value.ToString());
                    if (bInfoSpace != null)
                    {
                        FittingSoftwareInfoSpaceHandler.SetData(hiDest.StorageLayout, bInfoSpace);
                        FittingSoftwareInfoSpaceHandler.WriteLayoutItem(channel, hiDest.StorageLayout);
                    }
                }
                retMsg = BackupRestoreStatusMessage.Success;
            }
            catch
            {
                return BackupRestoreStatusMessage.RestoreDataFailed;
            }
            return retMsg;
        }

		/// <summary>
		/// Same pattern as ROCRestoreInfoSpace but uses the data-item handler. It is reached only
		/// for backups identified by the Palpatine4 identity element.
		/// </summary>
		private BackupRestoreStatusMessage ROCRestoreAlgoInfoSpace(XElement InfoSpace, HearingInstrument hiDest, Channel channel)
		{
			BackupRestoreStatusMessage retMsg = BackupRestoreStatusMessage.RestoreDataFailed;
			try
			{
				if (InfoSpace != null && hiDest != null && channel != null)
				{
					byte[] bInfoSpace = Convert.FromBase64String(InfoSpace.Value.ToString());
					if (bInfoSpace != null)
					{
						FittingSoftwareDataItemInfoSpaceHandler.SetData(hiDest.StorageLayout, bInfoSpace);
						FittingSoftwareDataItemInfoSpaceHandler.WriteLayoutItem(channel, hiDest.StorageLayout);
					}
				}
				retMsg = BackupRestoreStatusMessage.Success;
			}
			catch
			{
				return BackupRestoreStatusMessage.RestoreDataFailed;
			}
			return retMsg;
		}

		private void ROCPerformRestoreDeviceFromFile(object sender, DoWorkEventArgs e)
        {
            // The argument order (side, file name, serial-number flag) must match the list built
            // in ROCRestoreDeviceFromFileAsync. The returned status becomes e.Result for the
            // completion handler.
            List<object> Args = (List<object>)e.Argument;
            e.Result = ROCRestoreDeviceFromFile((EarSide)Args[0], Args[1].ToString(), (bool)Args[2]);
        }

        /// <summary>
        /// Builds InfoSpace bytes from the four audiogram curve properties and writes them through
        /// the same handler as ROCRestoreInfoSpace. It runs after ROCRestorePresets, so the curves
        /// read here are the ones just set from the backup wherever the file held them. A null
        /// instrument or channel gives Success without writing.
        /// </summary>
        private BackupRestoreStatusMessage ROCRestoreP1Audiograms(HearingInstrument hi, Channel channel)
        {
            if (hi != null && channel != null)
            {
                try
                {
                    // The ear side comes from the device's stored product identification, not from
                    // the side the caller asked to restore.
                    EarSide side = hi.StorageLayout.ProductIdentificationItem.Side == Side.Right ? EarSide.RIGHT_EAR : EarSide.LEFT_EAR;
                    DateTime date = hi.StorageLayout.ProductIdentificationItem.DateModified.Date;

                    Dictionary<string, Curve[]> propCurves = new Dictionary<string, Curve[]>();
                    // A property whose value is not a Curve[] makes the cast throw, and the catch
                    // returns RestoreDataFailed.
                    propCurves.Add("FittingSoftwareData.AudiogramThr", (Curve[])hi.HearingInstrumentProperties["FittingSoftwareData.AudiogramThr"].Value);
                    propCurves.Add("FittingSoftwareData.AudiogramBCL", (Curve[])hi.HearingInstrumentProperties["FittingSoftwareData.AudiogramBCL"].Value);
                    propCurves.Add("FittingSoftwareData.AudiogramLDL", (Curve[])hi.HearingInstrumentProperties["FittingSoftwareData.AudiogramLDL"].Value);
                    propCurves.Add("FittingSoftwareData.AudiogramMCL", (Curve[])hi.HearingInstrumentProperties["FittingSoftwareData.AudiogramMCL"].Value);
                    // Receives both the date-only part of DateModified and the full timestamp.
                    byte[] bInfoSpace =
                        InfoSpaceHelper.ConvertToInfoSpaceStorage(side, propCurves, date, hi.StorageLayout.ProductIdentificationItem.DateModified);
                    if (bInfoSpace != null)
                    {
                        FittingSoftwareInfoSpaceHandler.SetData(hi.StorageLayout, bInfoSpace);
                        FittingSoftwareInfoSpaceHandler.WriteLayoutItem(channel, hi.StorageLayout);
                    }
                }
                catch
                {
                    return BackupRestoreStatusMessage.RestoreDataFailed;
                }
            }
            return BackupRestoreStatusMessage.Success;
        }

        /// <summary>
        /// Runs the whole restore synchronously on the worker thread. Any early return skips
        /// FinalProgramming. TotalTasks is a fixed 18 used only to scale the progress percentage.
        /// </summary>
        BackupRestoreStatusMessage ROCRestoreDeviceFromFile(EarSide side, string FileName, bool RestoreSerialNumber)
        {
            bool isRaw = false;
            double TaskCount = 0;
            double TotalTasks = 18;
            string Message = side == EarSide.LEFT_EAR ? "Restoring the left ear instrument ..." : "Restoring the right ear instrument ...";
            UpdateProgress(++TaskCount, TotalTasks, Message);
            Channel channel = null;
            BackupRestoreStatusMessage retMsg = BackupRestoreStatusMessage.Success;
            XElement xBackup = null;
            ProductIdentificationItem pi = null;
            try
            {
                // A missing file returns RestoreAbortedFileNotFound. A file that exists but is not
                // well-formed XML makes XElement.Load throw and returns RestoreAbortedFileFormat.
                UpdateProgress(++TaskCount, TotalTasks, "Loading file");
                if (File.Exists(FileName))
                    xBackup = XElement.Load(FileName);
                else
                    return BackupRestoreStatusMessage.RestoreAbortedFileNotFound;
            }
            catch
            {
                return BackupRestoreStatusMessage.RestoreAbortedFileFormat;
            }

            try
            {
                //Partial backup Checkings
                XElement xIdentity = xBackup.Element("CyveZo.Ratatosk.NvramLayout.ProductIdentificationItem");
                // The NvramLayout identity element is tried first. The Palpatine4 element is the
                // fallback, and finding it sets isRaw, which turns on the algo InfoSpace restore
                // at the end. If neither is present, the file is rejected as the wrong format.
                if (xIdentity == null)
                {
                    xIdentity = xBackup.Element("CyveZo.Ratatosk.Platforms.OperatingSystem.Palpatine4.ProductIdentificationItem");
                    if (xIdentity == null)
                        return BackupRestoreStatusMessage.RestoreAbortedFileFormat;
                    isRaw = true;
                }

                // Sections missing from the file come back as null. Each helper then decides how
                // to treat them: a null ADL, accessories or InfoSpace section counts as Success,
                // and a null MSG section skips the DFS data.
                XElement xHiMsg = xBackup.Element("MSG");
                XElement xHiAccessories = xBackup.Element("Accessories");
                XElement xRawInfoSpace = xBackup.Element("RawInfoSpaceStorage");
				XElement xAlgoRawInfoSpace = xBackup.Element("AlgoRawInfoSpaceStorage");
                XElement xPresets = xBackup.Element("HearingInstrumentPrograms");
                XElement xADL = xBackup.Element("ADL");
                HearingInstrument hiDestination = null;
                UpdateProgress(++TaskCount, TotalTasks, "Creating HI");
                // Setup the channel
                channel = SetupChannel(side);
                // Setting up the channel, then detecting the product identification, must succeed
                // before an instrument is created, because creation uses the detected CdiId.
                if (channel == null) return BackupRestoreStatusMessage.ChannelNotCreated;
                // Identify the HI
                pi = DetectProductIdentification(side, channel);
                if (pi == null)
                    return BackupRestoreStatusMessage.NoDeviceAttached;
                // Creates an instance of the HI from the HI Library
                retMsg = ROCCreateHearingInstrument(xBackup, pi.CdiId, out hiDestination);
                // The instrument is created from the backup's contents and the detected device's
                // CdiId.
                if (retMsg != BackupRestoreStatusMessage.Success) return retMsg;

                // connect with allowMnaipulate as false
                // connect with formatNVRAM false
                retMsg = ROCBackupRestoreConnect(ref TaskCount, TotalTasks, side, pi, hiDestination, false, channel);

                // ROCBackupRestoreConnect advances TaskCount through ref, so the progress steps
                // after it continue from its count.
                if (retMsg != BackupRestoreStatusMessage.Success)
                    return retMsg;
                // removing existing presets to overwrite
                List<HearingInstrumentProgram> programs = hiDestination.Programs.ToList();
                foreach (HearingInstrumentProgram program in programs)
                {
                    hiDestination.Programs.RemoveProgram(program);
                }

                // set the old PI on the NVRAM. Messages do not record the serial number in NVRAM (due to OS bug).
                // PI restore also restores the flight mode as read in .ssp file 
                // since then flight mode will have the ready only attribute in .ssp file
                UpdateProgress(++TaskCount, TotalTasks, "Setting Product Identification");
                // RestoreSerialNumber comes from the public entry point, where it defaults to
                // false.
                ROCRestoreProductIdentification(hiDestination, xIdentity, pi, RestoreSerialNumber);
                if (retMsg != BackupRestoreStatusMessage.Success) return retMsg;
                // The Custom Message data has to get into nvram before the DFS data,
                // which can be done only after restoring the PI, else an exception is raised.
                // restore ADL
                UpdateProgress(++TaskCount, TotalTasks, "restoring ADL");
                retMsg = ROCRestoreAdl(xADL, hiDestination, channel);
                if (retMsg != BackupRestoreStatusMessage.Success) return retMsg;
                // Restore dfs Calibration Data
                UpdateProgress(++TaskCount, TotalTasks, "restoring DFS calibration");
                // HearingInstrumentPrograms and its OsProgram child are required here. If either
                // is absent, the dereference throws and the catch below returns RestoreDataFailed.
                XElement xOsProgram = xPresets.Element("OsProgram");
                XElement xHiOsProperties = xOsProgram.Element("Properties");
                // Runs after product identification and ADL, as the comment above requires. It
                // gets the device name so the DFS data can be converted for old or current
                // devices.
                retMsg = ROCRestoreMsg(xHiMsg, hiDestination, xHiOsProperties, pi.DeviceName, channel);
                if (retMsg != BackupRestoreStatusMessage.Success) return retMsg;
                // Restore the accessories
                UpdateProgress(++TaskCount, TotalTasks, "restoring Accessories");
                retMsg = ROCRestoreAccessories(xHiAccessories, hiDestination);
                if (retMsg != BackupRestoreStatusMessage.Success) return retMsg;
                // Restore the InfoSpace
                UpdateProgress(++TaskCount, TotalTasks, "restoring JALLERIX InfoSpace");
                // When the file has no RawInfoSpaceStorage this writes nothing, and the P1
                // audiogram step below fills the InfoSpace instead.
                retMsg = ROCRestoreInfoSpace(xRawInfoSpace, hiDestination, channel);
                if (retMsg != BackupRestoreStatusMessage.Success) return retMsg;
                // Restore the presets
                UpdateProgress(++TaskCount, TotalTasks, "restoring Presets");
                retMsg = ROCRestorePresets(xPresets, hiDestination);
                if (retMsg != BackupRestoreStatusMessage.Success) return retMsg;

				// set flight mode button-initiated if P2 BTE and supports button
                UpdateProgress(TaskCount, TotalTasks, "Setting Flight Mode");
                // Must follow ROCRestorePresets, because it overwrites Os.WirelessMode with a
                // value computed from the device name and options.
                ROCForceFlightMode(hiDestination);

                // When don't have raw InfoSpace, restore the P1 audiograms
                if (xRawInfoSpace == null)
                {
                    // Reached only when the backup has no raw InfoSpace. The audiograms are taken
                    // from the properties the presets step restored.
                    UpdateProgress(++TaskCount, TotalTasks, "restoring P1 Audiograms");
                    retMsg = ROCRestoreP1Audiograms(hiDestination, channel);
                    if (retMsg != BackupRestoreStatusMessage.Success) return retMsg;
                }

				// Restore algo raw data
                if (isRaw)
                {
                    // Restore the Algo InfoSpace
                    UpdateProgress(++TaskCount, TotalTasks, "restoring Algo InfoSpace");
                    // Reached only for backups identified by the Palpatine4 element.
                    retMsg = ROCRestoreAlgoInfoSpace(xAlgoRawInfoSpace, hiDestination, channel);
                    if (retMsg != BackupRestoreStatusMessage.Success) return retMsg;
                }
            }
            catch
            {
                // Any exception thrown by the steps above ends the restore here, without
                // FinalProgramming.
                return BackupRestoreStatusMessage.RestoreDataFailed;
            }
            // Finalize
            // FinalProgramming must close session , CurrentHI and all to write in NVRAM (Backup and assign)
            try
            {
                UpdateProgress(++TaskCount, TotalTasks, "Finalizing");
                // Writes the session to NVRAM through _CommunicationDevice. A failure changes the
                // result to RestoreRoutinesFailed, but the completion message below is still
                // reported.
                HearingInstrument.FinalProgramming(_CommunicationDevice);
            }
            catch (Exception)
            {
                retMsg = BackupRestoreStatusMessage.RestoreRoutinesFailed;
                UpdateProgress(TotalTasks, TotalTasks, "err - Something has gone wrong");
            }
            UpdateProgress(TotalTasks, TotalTasks, "Restoring process completed");
            return retMsg;
        }

        private void UpdateProgress(double TaskCount, double TotalTasks, string Message)
        {
            // Nothing is reported once cancellation is pending. The pre-increment applies to the
            // local copy, so the percentage is one step ahead of the count passed in; for example,
            // TaskCount 1 of 18 gives 100 × 2 / 18 ≈ 11.1 before ConvertToInt. Messages are sent
            // with the prefix "Fuse : ".
            if (!AsyncManager.IsCancelPending)
                AsyncManager.UpdateProgress(
                    ConvertToInt(100 * ++TaskCount / TotalTasks),
                    "Fuse : " + Message);
        }
        #endregion Private Methods

        #region Internal Methods
        /// <summary>
        /// True when any bit of option is set in Options. For example, Options 6 (binary 110) and
        /// option 4 give 6 &amp; 4 = 4, which is greater than 0, so the result is true.
        /// </summary>
        public static bool HasDeviceOption(int Options, DeviceOptions option)
        {
            return (Options & (int)option) > 0;
        }

		/// <summary>
		/// Decides from the FormFactor component of the device name. An empty form factor gives
		/// false.
		/// </summary>
		public static bool IsWirelessDeviceName(string DeviceName)
		{
			DeviceNameComponents dnComponents = GetDeviceNamesComponents(DeviceName);
			var formFactorString = dnComponents.FormFactor;
		    if (!string.IsNullOrEmpty(formFactorString))
		    {
		        // must support new flight mode pro : Accessory buttons
		        if (ROCIsP1(dnComponents.Platform))
		        {
		            // P1 devices count as wireless when the form factor contains "_WL_" anywhere.
		            if (formFactorString.Contains("_WL_"))
		                return true;
		        }
		        else
		        {
                    // Other platforms count as wireless when the form factor is longer than four
                    // characters and the character four places from its end is "W". For example,
                    // "BTEW123" has length 7, so index 3 is checked, which is "W", giving true.
                    if (formFactorString.Count() > 4 && string.Compare(formFactorString.Substring(formFactorString.Count() - 4, 1), "W") == 0)
		                return true;
		        }
		    }
			return false;
		}

		/// <summary>
		/// True only when the active program has Os.WirelessMode and that value, upper-cased
		/// invariantly, is not "DISABLED". A missing program or property gives false.
		/// </summary>
		public static bool IsWirelessEnabled(HearingInstrument HI)
		{
			var ret = false;
			if (HI != null)
			{
				var program = HI.Program;
				if (program != null && program.Properties.ContainsKey("Os.WirelessMode") && ((program.Properties["Os.WirelessMode"].Value).ToString()).ToUpperInvariant() != "DISABLED")
					ret = true;
			}
			return ret;
		}

		public static bool HasMultiButtonSupport(HearingInstrument HI)
		{
			if (HI != null)
			{
				// Any one of these six button-event properties counts as multi-button support. The
				// check looks only at key presence, not at the values.
				if (HI.HearingInstrumentProperties.Keys.Contains("Os.VolumeDownLongEvent") ||
					HI.HearingInstrumentProperties.Keys.Contains("Os.VolumeUpLongEvent") ||
					HI.HearingInstrumentProperties.Keys.Contains("Os.ButtonLongEvent") ||
					HI.HearingInstrumentProperties.Keys.Contains("Os.VolumeDownShortEvent") ||
					HI.HearingInstrumentProperties.Keys.Contains("Os.VolumeUpShortEvent") ||
					HI.HearingInstrumentProperties.Keys.Contains("Os.ButtonShortEvent"))
					return true;
			}
			return false;
		}

        #endregion Internal Methods

        #region Public Methods

        /// <summary>
        /// Returns BackupStarted as soon as the work is scheduled. The real restore result reaches
        /// ROCRestoreProcessCompleted through the worker's e.Result.
        /// </summary>
        public BackupRestoreStatusMessage ROCRestoreDeviceFromFileAsync(EarSide side, string FileName, bool RestoreSerialNumber = false)
        {
            BackupRestoreStatusMessage res = BackupRestoreStatusMessage.BackupStarted;
            // Only checks that the file name is not blank and that the side is right or left;
            // whether the file exists is checked later on the worker. Anything else returns
            // RestoreInvalidParameters and schedules nothing.
            if (!string.IsNullOrWhiteSpace(FileName) && (side == EarSide.RIGHT_EAR || side == EarSide.LEFT_EAR))
            {
                // The last argument to Run is passed as false.
                AsyncManager.Run(
                    new DoWorkEventHandler(ROCPerformRestoreDeviceFromFile),
                    ProgressChanged,
                    ROCRestoreProcessCompleted,
                    new List<object>
                        {
                            side,
                            FileName,
                            RestoreSerialNumber
                        },
                    false);
            }
            else
                res = BackupRestoreStatusMessage.RestoreInvalidParameters;
            return res;
        }

        /// <summary>
        /// Only sets _IsCommunicationRefreshNeeded; no refresh takes place during this call.
        /// </summary>
        public void ForceCommunciationDevicesRefresh()
        {
            _IsCommunicationRefreshNeeded = true;
        }

		#endregion Public Methods
    }
}

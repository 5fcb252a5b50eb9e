/*
 * Backs up one ear's hearing instrument to an XML file, reads its programming software details,
 * and works out which device GUID to use for a backed-up or connected instrument. A backup, run in
 * the background by ROCBackUpDeviceToFileAsync, goes through these steps: SetupChannel opens and
 * boots a channel for one ear. DetectProductIdentification reads the instrument's identity.
 * DetermineDeviceID maps it to a device GUID using the InfoSpace data and the Roc.xml table beside
 * the main executable. ROCBackupRestoreConnect connects and checks the instrument before its data
 * is read and written out. The restore-side helpers rebuild the product identification and device
 * name from a backup element. All of these share _CommunicationDevice and the InfoSpaceService
 * caches, which must be read for a side before the software name and version are looked up.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;

using CyveZo.Fuse.Common;
using CyveZo.Fuse.Config;
using CyveZo.Ratatosk;
using CyveZo.Ratatosk.NvramLayout;
using CyveZo.Ratatosk.Product;

namespace CyveZo.Fuse.DeviceAccessLayer
{
    public partial class DeviceManager
    {
        #region ROC private methods

        /// <summary>
        /// Shared connect step for backup and restore. Connects the channels, associates the
        /// instrument on the requested side, connects it, then checks the battery and, when asked,
        /// the boot flag. Returns at the first failing check with its matching status. TaskCount is
        /// passed by ref, so the caller's counter advances by the three increments made here.
        /// </summary>
        private BackupRestoreStatusMessage ROCBackupRestoreConnect(ref double TaskCount, double TotalTask, EarSide side, ProductIdentificationItem productIdentification, HearingInstrument Hi, bool CheckBootFlag, Channel channel)
        {
            if (Hi == null || channel == null)
                return BackupRestoreStatusMessage.Unknown;

            // The identification goes only into the slot for the requested ear; the other slot
            // gets null.
            IProductIdentifier productIdentifierRight = side == EarSide.RIGHT_EAR ? productIdentification : null;
            IProductIdentifier productIdentifierLeft = side == EarSide.LEFT_EAR ? productIdentification : null;

            UpdateProgress(++TaskCount, TotalTask, "Conecting channel");
            ConnectChannels(_CommunicationDevice, productIdentifierRight, productIdentifierLeft);
            UpdateProgress(++TaskCount, TotalTask, "Associating channel");
            if (side == EarSide.RIGHT_EAR)
                HearingInstrument.Associate(_CommunicationDevice, Hi, null);
            else
                HearingInstrument.Associate(_CommunicationDevice, null, Hi);

            UpdateProgress(++TaskCount, TotalTask, "Connecting Hearing Instrument");
            Hi.Connect(channel);
            if (!Hi.IsConnected)
                return BackupRestoreStatusMessage.Failed;

            // check battery
            if(CheckLowBat(channel, Hi) != CommunicationStatusMessage.Success)
                return BackupRestoreStatusMessage.BatteryLow;
            // TaskCount is not incremented here, so this message reuses the previous step's
            // progress value.
            UpdateProgress(TaskCount, TotalTask, "Battery OK");

            // check bootflag
            if (CheckBootFlag)
            {
                // The boot flag is only checked when CheckBootFlag is set; any value other than
                // BootOk stops the connect with the BootFlag status.
                FuseDoNotBootFlag bootFlag = DetectDoNotBootFlag(side);
                if (bootFlag != FuseDoNotBootFlag.BootOk)
                {
                    UpdateProgress(TaskCount, TotalTask, "BootFlag not OK" + bootFlag.ToString());
                    return BackupRestoreStatusMessage.BootFlag;
                }
                UpdateProgress(TaskCount, TotalTask, "BootFlag OK");
            }

            return BackupRestoreStatusMessage.Success;
        }

        /// <summary>
        /// Reads the programming software name, first from the side's AlgoInfoSpace and then, if
        /// that gives null or empty text, from the InfoSpace entry for the serial number. Both
        /// spaces must already have been read for this side and serial. Null from both gives an
        /// empty string.
        /// </summary>
        private string GetProgrammingSoftwareName(EarSide side, string serialNumber)
        {
            object pswName = InfoSpaceService.AlgoInfoSpace.GetFittingSoftWareDataItem(side, "FittingSoftwareData.ProgrammingSoftware");
            // try infoSpace.
            if ((pswName == null) || string.IsNullOrEmpty(pswName.ToString()))
            {
                pswName = InfoSpaceService.InfoSpace.GetFittingSoftWareDataItem(serialNumber, "FittingSoftwareData.ProgrammingSoftware");
            }

            if (pswName == null)
                return string.Empty;
            return pswName.ToString();
        }

        /// <summary>
        /// Same two-step lookup as GetProgrammingSoftwareName, for the programming software version
        /// key.
        /// </summary>
        private string GetProgrammingSoftwareVersion(EarSide side, string serialNumber)
        {
            object pswVersion = InfoSpaceService.AlgoInfoSpace.GetFittingSoftWareDataItem(side, "FittingSoftwareData.ProgrammingSoftwareVersion");
            // try infoSpace.
            if ((pswVersion == null) || string.IsNullOrEmpty(pswVersion.ToString()))
            {
                pswVersion = InfoSpaceService.InfoSpace.GetFittingSoftWareDataItem(serialNumber, "FittingSoftwareData.ProgrammingSoftwareVersion");
            }

            if (pswVersion == null)
                return string.Empty;
            return pswVersion.ToString();

        }

        /// <summary>
        /// Maps a device GUID to its device ID string using the Roc.xml entries whose JALLERIXName
        /// exactly matches jallerixName. The first matching entry that lists the GUID supplies the
        /// ID. If nothing matches, or any GUID text fails Guid.Parse and the exception is
        /// swallowed, the GUID's own text is returned instead.
        /// </summary>
        private string ROC_DetermineDeviceID(ROC_HiIds Ids, Guid origGuid, string jallerixName)
        {
            string res = origGuid.ToString();
            try
            {
                // The name match is case-sensitive.
                List<ROC_JALLERIX> jallerixList = Ids.IdsList.FindAll(x => string.Equals(x.JALLERIXName, jallerixName));

                if (jallerixList != null && jallerixList.Count > 0)
                {
                    //check if origGUID is on this JALLERIX list
                    ROC_JALLERIX curfsw = jallerixList.FirstOrDefault(y => y.Devices.Any(x => Guid.Parse(x.GUID) == origGuid));
                    if (curfsw != null && curfsw.Devices != null && curfsw.Devices.Count > 0)
                    {
                        ROC_Device device = curfsw.Devices.FirstOrDefault(x => Guid.Parse(x.GUID) == origGuid);
                        if (device != null)
                            res = device.ID;
                    }
                }
            }
            catch
            {
            }
            return res;
        }

        /// <summary>
        /// Finds the GUID for a device ID among the entries with the given name whose version is at
        /// or below jallerixVersion. For example, entries 1.0 and 2.0 with an installed version of
        /// 1.5 keep only 1.0. The last remaining entry in list order that lists the ID (compared
        /// case-insensitively) supplies the GUID. Any failure while searching or parsing leaves the
        /// original GUID as the result.
        /// </summary>
        private Guid ROC_DetermineNewGuid(ROC_HiIds ids, string ratatoskDeviceId, string jallerixName, Version jallerixVersion, Guid origHIGuid)
        {
            Guid resGuid = origHIGuid;
            try
            {
                List<ROC_JALLERIX> jallerixList = ids.IdsList.FindAll(x => string.Equals(x.JALLERIXName, jallerixName) && Version.Parse(x.JALLERIXVersion) <= jallerixVersion);

                if (jallerixList != null && jallerixList.Count > 0)
                {
                    // get last a jallerix with device name
                    ROC_JALLERIX maxIdentificationJALLERIX = jallerixList.LastOrDefault(y => y.Devices.Any(x => string.Equals(x.ID.ToUpper(), ratatoskDeviceId.ToUpper())));
                    if (maxIdentificationJALLERIX.Devices != null && maxIdentificationJALLERIX.Devices.Count > 0)
                    {
                        ROC_Device device = maxIdentificationJALLERIX.Devices.FirstOrDefault(x => string.Equals(x.ID.ToUpper(), ratatoskDeviceId.ToUpper()));
                        if (device != null)
                            resGuid = Guid.Parse(device.GUID);
                    }
                }
            }
            catch
            {
            }

            return resGuid;

        }


        /// <summary>
        /// Rewrites a minor version above 10 that ends in 5 into two parts. For example, 3.105.13
        /// has Minor 105, and 105 % 10 == 5, so the result is new Version(3, 10, 5, 13), that is
        /// 3.10.5.13. Versions with Minor of 10 or less, or a Minor not ending in 5, come back
        /// unchanged.
        /// </summary>
        private Version ROC_ConvertVersion(Version OrigVersion)
        {
            // handle problem with minor 5 not converted to paralle as such 3.105.13 should have been 3.15.5.13 , but problems brings it to 3.1.1.13 instead 
            if (OrigVersion.Minor > 10)
            {
                if (((OrigVersion.Minor % 10) == 5))
                {
                    OrigVersion = new Version(OrigVersion.Major, OrigVersion.Minor / 10, 5, OrigVersion.Build);
                }
            }
            return OrigVersion;
        }

        /// <summary>
        /// Appends "_BDG" to the device ID only when the ID appears in the DualGuidList
        /// (case-insensitive) and the price point is BDT, BDP or BDB in any case. For example, ID
        /// "X1" with price point "bdp" becomes "X1_BDG". Otherwise the ID is returned as given.
        /// </summary>
        private string ROC_ConvertBudgetId(ROC_HiIds ids, string PricePoint, string ratatoskDeviceId)
        {
            if ((ids.DualGUIDS != null) && (ids.DualGUIDS.DualGuidList != null) && (ids.DualGUIDS.DualGuidList.Count > 0) && ids.DualGUIDS.DualGuidList.Any(x => string.Equals(x.ID.ToUpper(), ratatoskDeviceId.ToUpper())))
            {
                if (string.Equals(PricePoint.ToUpper(), "BDT") || string.Equals(PricePoint.ToUpper(), "BDP") || string.Equals(PricePoint.ToUpper(), "BDB"))
                    return ratatoskDeviceId + "_BDG";
            }
            return ratatoskDeviceId;
        }



        /// <summary>
        /// Reads the product identification over the channel and stamps it with the requested ear.
        /// A null channel or a failed detection returns null.
        /// </summary>
        private ProductIdentificationItem DetectProductIdentification(EarSide side, Channel channel)
        {
            ProductIdentificationItem productIdentification = null;

            // Translates the EarSide into the Ratatosk side value that gets written into
            // DetectedSide below.
            Ratatosk.Side detectedSide = side == EarSide.RIGHT_EAR ? CyveZo.Ratatosk.Side.Right : CyveZo.Ratatosk.Side.Left;

            if (channel != null)
            {
                productIdentification = HearingInstrument.DetectProductIdentification(channel);
                // although documented, ProductIdentification.DetectedSide should be set by the channel detection, but it is set to side undefiend always
                if (productIdentification != null)
                    productIdentification.GetType().GetProperty("DetectedSide").GetSetMethod(true).Invoke(productIdentification, new object[] { detectedSide });
            }
            return productIdentification;
        }

        /// <summary>
        /// Selects the communication device, then creates and boots a channel for a single ear.
        /// NO_EARS and BOTH_EARS get no channel and return null, which callers report as NoData.
        /// </summary>
        private Channel SetupChannel(EarSide side)
        {
            Channel channel = null;
            SetCommunicationDevice("SpeedLink:0");
            if (side != EarSide.NO_EARS && side != EarSide.BOTH_EARS)
            {
                channel = RatatoskProduct.CreateChannel(_CommunicationDevice, side);
                if (channel != null)
                {
                    channel.Boot(Ratatosk.BootType.Normal);
                }
            }
            return channel;
        }

        /// <summary>
        /// Runs a full backup of one ear to FileName. Returns a specific status at the first failed
        /// precondition (channel, identification, DateModified, GUID, instrument creation,
        /// connect). Any exception outside the file-writing block turns into Failed.
        /// </summary>
        private BackupRestoreStatusMessage ROCBackUpDeviceToFile(EarSide side, string FileName)
        {
            BackupRestoreStatusMessage BackupRestoreStatus = BackupRestoreStatusMessage.Success;
            string ProcesssString = side == EarSide.LEFT_EAR ? "Backing up the left ear instrument ..." : "Backing up the right ear instrument ...";
            HearingInstrument HearingInstrument = null;

            // The counter is shared with ROCBackupRestoreConnect by ref, so its increments count
            // towards the same total.
            double TaskCount = 0;
            // hard coding this to 18 - if you change any amount of progresses tasks in this old method you should change total here!!
            // numbering below describes the idividual tasks but will definelty not match the total tasks count!! do this later if needs be
            // 1 reading productionInfo
            // 2 creating hi
            // 3 connect
            // 8 reading infospace and and reading algoInfospace
            // 9 reading device
            // 10 reading presets
            // 11 backing up device data  
            // 12 exporting pairinTable
            // 13 exporting infospace split into ril calibrer printapp for left and right
            // 15 read extension storage front and back
            // 17 writing data to file
            // 18 backing up - done.... :)
            double TotalTask = 18;


            UpdateProgress(++TaskCount, TotalTask, ProcesssString);

            Channel channel = null;
            ProductIdentificationItem productIdentification = null;
            try
            {
                channel = SetupChannel(side);

                if (channel == null)
                    return BackupRestoreStatusMessage.NoData;

                productIdentification = DetectProductIdentification(side, channel);
                if (productIdentification == null)
                    return BackupRestoreStatusMessage.Failed;

                // An identification whose DateModified was never set (DateTimeOffset.MinValue)
                // stops the backup with its own status.
                if (productIdentification.DateModified == DateTimeOffset.MinValue)
                    return BackupRestoreStatusMessage.DateModified;

                // try to find new GUID
                Guid origHIGuid = this.DetermineDeviceID(side, productIdentification);
                UpdateProgress(++TaskCount, TotalTask, "Creating the Hearing Instrument : " + origHIGuid.ToString() + "-- original ID : " + productIdentification.CdiId.ToString());
                // An empty GUID is what DetermineDeviceID returns when reading the InfoSpace data
                // throws.
                if (Guid.Empty == origHIGuid)
                    return BackupRestoreStatusMessage.UnknownInstrument;

                // The resolved GUID, not the CdiId read from the instrument, selects the
                // instrument definition to create.
                HearingInstrument = HearingInstrument.CreateHearingInstrument(Configuration.FindNameFromId<HearingInstrument>(origHIGuid));
                if (HearingInstrument == null)
                    return BackupRestoreStatusMessage.UnknownInstrument;

                // The boot flag check is requested here, so a backup also stops on a device whose
                // boot flag is not BootOk.
                BackupRestoreStatus = ROCBackupRestoreConnect(ref TaskCount, TotalTask, side, productIdentification, HearingInstrument, true, channel);
                if (BackupRestoreStatus != BackupRestoreStatusMessage.Success)
                    return BackupRestoreStatus;

                //read productIdentification 
                UpdateProgress(TaskCount, TotalTask, "Reading the HI Identification");
                HearingInstrument.StorageLayout.ProductIdentificationItem.Read(channel);

                UpdateProgress(++TaskCount, TotalTask, "Reading InfoSpace");
                // Both InfoSpace reads must happen before the GetProgrammingSoftwareName/Version
                // calls made while writing the file.
                InfoSpaceService.InfoSpace.Read(side, productIdentification.SerialNumber);

                //Read AlgoInfoSpace
                InfoSpaceService.AlgoInfoSpace.Read(side);

                UpdateProgress(++TaskCount, TotalTask, "Reading the Device");
                HearingInstrument.Read(channel);

                UpdateProgress(++TaskCount, TotalTask, "Reading Presets");
                foreach (HearingInstrumentProgram program in HearingInstrument.Programs)
                {
                    program.ReadProgram(channel);
                    //read datalog data
                    try
                    {
                        // The data-log reload runs once for each program, right after that program
                        // is read.
                        HearingInstrument.Commands["DataLogging.ReloadData"].Execute(channel, new object[] { });
                    }
                    catch (BlackboardException)
                    {
                        //ignor - seems read not allowed in provision
                    }
                }


                string msgdata = string.Empty;
                //Read background level and SNR from MSG module in DSPL
                UpdateProgress(++TaskCount, TotalTask, "Reading DSF calibration");
                // Creates a temporary hidden factory program only to fetch the initialization
                // data, then removes it again so it does not stay in Programs. If it cannot be
                // created, msgdata stays empty and an empty value is exported.
                HearingInstrumentProgram calibProgram = HearingInstrument.Programs.CreateProgram(ProgramType.FactoryDataHidden);
                if (calibProgram != null)
                {
                    msgdata = calibProgram.Commands["DfsInitialization.GetInitializationData"].Execute(channel, null).ToString();
                    HearingInstrument.Programs.RemoveProgram(calibProgram);
                }

                // Writing is wrapped in its own try, so a failure here gives WriteFail rather than
                // Failed, and the progress still finishes below.
                XmlWriter writer = null;
                try
                {
                    UpdateProgress(++TaskCount, TotalTask, "Writing data to File : " + FileName);

                    XmlWriterSettings settings = new XmlWriterSettings();
                    settings.Indent = true;
                    settings.IndentChars = "  ";
                    settings.NewLineChars = "\n";

                    // The caller has already refused an existing file, so XmlWriter.Create makes a
                    // new one.
                    writer = XmlWriter.Create(FileName, settings);
                    writer.WriteStartElement("Root");

                    UpdateProgress(++TaskCount, TotalTask, "backing up DeviceData");
                    // The GUID written here is the one resolved by DetermineDeviceID, which may
                    // differ from the instrument's own CdiId.
                    writer.WriteElementString("ProgrammingCDI", origHIGuid.ToString());
                    writer.WriteElementString("FittingSoftwareData.ProgrammingSoftware", GetProgrammingSoftwareName(side, productIdentification.SerialNumber).ToString());
                    writer.WriteElementString("FittingSoftwareData.ProgrammingSoftwareVersion", GetProgrammingSoftwareVersion(side, productIdentification.SerialNumber));
                    ROCExportDeviceData(HearingInstrument, writer);

                    UpdateProgress(++TaskCount, TotalTask, "backing up Pairing Table");
                    ROCWritePairingTableItems(channel, HearingInstrument, writer);

                    UpdateProgress(++TaskCount, TotalTask, "backing up InfoSpace");
                    ROCExportInfoSpaceJALLERIXData(productIdentification.SerialNumber, writer, side);
                    ROCExportAlgoInfoSpaceData(writer, side);
                    UpdateProgress(++TaskCount, TotalTask, "backing up MSG calibration data");
                    ROCExportMsgData(msgdata, writer);

                    UpdateProgress(++TaskCount, TotalTask, "backing up ADL calibration data");
                    ROCExportAdlData(side, writer);

                    writer.WriteEndElement();
                }
                catch (Exception)
                {
                    BackupRestoreStatus = BackupRestoreStatusMessage.WriteFail;
                }
                finally
                {
                    if (writer != null)
                    {
                        // Close runs on both success and failure, so the file handle is released
                        // and the buffered output is flushed even when WriteFail is returned.
                        writer.Close();
                    }
                }

                // Sets the counter to the total so the progress ends at 100% even though the steps
                // counted above do not add up to TotalTask.
                TaskCount = TotalTask;
                UpdateProgress(TaskCount, TotalTask, "backing up - Done :)");

            }
            catch (Exception)
            {
                BackupRestoreStatus = BackupRestoreStatusMessage.Failed;
            }
            finally
            {
                HearingInstrument = null;
            }

            return BackupRestoreStatus;
        }


        /// <summary>
        /// Background worker body. The argument list is built by ROCBackUpDeviceToFileAsync as
        /// [side, file name], and the status set in e.Result goes to the completion handler.
        /// </summary>
        private void ROCPerformBackUpDeviceToFile(object sender, System.ComponentModel.DoWorkEventArgs e)
        {
            List<object> args = e.Argument as List<object>;

            e.Result = ROCBackUpDeviceToFile((EarSide)args[0], args[1].ToString());
        }

        /// <summary>
        /// Opens a channel for one ear, reads both InfoSpace caches and returns the programming
        /// software name and version through the ref parameters. On NoData or Failed the ref values
        /// are left as the caller passed them.
        /// </summary>
        public BackupRestoreStatusMessage ROCGetSoftwareDetails(EarSide side, ref string softwareName, ref string softwareVersion)
        {
            BackupRestoreStatusMessage BackupRestoreStatus = BackupRestoreStatusMessage.Success;
            Channel channel = null;
            ProductIdentificationItem productIdentification = null;


            try
            {
                channel = SetupChannel(side);
                if (channel != null)
                {
                    productIdentification = DetectProductIdentification(side, channel);
                    if (productIdentification != null)
                    {
                        //Read Algo Infospace
                        InfoSpaceService.AlgoInfoSpace.Read(side);
                        InfoSpaceService.InfoSpace.Read(side, productIdentification.SerialNumber);

                        softwareName = GetProgrammingSoftwareName(side, productIdentification.SerialNumber).ToString();
                        softwareVersion = GetProgrammingSoftwareVersion(side, productIdentification.SerialNumber);
                    }
                    else
                        BackupRestoreStatus = BackupRestoreStatusMessage.Failed;
                }
                else
                    BackupRestoreStatus = BackupRestoreStatusMessage.NoData;
            }
            catch
            {
                BackupRestoreStatus = BackupRestoreStatusMessage.Failed;
            }
            return BackupRestoreStatus;
        }
        #endregion ROC private methods

        #region ROC public methods
        /// <summary>
        /// Starts a background backup and returns BackupStarted at once; the final status arrives
        /// through e.Result in the completion handler. A blank file name, a side other than
        /// LEFT_EAR or RIGHT_EAR, or an existing file is rejected before any work starts.
        /// </summary>
        public BackupRestoreStatusMessage ROCBackUpDeviceToFileAsync(EarSide side, string FileName)
        {
            BackupRestoreStatusMessage BackupRestoreStatus = BackupRestoreStatusMessage.BackupStarted;

            if (string.IsNullOrWhiteSpace(FileName))
                return BackupRestoreStatusMessage.NoFileName;

            if (side == EarSide.LEFT_EAR || side == EarSide.RIGHT_EAR)
            {
                // An existing file is never overwritten; the backup is aborted instead.
                if (File.Exists(FileName))
                    return BackupRestoreStatusMessage.BackupAbortedFileExists;

                AsyncManager.Run(new System.ComponentModel.DoWorkEventHandler(ROCPerformBackUpDeviceToFile), ProgressChanged, ROCBackupProcessCompleted, new List<object>() { side, FileName }, false);
            }
            else
                return BackupRestoreStatusMessage.NoFileName;
            return BackupRestoreStatus;
        }

        /// <summary>
        /// Resolves the device GUID for a connected instrument. It reads both InfoSpace caches,
        /// passes the programming software name and version in as the table name and version, and
        /// passes the identification's DeviceName in as the device ID. Any exception, for example
        /// from a read, gives Guid.Empty.
        /// </summary>
        public Guid DetermineDeviceID(EarSide side, ProductIdentificationItem productIdentification)
        {
            try
            {
                InfoSpaceService.AlgoInfoSpace.Read(side);
                InfoSpaceService.InfoSpace.Read(side, productIdentification.SerialNumber);

                string pswName = GetProgrammingSoftwareName(side, productIdentification.SerialNumber);
                string pswVersion = GetProgrammingSoftwareVersion(side, productIdentification.SerialNumber);
                return DetermineDeviceID(productIdentification.CdiId, pswName, pswVersion, productIdentification.DeviceName);

            }
            catch
            {
                return Guid.Empty;
            }

        }

        /// <summary>
        /// Looks up a replacement GUID in Roc.xml in three steps: GUID to device ID for this name,
        /// budget conversion of that ID, then device ID to GUID for entries at or below the given
        /// version. Blank inputs, an unparsable version, an unloadable or empty file, or any
        /// exception return originalGuid unchanged.
        /// </summary>
        public Guid DetermineDeviceID(Guid originalGuid, string jallerixName, string jallerixVersion, string ratatoskDeviceId)
        {
            Guid resGuid = originalGuid;
            try
            {
                Version version = null;
                if (string.IsNullOrWhiteSpace(jallerixName) || string.IsNullOrWhiteSpace(jallerixVersion) || string.IsNullOrWhiteSpace(ratatoskDeviceId) || !Version.TryParse(jallerixVersion, out version))
                {
                    return resGuid;
                }

                // Only the price point from the split device name is used, by ROC_ConvertBudgetId.
                // A name with fewer than four dot parts leaves the components at their defaults.
                DeviceNameComponents components = GetDeviceNamesComponents(ratatoskDeviceId);

                // load id dump file
                bool isLoaded = false;
                // The path is built with a backslash separator onto the executable's directory.
                ROC_HiIds ids = ConfigMan.LoadFile<ROC_HiIds>(ConfigMan.GetMainExeDirectory() + @"\Roc.xml", out isLoaded);

                if (isLoaded && ids.IdsList != null && ids.IdsList.Count > 0)
                {
                    // determine if selected source has the same ratatoskdeviceID as list 
                    string res = ROC_DetermineDeviceID(ids, resGuid, jallerixName);

                    // verify and convert budget id to 
                    res = ROC_ConvertBudgetId(ids, components.PricePoint, res);

                    // When ROC_DetermineDeviceID found no match, res is the GUID text itself, so
                    // the next lookup searches for an ID equal to that text.
                    if (!string.IsNullOrWhiteSpace(res))
                    {
                        // find id based on input device name, jallerix and fswversion
                        resGuid = ROC_DetermineNewGuid(ids, res, jallerixName, version, resGuid);
                    }
                }
            }
            catch 
            {
            }
            return resGuid;
        }
        #endregion ROC public methods


        /// <summary>
        /// Creates the instrument object for DeviceId. A null result or any exception gives
        /// UnknownInstrument with HI set to null, so callers can test HI without checking the
        /// status first.
        /// </summary>
        private BackupRestoreStatusMessage ROCCreateHearingInstrument(XElement DeviceInfo, Guid DeviceId, out HearingInstrument HI)
        {
            HI = null;
            BackupRestoreStatusMessage BackupRestoreStatus = BackupRestoreStatusMessage.Success;
            try
            {
                HI = HearingInstrument.CreateHearingInstrument(Configuration.FindNameFromId<HearingInstrument>(DeviceId));
                if (HI == null)
                    return BackupRestoreStatusMessage.UnknownInstrument;
            }
            catch (Exception)
            {
                HI = null;
                return BackupRestoreStatusMessage.UnknownInstrument;
            }
            return BackupRestoreStatus;
        }

        /// <summary>
        /// Exact, case-sensitive match of the platform part of a device name against "P14".
        /// </summary>
        private static bool ROCIsP1(string DeviceNameAlgo)
        {
            return (string.Compare(DeviceNameAlgo, "P14") == 0);
        }

        /// <summary>
        /// Exact, case-sensitive match against "PP1".
        /// </summary>
        private static bool ROCIsPPrime(string DeviceNameAlgo)
        {
            return (string.Compare(DeviceNameAlgo, "PP1") == 0);
        }

        /// <summary>
        /// Matches either "P2" or "P22" exactly.
        /// </summary>
        private static bool ROCIsP2(string DeviceNameAlgo)
        {
            return (string.Compare(DeviceNameAlgo, "P2") == 0 || string.Compare(DeviceNameAlgo, "P22") == 0);
        }

        /// <summary>
        /// Reads the device name from the instrument's stored product identification. A null
        /// instrument returns empty default components.
        /// </summary>
        private static DeviceNameComponents GetDeviceNamesComponents(HearingInstrument HI)
        {
            DeviceNameComponents components = new DeviceNameComponents();

            if (HI != null)
            {
                components = GetDeviceNamesComponents(HI.StorageLayout.ProductIdentificationItem.DeviceName);
            }

            return components;
        }

        /// <summary>
        /// Splits a dotted device name into brand, platform, price point and form factor, which are
        /// parts 0 to 3, plus an optional fifth part as the private label. For example, "A.B.C.D.E"
        /// fills all five fields, while "A.B.C" has fewer than four parts and leaves every field at
        /// its default. Parts after the fifth are ignored.
        /// </summary>
        private static DeviceNameComponents GetDeviceNamesComponents(string DeviceName)
        {
            DeviceNameComponents components = new DeviceNameComponents();

            string[] split = DeviceName.Split('.');
            if (split != null && split.Count() > 3)
            {
                components.Brand = split[0];
                components.Platform = split[1];
                components.PricePoint = split[2];
                components.FormFactor = split[3];
                if (split.Count() > 4)
                    components.PrivateLabel = split[4];
            }

            return components;
        }

        /// <summary>
        /// Maps a known form factor name to its replacement through a fixed table. Any name not in
        /// the table returns an empty string, which ROCBuildDeviceName treats as a failed
        /// conversion.
        /// </summary>
        private string ROCConvertFFName(string p1FF)
        {
            Dictionary<string, string> FFlist = new Dictionary<string, string>();
            FFlist.Add("Sy312D_WL_NP_O", "SyRIE312DWNO");
            FFlist.Add("Sy312D_WL_NP_C", "SyRIE312DWNC");
            FFlist.Add("Sy312D_WL_HP_O", "SyRIE312DWHO");
            FFlist.Add("Sy312D_WL_HP_C", "SyRIE312DWHC");
            FFlist.Add("Sy10A_NP_O", "SyRIE10ADNNO");
            FFlist.Add("Sy10A_NP_C", "SyRIE10ADNNC");
            FFlist.Add("Sy10A_HP_O", "SyRIE10ADNHO");
            FFlist.Add("Sy10A_HP_C", "SyRIE10ADNHC");

            if(FFlist.ContainsKey(p1FF))
                return FFlist[p1FF];
            
            return string.Empty;
        }

        /// <summary>
        /// Builds the device name to restore onto the target: the target's name with its form
        /// factor part (index 3) replaced by the backup's, plus the target's version. Identical
        /// names return Device unchanged. An empty result means the two form factors are not
        /// compatible, and the caller turns that into the Unknown status.
        /// </summary>
        private string ROCBuildDeviceName(string BackedUp, string Device)
        {
            if(string.IsNullOrEmpty(BackedUp) || string.IsNullOrEmpty(Device))
                return string.Empty;

            string RestoreDeviceName = Device;

            // create version objects from device names
            StringVersion BackedVersion = new StringVersion(BackedUp);
            StringVersion DeviceVersion = new StringVersion(Device);

            // We only have to create a new name, if the platform differs between the instrument and the backup            
            if (string.Compare(BackedVersion.Name, DeviceVersion.Name) != 0)
            {
                // split up the names
                var newNamedevice = DeviceVersion.Name.Split('.');
                var oldNamedevice = BackedVersion.Name.Split('.');

                // Both names need at least four dot parts for the form factor at index 3 to exist;
                // otherwise the result is empty.
                if (newNamedevice != null && newNamedevice.Count() > 3 && oldNamedevice != null && oldNamedevice.Count() > 3)
                {
                    string NewName = newNamedevice[3];
                    string OldName = oldNamedevice[3];

                    // exception for swap from P1 to P2 - change ff
                    if (ROCIsP1(oldNamedevice[1]) && ROCIsP2(newNamedevice[1]))
                    {
                        OldName = ROCConvertFFName(OldName);
                        if (string.IsNullOrEmpty(OldName))
                            return string.Empty;
                    }

                    // only do the compare, if the lengths are greater than 2 (removal of string length of 2)
                    // remove the last parts of the names (RC, RD etc.) and compare
                    if (NewName.Count() > 2 && OldName.Count() > 2 && string.Compare(NewName, OldName) != 0)
                    {
                        var StrippedNew = NewName.Substring(0, NewName.Count() - 2);
                        var StrippedOld = OldName.Substring(0, OldName.Count() - 2);

                        // Are the names different?
                        if (string.Compare(StrippedNew, StrippedOld) != 0)
                        {
                            // Try to remove any "N" character, which could be different between BackedUp and new device
                            // we don't support going from RIE to BTE or similar
                            var TempString = NewName;
                            // Fallback: drops the character at index 2 of the old name and
                            // compares it with the full new name. For example, new "ABCD" and old
                            // "ABNCD" strip to "AB" and "ABN", which differ, but "ABNCD" without
                            // index 2 is "ABCD", which matches, so the restore continues.
                            StrippedOld = OldName.Remove(2, 1);

                            // If they are still different go to next step
                            if (string.Compare(TempString, StrippedOld) != 0)
                                return string.Empty;
                        }
                    }

                    // new device name = DeviceName.StrippedBackupName + DesiredDeviceName.version
                    newNamedevice[3] = OldName;
                    RestoreDeviceName = string.Join(".", newNamedevice);

                    // remove private label if target don't have
                    if (oldNamedevice.Count() > 4 && newNamedevice.Count() <= 4)
                    {
                        // Only a fifth backup part of exactly "PL" or "P" adds ".P"; any other
                        // private label part is dropped.
                        if ((string.Compare("PL", oldNamedevice[4]) == 0) || (string.Compare("P", oldNamedevice[4]) == 0))
                            RestoreDeviceName += ".P";
                    }

                    RestoreDeviceName = RestoreDeviceName + "." + DeviceVersion.Version.ToString();
                }
                else
                    return string.Empty;

            }
            return RestoreDeviceName;
        }

        /// <summary>
        /// Copies side, network addresses, modified date, private label, device name and serial
        /// number from a backup element into HI's product identification item. Nothing is sent over
        /// a channel here. A missing element or an unparsable value throws and returns Failed. A
        /// device name that ROCBuildDeviceName cannot build returns Unknown before the serial
        /// number is set.
        /// </summary>
        private BackupRestoreStatusMessage ROCRestoreProductIdentification(HearingInstrument HI, XElement DeviceInfo, ProductIdentificationItem productIdentification, bool RestoreSerialNumber)
        {
            if (DeviceInfo == null || HI == null)
                return BackupRestoreStatusMessage.Failed;

            try
            {
                // The Side text must match a Ratatosk Side enum name, or Enum.Parse throws and the
                // method returns Failed.
                HI.StorageLayout.ProductIdentificationItem.Side = (CyveZo.Ratatosk.Side)Enum.Parse(typeof(CyveZo.Ratatosk.Side), DeviceInfo.Element("Side").Value.ToString());
                HI.StorageLayout.ProductIdentificationItem.NetworkAddress = new CyveZo.Ratatosk.NetworkAddress(int.Parse(DeviceInfo.Element("NetworkAddress").Value.ToString()));
                HI.StorageLayout.ProductIdentificationItem.OtherNetworkAddress = new CyveZo.Ratatosk.NetworkAddress(int.Parse(DeviceInfo.Element("OtherNetworkAddress").Value.ToString()));
                HI.StorageLayout.ProductIdentificationItem.DateModified = ROC_ConvertDateOffset(DeviceInfo.Element("DateModified").Value.ToString());
                HI.StorageLayout.ProductIdentificationItem.PrivateLabel = short.Parse(DeviceInfo.Element("PrivateLabel").Value.ToString());
                HI.StorageLayout.ProductIdentificationItem.OptionsForDevice = productIdentification.OptionsForDevice;     // Should not restore - vital data!

                string RestoreDeviceName = ROCBuildDeviceName(DeviceInfo.Element("DeviceName").Value.ToString(), productIdentification.DeviceName);

                if (string.IsNullOrEmpty(RestoreDeviceName))
                    return BackupRestoreStatusMessage.Unknown;

                HI.StorageLayout.ProductIdentificationItem.DeviceName = RestoreDeviceName;

                // The flag decides whether the serial number comes from the backup file or from
                // the instrument currently connected.
                if (RestoreSerialNumber)
                    HI.StorageLayout.ProductIdentificationItem.SerialNumber = DeviceInfo.Element("SerialNumber").Value.ToString();
                else
                HI.StorageLayout.ProductIdentificationItem.SerialNumber = productIdentification.SerialNumber;
            }
            catch
            {
                return BackupRestoreStatusMessage.Failed;
            }
            return BackupRestoreStatusMessage.Success;
        }
    }
}

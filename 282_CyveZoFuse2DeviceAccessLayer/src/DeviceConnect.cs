/*
 * Connects, disconnects and tracks hearing instruments on the left and right ear for a fitting
 * session, and serves their authentication and cloud-registration tokens. ConnectAsync gathers the
 * detected but unconnected nodes and runs any required settings transfer followed by a
 * re-detection. It applies stored authentication tokens, optionally aligns and replaces
 * instruments whose major version changed, and then connects the session and runs post-connect
 * steps unless a device is in DFU mode. The connected side, lost-connection side and DFU-mode side
 * are held as EarSide fields, and later queries and disconnects read and update them. The DFU
 * region lets a caller save a side's node and instrument, clear them from the session and put them
 * back later.
 */
using CyveZo.Ratatosk;
using CyveZo.Ratatosk.Communication;
using CyveZo.Ratatosk.Fitting;
using CyveZo.Ratatosk.Fitting.Workflows;
using CyveZo.Ratatosk.Product;
using CyveZo.Ratatosk.Product.Workflows;
using CyveZo.Fuse3.Analytics.Data.Models;
using CyveZo.Fuse3.Analytics.System.Models;
using CyveZo.Fuse3.Logging;
using CyveZo.Fuse3.Logging.Analytics;
using CyveZo.Fuse3.Shared.Common;
using DRANOZA.Fitting.Preferences;
using CyveZo.Fuse2.DeviceAccessLayer.Interfaces;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.Logging.Interfaces;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.Serialization;
using Category = CyveZo.XPlatform.Logging.Interfaces.Category;
using Configuration = System.Configuration.Configuration;
using EarSide = CyveZo.XPlatform.Common.EarSide;

namespace CyveZo.Fuse2.DeviceAccessLayer
{
    /// <summary>
    /// Relies on the base DeviceHandler for FittingSession, DeviceDetect, DeviceSession,
    /// DeviceCommunication, DeviceMonitor and DevicePrograms, which every method here reaches
    /// through.
    /// </summary>
    internal class DeviceConnect : DeviceHandler, IDeviceConnect
    {
        #region Private Fields...

        /// <summary>
        /// May stay null when the device manager or its configuration manager is null; the
        /// major-update preference then reads as false.
        /// </summary>
        private IPreferenceService _PreferenceService;

        /// <summary>
        /// Tokens given through SetAuthenticationToken are held here until the next ConnectAsync
        /// copies them onto the nodes it connects.
        /// </summary>
        private BleAuthenticationToken _LeftAuthenticationToken;
        private BleAuthenticationToken _RightAuthenticationToken;
        /// <summary>
        /// Updated by ConnectAsync from the nodes' IsConnected flags; disconnects and lost
        /// connections exclude their side from it.
        /// </summary>
        internal EarSide _ConnectedSide;
        internal EarSide _LostConnectionSide;
        /// <summary>
        /// Cache of sides found in DFU mode during the last connect; it is reset at the start of
        /// every ConnectAsync and filled by CheckIfAnyConnectedDeviceInDFUMode.
        /// </summary>
        private EarSide _ConnectedDeviceInDFUModeSide;

        // Set while a side still awaits re-detection after the settings transfer.
        private bool _LeftDetectionNeeded;
        private bool _RightDetectionNeeded;
        #endregion

        #region Internal Properties...

        /// <inheritdoc cref="IDeviceConnect.ConnectedSide" />
        public EarSide ConnectedSide { get => _ConnectedSide; internal set => _ConnectedSide = value; }

        /// <inheritdoc cref="IDeviceConnect.LostConnectionSide" />
        public EarSide LostConnectionSide { get => _LostConnectionSide; internal set => _LostConnectionSide = value; }

        #endregion Internal Properties...

        /// <summary>
        /// Both side properties start as None, so nothing counts as connected or lost until
        /// ConnectAsync runs.
        /// </summary>
        internal DeviceConnect(DeviceManager deviceManager)
            : base(deviceManager)
        {
            _PreferenceService = deviceManager?.ConfigMan?.PreferenceServiceNew;
            ConnectedSide = EarSide.None;
            LostConnectionSide = EarSide.None;
        }

        /// <summary> Stop the stop watch and write a log entry
        /// </summary>
        /// <param name="stopWatch">Stop watch that should show elapsed time</param>
        /// <param name="message">Message found in log string</param>
        private void LogMeasurement(Stopwatch stopWatch, string message)
        {
            if (DeviceCommunication.IsWebLink)
                message = "TA Measuring: " + message;

            stopWatch.Stop();
            CyveZoLogger.Instance.Log($"{message}: {stopWatch.Elapsed.TotalMilliseconds / 1000} sec.", Category.Information);
            stopWatch.Restart();
        }
        /// <summary>
        /// Returns None on success and an error status otherwise; exceptions are caught and
        /// reported as ConnectFailed instead of being thrown to the caller.
        /// </summary>
        public async Task<CommunicationStatusMessage> ConnectAsync(EarSide readSide = EarSide.None, EarSide reconnectingSide = EarSide.None, EarSide productSameAsSessionSide = EarSide.None, FittingSessionOptions options = null)
        {
            CommunicationStatusMessage communicationStatusMessage = CommunicationStatusMessage.None;

            try
            {
                // Only sides that are not yet connected and have detected device information are
                // taken, so an already connected side is left alone.
                IEnumerable<FittingNetworkNode> nodesToConnect = GetNodesToConnect();

                var deviceCommunicator = DeviceManager.DeviceFittingSession.DeviceCommunicator;
                if (deviceCommunicator != null)
                {
                    // Makes the communicator build instruments through GetHearingInstrument, which
                    // reuses a matching existing instrument and puts it on the session.
                    deviceCommunicator.CreateHearingInstrument = GetHearingInstrument;
                }

                EarSide connectingSide = EarSide.None;

                try
                {
                    // Folds the node sides into one combined side, for example Left and Right into
                    // Both; LINQ Aggregate without a seed throws on an empty list, and the catch
                    // leaves connectingSide as None.
                    connectingSide = nodesToConnect.
                        Select(x => x.Side.ToEarSide()).
                        Aggregate((sideAccumulator, current) => sideAccumulator.GetCombinedSide(current));
                }
                catch (Exception ex)
                {
                    CyveZoLogger.Instance.Log(ex.Message, Category.Information);
                }

                // Must run before the transfer and connect so the DFU cache from an earlier
                // connect does not leak into this one and fitting mode is requested again.
                ResetConnectedDeviceInDFUMode();

                // A non-None status here means the settings transfer or the re-detection after it
                // failed, and the connect stops before touching the devices.
                communicationStatusMessage = await HandleTransferSettings();

                if (communicationStatusMessage != CommunicationStatusMessage.None)
                    return communicationStatusMessage;

                // Fetched again because the re-detection after a settings transfer can replace the
                // stored device information, and with it the nodes to connect.
                nodesToConnect = GetNodesToConnect();

                // Must come before the session connect so the nodes carry the tokens that were
                // supplied for each side.
                SetAuthenticationTokens(nodesToConnect);

                // needsProgramsCreated is true only after an align and replace ran, and asks for
                // program wrappers to be rebuilt after connecting.
                var (_communicationStatusMessage, needsProgramsCreated) = await HandleAlignAndReplacementHearingInstrument(productSameAsSessionSide).ConfigureAwait(false);
                communicationStatusMessage = _communicationStatusMessage;
                if (communicationStatusMessage != CommunicationStatusMessage.None)
                    return communicationStatusMessage;

                CyveZoLogger.Instance.Log($"ConnectedDevice:: Before Connect FittingSession: {FittingSession}", Category.Debug);

                if (options != null)
                    FittingSession.Options = options;

                // The null-coalescing guard lets the await go through even if the session's
                // Connect hands back no task.
                await (DeviceManager.DeviceFittingSession.Connect(nodesToConnect, options) ?? Task.CompletedTask).ConfigureAwait(false);
                ConnectedSide = GetFittingSessionConnectedSide();

                // Fails when a side that was being connected is not among the connected sides, for
                // example connecting Both while only Right reports IsConnected.
                if (connectingSide.ReturnExcluding(ConnectedSide) != EarSide.None)
                {
                    LogFittingSessionNode(EarSide.Both);
                    return CommunicationStatusMessage.ConnectFailed;
                }

                // Each call also re-checks DFU mode for both sides and skips the comparison if any
                // device is in DFU mode.
                VerifySerialNumber(EarSide.Left);
                VerifySerialNumber(EarSide.Right);

                LogConnectedDevices(EarSide.Both);

                DeviceMonitor.Start();

                // A successful connect clears any earlier lost-connection state for all sides.
                LostConnectionSide = EarSide.None;
                bool isAnyInDFUMode = CheckIfAnyConnectedDeviceInDFUMode(EarSide.Both);

                // Mute, info-space reads, brand name updates and program creation are only done on
                // devices in normal fitting mode, since a DFU-mode device does not accept them.
                if (!isAnyInDFUMode)
                {
                    await MuteDevicesPostConnect(connectingSide).ConfigureAwait(false);
                    DeviceInfoSpace.ReadInfoSpaceData(connectingSide);
					// The brand name is read from GATT only for sides that were being connected
					// and are BLE devices.
					if(connectingSide.ContainsSide(EarSide.Right) && DeviceSession.IsBLEDevice(EarSide.Right))
						DevicePrograms.UpdateBrandNameFromGatt(EarSide.Right);
					if (connectingSide.ContainsSide(EarSide.Left) && DeviceSession.IsBLEDevice(EarSide.Left))
						DevicePrograms.UpdateBrandNameFromGatt(EarSide.Left);
					if (needsProgramsCreated)
                        DevicePrograms.CreateProgramWrappersFromHearingInstrumentPrograms(productSameAsSessionSide);

                    // Read again after the post-connect device operations so the result reflects
                    // the nodes' state at the end of them.
                    ConnectedSide = GetFittingSessionConnectedSide();
                }

                DeviceDetect.UpdateDeviceInformation(connectingSide);

                // Device information is passed only for sides that ended up connected; the other
                // side is passed as null.
                LogConnectedDeviceAnalytics(ConnectedSide.ContainsSide(EarSide.Right) ? DeviceDetect.GetDeviceInformation(EarSide.Right) : null, ConnectedSide.ContainsSide(EarSide.Left) ? DeviceDetect.GetDeviceInformation(EarSide.Left) : null);
            }
            catch (Exception ex)
            {
                communicationStatusMessage = CommunicationStatusMessage.ConnectFailed;
                CyveZoLogger.Instance.Log($">>> ConnectAsync: Connection failed: {communicationStatusMessage}", Category.Error);
                LogFittingSessionNode(EarSide.Both);
                // Marks both nodes as not connected so a failed connect does not leave a side
                // looking connected.
                if (FittingSession.RightNode != null)
                    FittingSession.RightNode.IsConnected = false;
                if (FittingSession.LeftNode != null)
                    FittingSession.LeftNode.IsConnected = false;

                CyveZoLogger.Instance.LogException(ex);
            }

            // Reached after success or a caught exception, but the early returns above skip this
            // log.
            DeviceAccessories.LogPairingTable(EarSide.Both, "Pairing Table after ConnectAsync (Reconnect)");

            return communicationStatusMessage;
        }

        /// <summary>
        /// Builds one analytics entry for the connected pair and logs it only when at least one
        /// side produced an item.
        /// </summary>
        private void LogConnectedDeviceAnalytics(IDeviceInformation rightDeviceInfo, IDeviceInformation leftDeviceInfo)
        {
            var rightDevice = rightDeviceInfo.ToDetectedDeviceInformationAnalyticsItem(ConfigMan);
            var leftDevice = leftDeviceInfo.ToDetectedDeviceInformationAnalyticsItem(ConfigMan);

            var connectedDeviceInformationAnalyticsItem = new ConnectedDeviceInformationAnalyticsItem()
            {
                RightDevice = rightDevice,
                LeftDevice = leftDevice,
            };
            if ((connectedDeviceInformationAnalyticsItem.RightDevice != null
                || connectedDeviceInformationAnalyticsItem.LeftDevice != null))
            {
                // The name reads "Right Device <name> Left Device <name>", and a missing side's
                // name is left empty by the null-conditional chain.
                var analyticsItem = new SystemAnalyticsItem()
                {
                    Name = "Right Device "
                    + (connectedDeviceInformationAnalyticsItem?.RightDevice?.StringVersion?.FullName
                    + " Left Device "
                    + connectedDeviceInformationAnalyticsItem?.LeftDevice?.StringVersion?.FullName),
                    Value = connectedDeviceInformationAnalyticsItem
                };

                var payload = new Dictionary<object, object>
                {
                    { "ConnectedDevice", analyticsItem }
                };

                CyveZoAnalytics.Instance.Log(analyticsItem?.Name + " Connected", Category.Debug, payload);
            }
        }

        /// <summary>
        /// Prevent devices from instantly play active program within 1 sec, note mute command will not work in DFU-mode
        /// </summary>
        private async Task MuteDevicesPostConnect(EarSide connectingSide)
        {
            // Copies only the Left and Right parts of connectingSide, so a None input skips the
            // device call altogether.
            EarSide sides = EarSide.None;

            if (connectingSide.ContainsSide(EarSide.Left))
                sides.Include(EarSide.Left);

            if (connectingSide.ContainsSide(EarSide.Right))
                sides.Include(EarSide.Right);

            if (sides != EarSide.None)
                await DeviceSession.SetMutedStateAsync(sides, true, false).ConfigureAwait(true);
        }

        /// <summary>
        /// Example: with Right already connected and Left detected as a DeviceInformation, the list
        /// holds only the left node.
        /// </summary>
        private IEnumerable<FittingNetworkNode> GetNodesToConnect()
        {
            List<FittingNetworkNode> fittingNetworkNodes = new List<FittingNetworkNode>();

            // The type check skips sides whose detected information is missing or is some other
            // IDeviceInformation implementation.
            if (!FittingSession.IsLeftConnected && DeviceDetect.LeftDeviceInformation is DeviceInformation)
            {
                fittingNetworkNodes.Add((DeviceDetect.LeftDeviceInformation as DeviceInformation)?.FittingNetworkNode);
            }

            if (!FittingSession.IsRightConnected && DeviceDetect.RightDeviceInformation is DeviceInformation)
            {
                fittingNetworkNodes.Add((DeviceDetect.RightDeviceInformation as DeviceInformation)?.FittingNetworkNode);
            }

            foreach (FittingNetworkNode node in fittingNetworkNodes)
            {
                CyveZoLogger.Instance.Log($"DetectedDevice:: Nodes to connect: {node}", Category.Debug);
            }

            return fittingNetworkNodes;
        }

        /// <summary>
        /// A None side returns at once; otherwise the side's monitoring stops before any device
        /// call so it does not react to the disconnect.
        /// </summary>
        public async Task DisconnectAsync(EarSide side, bool clearDevices = true, bool rebootDevices = true, bool awaitReboot = false)
        {
            if (side == EarSide.None)
                return;

            DeviceMonitor?.Stop(side);

            try
            {
                // Boot catches and logs its own errors, so a failed reboot still lets the
                // disconnect go ahead.
                if (rebootDevices)
                    await Boot(side).ConfigureAwait(false);

                await DeviceManager.DeviceFittingSession.Disconnect(side).ConfigureAwait(false);

                CyveZoLogger.Instance.Log($"ConnectedDevice:: {side} Disconnected", Category.Debug);
            }
            catch (Exception e)
            {
                // Only an inner exception's message is logged, and the exception is not rethrown.
                if (!String.IsNullOrEmpty(e?.InnerException?.Message))
                    CyveZoLogger.Instance.Log(e.InnerException.Message, Category.Information);
            }
            finally
            {
                // Runs even when the boot or disconnect failed, so local state always drops the
                // side: it is removed from connected and lost sides, detection and the muted flag.
                _ConnectedSide.Exclude(side);
                _LostConnectionSide.Exclude(side);
                DeviceDetect.ClearDetectedDeviceList(side);
                DevicePrograms.SetMuted(side, false);
            }
        }

        /// <summary>
        /// Errors from the session's boot are logged as information and swallowed, so callers can
        /// continue after a failed reboot.
        /// </summary>
        public async Task Boot(EarSide side)
        {
            try
            {
                await DeviceManager.DeviceFittingSession.Boot(side);

                CyveZoLogger.Instance.Log($"BootDevice:: {side} rebooted", Category.Debug);
            }
            catch (Exception ex)
            {
                CyveZoLogger.Instance.Log(ex.Message, Category.Information);
            }
        }

        /// <summary>
        /// Clears the fitting session for the side and removes it from ConnectedSide; a None side
        /// does nothing.
        /// </summary>
        public async Task LoseConnection(EarSide side = EarSide.Both, bool isUpdateLostConnectionside = true)
        {
            if (side != EarSide.None)
            {
                DeviceMonitor.Stop(side);

                await DeviceSession.ClearFittingSession(side).ConfigureAwait(false);

                _ConnectedSide.Exclude(side);

                // Passing false leaves LostConnectionSide as it was for this side.
                if (isUpdateLostConnectionside)
                    _LostConnectionSide.Exclude(side);
            }
        }

        /// <summary>
        /// Works for a single ear only and needs a node that already carries a token; otherwise it
        /// returns null.
        /// </summary>
        public string GetAuthenticationTokenXML(EarSide side, string fileName = null)
        {
            if (!side.IsMonaural())
                return null;

            FittingNetworkNode fittingNetworkNode = DeviceDetect.GetFittingSessionNode(side);

            if (fittingNetworkNode?.AuthenticationToken == null)
                return null;

            AuthenticationTokenXml authenticationTokenXml = new AuthenticationTokenXml
            {
                BleAddress = fittingNetworkNode.Address?.GetBytes().ToArray(),
                BleString = fittingNetworkNode.Address?.ToString(),

                DeviceName = fittingNetworkNode.DeviceName,
                SerialNumber = fittingNetworkNode.SerialNumber,
                AuthenticationToken = fittingNetworkNode.AuthenticationToken,
            };

            string authenticationTokenXmlString = null;
            XmlSerializer xmlSerializer = new XmlSerializer(typeof(AuthenticationTokenXml));

            if (fileName == null)
            {
                // The XML is built in memory and returned; because a StringWriter reports UTF-16,
                // the XML declaration names that encoding.
                using (StringWriter sw = new StringWriter())
                using (XmlWriter xw = XmlWriter.Create(sw))
                {
                    xmlSerializer.Serialize(xw, authenticationTokenXml);
                    authenticationTokenXmlString = sw.ToString();
                }
            }
            else
            {
                // With a file name the XML is written to that file and the method returns null,
                // since the string is only filled in the other branch.
                using (XmlWriter xw = XmlWriter.Create(fileName))
                {
                    xmlSerializer.Serialize(xw, authenticationTokenXml);
                }
            }

            return authenticationTokenXmlString;
        }

        /// <summary>
        /// Returns a token only for a single connected ear that yields both a BLE authentication
        /// token and a cloud Bluetooth address; otherwise the result is null.
        /// </summary>
        public async Task<FittingSessionToken> GetFittingSessionTokenAsync(EarSide side)
        {
            FittingSessionToken fittingSessionToken = null;

            if (side.IsMonaural() && ConnectedSide.ContainsSide(side))
            {
                // Get CloudIdentityData
                byte[] bleAddress = null;

                var hi = DeviceSession.GetHearingInstrument(side);
                var channel = DeviceCommunication.GetChannel(side);
                CloudIdentityData cloudIdentityData = null;
                
                // The cloud identity is read only when the instrument exists, a channel is open
                // and the instrument offers that command.
                if (hi != null && channel != null && hi.Commands.ContainsKey("BtleFittingData.GetCloudIdentityData"))
                {
                    // The command runs through DeviceTask with the side attached, off the calling
                    // thread.
                    await DeviceTask.Run(() =>
                        
                    {
                        cloudIdentityData = hi.Commands["BtleFittingData.GetCloudIdentityData"].Execute(channel) as CloudIdentityData;
                    }, 
                    "BtleFittingData.GetCloudIdentityData",
                    side
                    ).ConfigureAwait(false);
                    
                    // If the command gives back null or some other type, cloudIdentityData is null
                    // here and bleAddress stays null.
                    bleAddress = cloudIdentityData?.BluetoothAddress.ConvertToByteArray();
                }
                
                // Get BleAuthenticationToken
                FittingNetworkNode networkNode = DeviceDetect.GetFittingSessionNode(side);
                // Over a wired link this replaces the node's token with a freshly generated one;
                // over wireless the node keeps the token it already has.
                await GenerateBleAuthenticationTokenWiredAsync(side, networkNode).ConfigureAwait(false);

                var authenticationToken = networkNode?.AuthenticationToken;
                
                if (authenticationToken != null && bleAddress != null)
                {
                    // Each short field becomes two bytes in machine byte order, so a fitting key
                    // index of 5 gives {5, 0} on a little-endian machine.
                    fittingSessionToken = new FittingSessionToken
                    {
                        Side = side,
                        HIUniqueID = authenticationToken.HybridIdentifier,
                        BlueToothAddress = bleAddress,
                        FittingIndex = BitConverter.GetBytes((short)authenticationToken.FittingKeyIndex),
                        FittingType = BitConverter.GetBytes((short)authenticationToken.FittingType),
                        AesBaseKeyVersion = BitConverter.GetBytes((short)authenticationToken.AesBaseKeyVersion),
                        TokenBaseKey = authenticationToken.TokenBaseKey,
                        SharedIndex = BitConverter.GetBytes(authenticationToken.SharedIndex)[0]
                    };
                }

                // The node's name and serial number are logged even when no token could be built.
                CyveZoLogger.Instance.Log(">>> HI information for Cloud Registration:  ", Category.Information);
                CyveZoLogger.Instance.Log(">>> Device Name : " + networkNode?.DeviceName, Category.Information);
                CyveZoLogger.Instance.Log(">>> Device Serial Number : " + networkNode?.SerialNumber, Category.Information);
                if (fittingSessionToken != null)
                {
                    // The unique ID and address are logged as Base64 text rather than raw bytes.
                    string HIUID = CyveZo.XPlatform.Helpers.ConversionHelpers.GetBase64StringFromBytes(fittingSessionToken.HIUniqueID);
                    CyveZoLogger.Instance.Log(">>> HIUniqueID HIID: " + HIUID, Category.Information);
                    string BTAddress = CyveZo.XPlatform.Helpers.ConversionHelpers.GetBase64StringFromBytes(fittingSessionToken.BlueToothAddress);
                    CyveZoLogger.Instance.Log(">>> BlueToothAddress BTAddress: " + BTAddress, Category.Information);
                }
            }

            return fittingSessionToken;
        }

        /// <summary>
        /// Returns null for Both, None or a side that is not connected; otherwise it returns the
        /// node's token text, refreshed first on wired links.
        /// </summary>
        public async Task<string> GetAuthenticationTokenAsync(EarSide side)
        {
            if (!side.IsMonaural() || !ConnectedSide.ContainsSide(side))
                return null;

            FittingNetworkNode fittingNetworkNode = DeviceDetect.GetFittingSessionNode(side);

            if (fittingNetworkNode != null)
            {
                await GenerateBleAuthenticationTokenWiredAsync(side, fittingNetworkNode).ConfigureAwait(false);
            }

            return fittingNetworkNode?.AuthenticationToken?.ToString();
        }

        /// <summary>
        /// Asks the instrument to generate a token and stores it on the node, but only for wired
        /// communication and when the command is available.
        /// </summary>
        private async Task GenerateBleAuthenticationTokenWiredAsync(EarSide side, FittingNetworkNode networkNode)
        {
            if (networkNode != null && !this.DeviceCommunication.IsWireless)
            {
                var hi = this.DeviceSession.GetHearingInstrument(side);
                var channel = this.DeviceCommunication.GetChannel(side);
                if (hi != null && channel != null && hi.Commands.ContainsKey("BtleFittingData.GenerateAuthenticationToken"))
                {
                    try
                    {
                        await DeviceTask.Run(() =>
                        {
                            // If the command returns anything other than a BleAuthenticationToken,
                            // the node's token becomes null.
                            networkNode.AuthenticationToken = hi.Commands["BtleFittingData.GenerateAuthenticationToken"].Execute(channel) as BleAuthenticationToken;
                            CyveZoLogger.Instance.Log($"AuthenticationToken:: {"BtleFittingData.GetCloudIdentityData"} command returned: {(networkNode.AuthenticationToken != null ? "a token" : "no token")}", Category.Information);
                        },
                            "BtleFittingData.GenerateAuthenticationToken",
                            side
                        ).ConfigureAwait(false);

                    }
                    catch (System.Exception ex)
                    {

                        // Failures are only logged, so callers go on with whatever token the node
                        // then holds.
                        CyveZoLogger.Instance.LogException(ex);
                    }
                }
            }

        }

        /// <summary>
        /// When no token was supplied for a side, its field is null and the node's token is
        /// overwritten with null.
        /// </summary>
        private void SetAuthenticationTokens(IEnumerable<FittingNetworkNode> nodesToConnect)
        {
            FittingNetworkNode leftNode = nodesToConnect.FirstOrDefault(x => x.Side == Ratatosk.Side.Left);
            if (leftNode != null)
                leftNode.AuthenticationToken = _LeftAuthenticationToken;

            FittingNetworkNode rightNode = nodesToConnect.FirstOrDefault(x => x.Side == Ratatosk.Side.Right);
            if (rightNode != null)
                rightNode.AuthenticationToken = _RightAuthenticationToken;
        }

        /// <summary>
        /// Binaural or None sides are ignored; the parsed token is kept until the next ConnectAsync
        /// applies it.
        /// </summary>
        public void SetAuthenticationToken(EarSide side, string token)
        {
            if (!side.IsMonaural())
                return;

            if (side == EarSide.Left)
                _LeftAuthenticationToken = BleAuthenticationToken.CreateFromString(token);
            else
                _RightAuthenticationToken = BleAuthenticationToken.CreateFromString(token);
        }

        public void ClearLostConnectionSide()
        {
            LostConnectionSide = EarSide.None;
        }

        private bool IsAnyConnectedDeviceInDFUMode => (_ConnectedDeviceInDFUModeSide != EarSide.None);

        /// <summary>
        /// Drops sides whose session node has gone before returning, so the cached DFU side never
        /// names a side without a node.
        /// </summary>
        public EarSide GetConnectedDeviceInDFUModeSide()
        {
            if (FittingSession?.LeftNode == null)
                _ConnectedDeviceInDFUModeSide.Exclude(EarSide.Left);

            if (FittingSession?.RightNode == null)
                _ConnectedDeviceInDFUModeSide.Exclude(EarSide.Right);

            return _ConnectedDeviceInDFUModeSide;
        }

        /// <summary>
        /// Unlike the cached DFU side, this reads the current Mode of each session node on every
        /// call.
        /// </summary>
        public EarSide GetDevicesInDFUModeSide()
        {
            EarSide devicesInDFUMode = EarSide.None;

            if (FittingSession.LeftNode?.Mode == FittingNetworkNodeMode.Dfu)
                devicesInDFUMode.Include(EarSide.Left);

            if (FittingSession.RightNode?.Mode == FittingNetworkNodeMode.Dfu)
                devicesInDFUMode.Include(EarSide.Right);

            return devicesInDFUMode;
        }

        /// <summary>
        /// Re-enables fitting mode in the session options, so each connect starts by asking for
        /// normal fitting mode.
        /// </summary>
        private void ResetConnectedDeviceInDFUMode()
        {
            _ConnectedDeviceInDFUModeSide = EarSide.None;
            FittingSession.Options.ShouldEnableFittingMode = true;
        }

        /// <summary>
        /// Convenience method to check if a device is connected to the DFU or normal fittingmode.
        /// </summary>
        /// <param name="side"></param>
        /// <returns>
        /// true if a device on the given side is connected in DFU mode.
        /// </returns>
        private bool CheckIfAnyConnectedDeviceInDFUMode(EarSide side = EarSide.Both)
        {
            bool isAnyInDFUMode = false;

            if (side.IsBinaural())
            {
                isAnyInDFUMode = CheckIfAnyConnectedDeviceInDFUMode(EarSide.Left);
                isAnyInDFUMode |= CheckIfAnyConnectedDeviceInDFUMode(EarSide.Right);
            }
            else if (side.IsMonaural())
            {
                FittingNetworkNode fittingNetworkNode = DeviceDetect.GetFittingSessionNode(side);

                // A side without a session node counts as not in DFU mode.
                if (fittingNetworkNode != null)
                {
                    isAnyInDFUMode = (fittingNetworkNode.Mode == FittingNetworkNodeMode.Dfu);

                    if (isAnyInDFUMode)
                    {
                        CyveZoLogger.Instance.Log($"{side} device is in DFU mode:  {fittingNetworkNode}", Category.Debug);
                        _ConnectedDeviceInDFUModeSide.Include(side);
                    }
                }
            }

            return isAnyInDFUMode;
        }

        /// <summary>
        /// True only if side is not None and every ear it contains has a session node, so Both with
        /// only a right node gives false.
        /// </summary>
        internal bool VerifyConnectSide(EarSide side)
        {
            bool res = (side != EarSide.None);

            if (side.ContainsSide(EarSide.Right))
                res = res && (FittingSession.RightNode != null);

            if (side.ContainsSide(EarSide.Left))
                res = res && (FittingSession.LeftNode != null);

            return res;
        }

        /// <summary>Create HearingInstrument and set it on FittingSession. If a HI already exists, we are updating the database, and should leave the exising Hi untouched</summary>
        internal HearingInstrument GetHearingInstrument(FittingNetworkNode node)
        {
            // A side that matches neither session node yields None, and the method then returns
            // null without creating anything.
            HearingInstrument hearingInstrument = null;
            EarSide sideToCreate = GetFittingNetworkNodeSide(node);

            if (sideToCreate.IsMonaural())
            {
                hearingInstrument = DeviceSession.GetHearingInstrument(sideToCreate);
                // The existing instrument is kept only when its name equals the CDI name resolved
                // for the node's device name; otherwise it is rebuilt from the detected device.
                var deviceName = GetCDIFromDeviceName(node.DeviceName);
                if (hearingInstrument == null || hearingInstrument.Name != deviceName)
                {
                    CyveZoLogger.Instance.Log(">>> Connect: Creating HearingInstrument during connect", Category.Information);
                    DeviceSession.CreateHearingInstrumentFromDetected(sideToCreate, true, true);
                    hearingInstrument = DeviceSession.GetHearingInstrument(sideToCreate);
                }

                // The instrument handed to the session is always put in pairing mode and stored on
                // the matching session side.
                hearingInstrument.Mode = HearingInstrumentMode.Pairing;
                SetFittingSessionHearingInstrument(sideToCreate, hearingInstrument);
            }

            return hearingInstrument;
        }

        /// <summary>
        /// Maps a node to the session side that holds it; a node held by neither side gives None.
        /// </summary>
        private EarSide GetFittingNetworkNodeSide(FittingNetworkNode node)
        {
            if (FittingSession.RightNode == node)
                return EarSide.Right;
            else if (FittingSession.LeftNode == node)
                return EarSide.Left;
            else
                return EarSide.None;
        }

        private EarSide GetFittingSessionConnectingSide()
        {
            EarSide connectingSide = EarSide.None;

            if (FittingSession.RightNode != null)
                connectingSide.Include(EarSide.Right);

            if (FittingSession.LeftNode != null)
                connectingSide.Include(EarSide.Left);

            return connectingSide;
        }

        /// <summary>
        /// Counts only nodes whose IsConnected flag is true, so a node that exists but is not
        /// connected is left out.
        /// </summary>
        private EarSide GetFittingSessionConnectedSide()
        {
            EarSide connectingSide = EarSide.None;

            if (FittingSession.RightNode?.IsConnected == true)
                connectingSide.Include(EarSide.Right);

            if (FittingSession.LeftNode?.IsConnected == true)
                connectingSide.Include(EarSide.Left);

            return connectingSide;
        }

        /// <summary>
        /// Only Left or Right are handled, so Both or None changes nothing.
        /// </summary>
        private void SetFittingSessionHearingInstrument(EarSide side, HearingInstrument hearingInstrument)
        {
            if (side == EarSide.Right)
                FittingSession.RightInstrument = hearingInstrument;

            if (side == EarSide.Left)
                FittingSession.LeftInstrument = hearingInstrument;
        }

        /// <summary>
        /// Does nothing and returns None unless the session reports that a settings transfer is
        /// required.
        /// </summary>
        private async Task<CommunicationStatusMessage> HandleTransferSettings()
        {
            CommunicationStatusMessage communicationStatusMessage = CommunicationStatusMessage.None;

            try
            {
                LogFittingSessionNode(EarSide.Both);

                if (FittingSession.IsSettingsTransferRequired)
                {
                    CyveZoLogger.Instance.Log($"FirmwareUpdate:: Handle TransferSettings FittingSession: {FittingSession}", Category.Debug);
                    // The required sides are used here only to log which nodes the transfer
                    // concerns.
                    var settingsTransferRequiredSide = GetSettingsTransferRequiredSide();
                    if (settingsTransferRequiredSide.ContainsSide(EarSide.Left))
                    {
                        var info = DeviceDetect.GetDeviceInformation(EarSide.Left) as DeviceInformation;
                        CyveZoLogger.Instance.Log($"FirmwareUpdate:: TransferSettings required for {EarSide.Left}: {info?.FittingNetworkNode}", Category.Debug);
                    }

                    if (settingsTransferRequiredSide.ContainsSide(EarSide.Right))
                    {
                        var info = DeviceDetect.GetDeviceInformation(EarSide.Right) as DeviceInformation;
                        CyveZoLogger.Instance.Log($"FirmwareUpdate:: TransferSettings required for {EarSide.Right}: {info?.FittingNetworkNode}", Category.Debug);
                    }

                    await DeviceTask.Run(() =>
                    {
                        // The transfer resolves CDI names through GetCDIFromDeviceName.
                        var fittingSessionTransferSettingsOptions = new FittingSessionTransferSettingsOptions(GetCDIFromDeviceName);
                        
                        FittingSession.TransferSettings(fittingSessionTransferSettingsOptions);
                    },
                    "TransferSettings",
                    EarSide.None
                    ).ConfigureAwait(false);

                    // After the transfer the devices are detected again, and the result of that
                    // detection becomes the result of this method.
                    communicationStatusMessage = await HandleDetection();

                    if (communicationStatusMessage != CommunicationStatusMessage.None)
                        CyveZoLogger.Instance.Log($">>> FirmwareUpdate:: DeviceDetect in Handle TransferSettings settings failed: {communicationStatusMessage}", Category.Error);
                }
            }
            catch (Exception e)
            {
                CyveZoLogger.Instance.Log($">>> FirmwareUpdate:: HandleTransferSettings failed.", Category.Error);
                // Any exception during transfer or re-detection becomes ConnectFailed, which makes
                // ConnectAsync return at once.
                communicationStatusMessage = CommunicationStatusMessage.ConnectFailed;
                CyveZoLogger.Instance.LogException(e);
            }

            return communicationStatusMessage;
        }

        /// <summary>
        /// Starts out as ConnectFailed, so an exception before the detection result arrives leaves
        /// that status.
        /// </summary>
        private async Task<CommunicationStatusMessage> HandleDetection()
        {
            CommunicationStatusMessage communicationStatusMessage = CommunicationStatusMessage.ConnectFailed;

            IDeviceInformation leftDeviceInformation = DeviceDetect.GetDeviceInformation(EarSide.Left);
            IDeviceInformation rightDeviceInformation = DeviceDetect.GetDeviceInformation(EarSide.Right);
            // A side needs re-detection only if detected information already exists for it, so a
            // side never detected counts as done from the start.
            _LeftDetectionNeeded = (leftDeviceInformation != null);
            _RightDetectionNeeded = (rightDeviceInformation != null);
            if (_LeftDetectionNeeded)
                CyveZoLogger.Instance.Log($"FirmwareUpdate:: Need detection for {EarSide.Left}", Category.Debug);
            if (_RightDetectionNeeded)
                CyveZoLogger.Instance.Log($"FirmwareUpdate:: Need detection for {EarSide.Right}", Category.Debug);
            // Subscribed before detection starts so no event is missed, and removed in the finally
            // block so the handler does not stay attached after this call.
            DeviceDetect.DeviceDetected += OnDeviceDetected;

            try
            {
                CyveZoLogger.Instance.Log($"FirmwareUpdate:: Handle Detection after TransferSettings FittingSession: {FittingSession}", Category.Information);
                var appSettingsSection = GetDllConfiguration()?.AppSettings;
                var multiDetectMaxRetryCountString = appSettingsSection?.Settings["MultiDetectMaxRetryCount"]?.Value;
                // A missing or non-numeric retry count leaves the value at 0, since TryParse sets
                // its out value to 0 on failure.
                int.TryParse(multiDetectMaxRetryCountString != null ? multiDetectMaxRetryCountString.ToString() : null, out int multiDetectMaxRetryCount);

                var durationString = appSettingsSection?.Settings["Duration"]?.Value;
                // The duration is parsed with the invariant culture, so the config value reads the
                // same on every machine locale.
                if (!int.TryParse(durationString != null ? durationString.ToString() : null, NumberStyles.Any, CultureInfo.InvariantCulture, out int duration))
                {
                    duration = 30000; // default if the config not available
                }

                // Exact detection is requested for the devices already known on each side, using
                // the timeout and retry count read from config.
                communicationStatusMessage = await DeviceDetect.DetectDevicesAsync(rightDeviceInformation, leftDeviceInformation, detectTimeout: duration, isExactDetect: true, multiDetectMaxRetryCount: multiDetectMaxRetryCount).ConfigureAwait(false);
            }
            catch (Exception e)
            {
                CyveZoLogger.Instance.Log($">>> HandleDetection: DetectDevicesAsync failed.", Category.Error);
                communicationStatusMessage = CommunicationStatusMessage.ConnectFailed;
                CyveZoLogger.Instance.LogException(e);
            }
            finally
            {
                DeviceDetect.DeviceDetected -= OnDeviceDetected;
            }

            return communicationStatusMessage;
        }

        /// <summary>
        /// Being async void, any exception that escaped would not reach a caller, so the body
        /// catches and logs everything.
        /// </summary>
        private async void OnDeviceDetected(object sender, IDeviceInformation e)
        {
            try
            {
                if (e is DeviceInformation deviceInformation)
                {
                    CyveZoLogger.Instance.Log($"DetectedDevice:: DeviceInfo device: {deviceInformation.FittingNetworkNode}, DateModified={deviceInformation.FittingNetworkNode?.DateModified.DateTime}", Category.Debug);

                    var leftInfo = DeviceDetect.GetDeviceInformation(EarSide.Left);
                    // Detected devices are matched by serial number to the side whose stored
                    // information they replace.
                    if ((leftInfo != null) && (leftInfo.SerialNumber == deviceInformation.SerialNumber))
                    {
                        DeviceDetect.SetDeviceInformation(EarSide.Left, deviceInformation);
                        _LeftDetectionNeeded = false;
                    }
                    var rightInfo = DeviceDetect.GetDeviceInformation(EarSide.Right);
                    if ((rightInfo != null) && (rightInfo.SerialNumber == deviceInformation.SerialNumber))
                    {
                        DeviceDetect.SetDeviceInformation(EarSide.Right, deviceInformation);
                        _RightDetectionNeeded = false;
                    }
                    // Example: with Left needing detection and Right absent from the start,
                    // detection stops as soon as the left serial number is seen.
                    if ((!_LeftDetectionNeeded) && (!_RightDetectionNeeded))
                    {
                        try
                        {
                            CyveZoLogger.Instance.Log($"DetectedDevice:: Stop detection", Category.Debug);
                            await DeviceDetect.StopDetectionAsync().ConfigureAwait(false);
                        }
                        catch (Exception e1)
                        {
                            CyveZoLogger.Instance.Log($">>> OnDeviceDetected: StopDetectionAsync failed.", Category.Error);
                            CyveZoLogger.Instance.LogException(e1);
                        }

                    }
                }
            }
            catch (Exception e2)
            {
                CyveZoLogger.Instance.Log($">>> OnDeviceDetected: OnDeviceDetected failed.", Category.Error);
                CyveZoLogger.Instance.LogException(e2);
            }
        }

        /// <summary>
        /// Returns the full name of the latest CDI for the device's product and major version, or
        /// null when either cannot be found.
        /// </summary>
        private string GetCDIFromDeviceName(string deviceName)
        {
            string cdiString = null;

            var stringVersion = new StringVersion(deviceName);
            var product = ConfigMan?.GetProduct(stringVersion?.Name, 0, true);
            if (product != null)
            {
                var deviceCDIMajorVersion = stringVersion?.Version;
                // A device name without a version asks for major version -1.
                int deviceCDIMajorVersionMajor = deviceCDIMajorVersion?.Major ?? -1;
                // For a device name with version 3.2, the latest CDI known for major version 3 is
                // looked up.
                var latestCDIStringVersionForMajorVersion = product.GetLatestCDIForMajorVersion(deviceCDIMajorVersionMajor);
                if (latestCDIStringVersionForMajorVersion != null)
                    cdiString = latestCDIStringVersionForMajorVersion.FullName;
            }

            if (cdiString != null)
                CyveZoLogger.Instance.Log($"CDI {cdiString} found for {deviceName}", Category.Information);
            else
                CyveZoLogger.Instance.Log($"Unable to find CDI for {deviceName}", Category.Error);

            return cdiString;
        }

        /// <summary>
        /// Returns None when no transfer is required, without asking the session for its side.
        /// </summary>
        private EarSide GetSettingsTransferRequiredSide()
        {
            EarSide settingsTransferRequiredSide = EarSide.None;

            if (FittingSession.IsSettingsTransferRequired)
                settingsTransferRequiredSide = FittingSession.GetSettingsTransferRequiredSide().ToEarSide();

            return settingsTransferRequiredSide;
        }

        /// <summary>
        /// For Both it logs Left and then Right; sides without a node are skipped.
        /// </summary>
        private void LogFittingSessionNode(EarSide side = EarSide.Both)
        {
            if (side == EarSide.None)
                return;

            if (side.IsBinaural())
            {
                LogFittingSessionNode(EarSide.Left);
                LogFittingSessionNode(EarSide.Right);
            }
            else
            {
                var node = side == EarSide.Right ? FittingSession.RightNode : FittingSession.LeftNode;

                if (node != null)
                    CyveZoLogger.Instance.Log($"FittingSession node for {side}: {node}", Category.Information);
            }
        }

        /// <summary>
        /// Runs only when the major firmware update preference is enabled; otherwise it returns
        /// None and false.
        /// </summary>
        private async Task<(CommunicationStatusMessage, bool)> HandleAlignAndReplacementHearingInstrument(EarSide sameModelAsSessionSide)
        {
            CommunicationStatusMessage communicationStatusMessage = CommunicationStatusMessage.None;
            bool needsProgramsCreated = false;

            if (IsOfflineFirmwareUpdateMajorAvailable)
            {
                try
                {
                    CyveZoLogger.Instance.Log($"FirmwareUpdate:: Handle AlignAndReplace FittingSession: {FittingSession}", Category.Information);
                    LogFittingSessionNode(EarSide.Both);
                    var shouldAlignAndReplaceSide = GetShouldAlignAndReplaceSide(sameModelAsSessionSide);
                    CyveZoLogger.Instance.Log($"FirmwareUpdate:: Apply AlignAndReplace for {shouldAlignAndReplaceSide}", Category.Debug);
                    if (shouldAlignAndReplaceSide != EarSide.None)
                    {
                        // Only sides picked for align and replace get a target node; the other
                        // side is passed as null.
                        var leftNode = shouldAlignAndReplaceSide.ContainsSide(EarSide.Left) ? DeviceDetect.GetFittingSessionNode(EarSide.Left) : null;
                        var rightNode = shouldAlignAndReplaceSide.ContainsSide(EarSide.Right) ? DeviceDetect.GetFittingSessionNode(EarSide.Right) : null;

                        if (leftNode != null)
                            CyveZoLogger.Instance.Log($"FirmwareUpdate:: AlignAndReplace {EarSide.Left} Target Instrument DeviceName={leftNode.DeviceName}", Category.Debug);

                        if (rightNode != null)
                            CyveZoLogger.Instance.Log($"FirmwareUpdate:: AlignAndReplace {EarSide.Right} Target Instrument DeviceName={rightNode.DeviceName}", Category.Debug);

                        IAlialleRenInstrumentsOptions alialleRenInstrumentsOptions = new AlialleRenInstrumentsOptions();
                        // Properties missing on the target are ignored, while program alignment
                        // issues go to AligningProgramsIssueOccured, which asks to stop.
                        alialleRenInstrumentsOptions.DoIgnoreMissingProperties = true;
                        alialleRenInstrumentsOptions.AligningProgramsIssueOccured += AligningProgramsIssueOccured;
                        // New target instruments are built through
                        // GetAlignAndReplacementHearingInstrument, which always creates a fresh
                        // one from the detected device.
                        alialleRenInstrumentsOptions.HearingInstrumentCreator = GetAlignAndReplacementHearingInstrument;

                        // The current instruments become the source of the alignment; a side not
                        // being aligned gets a null source.
                        FittingSession.LeftInstrument = shouldAlignAndReplaceSide.ContainsSide(EarSide.Left) ? DeviceSession.GetHearingInstrument(EarSide.Left) : null;
                        FittingSession.RightInstrument = shouldAlignAndReplaceSide.ContainsSide(EarSide.Right) ? DeviceSession.GetHearingInstrument(EarSide.Right) : null;

                        if (FittingSession.LeftInstrument != null)
                            CyveZoLogger.Instance.Log($"FirmwareUpdate:: AlignAndReplace {EarSide.Left} Source Instrument DeviceName={FittingSession.LeftInstrument.DeviceName}", Category.Debug);

                        if (FittingSession.RightInstrument != null)
                            CyveZoLogger.Instance.Log($"FirmwareUpdate:: AlignAndReplace {EarSide.Right} Source Instrument DeviceName={FittingSession.RightInstrument.DeviceName}", Category.Debug);

                        await DeviceTask.Run(() =>
                        {
                            // The references are taken before the call so the old source
                            // instruments can still be disposed after the session has been given
                            // the new ones.
                            var oldLeftInstrument = FittingSession.LeftInstrument;
                            var oldRightInstrument = FittingSession.RightInstrument;

                            FittingSession.AlignAndReplaceHearingInstruments(leftNode, rightNode, alialleRenInstrumentsOptions);

                            // The source instruments will be some what undefined after the align and replace - time to dispose them
                            oldLeftInstrument?.Dispose();
                            oldRightInstrument?.Dispose();

                            CyveZoLogger.Instance.Log($"FirmwareUpdate:: AlignAndReplace was successful", Category.Debug);
                        },
                        "AlignAndReplaceHearingInstruments",
                        EarSide.None
                        ).ConfigureAwait(false);

                        alialleRenInstrumentsOptions.AligningProgramsIssueOccured -= AligningProgramsIssueOccured;
                        // Set only after a completed align and replace, so ConnectAsync rebuilds
                        // the program wrappers for the new instruments.
                        needsProgramsCreated = true;
                    }
                }
                catch (Exception e)
                {
                    CyveZoLogger.Instance.Log($"FirmwareUpdate:: Handle HandleAlignAndReplacementHearingInstrument failed.", Category.Error);
                    // A failure in any step here makes ConnectAsync return ConnectFailed before
                    // connecting.
                    communicationStatusMessage = CommunicationStatusMessage.ConnectFailed;
                    CyveZoLogger.Instance.LogException(e);
                }
            }

            return (communicationStatusMessage, needsProgramsCreated);
        }

        private bool ShouldAlignAndReplaceSide(EarSide sameModelAsSessionSide, EarSide isMajorVersionDifferentSide, EarSide side)
        {
            return sameModelAsSessionSide.ContainsSide(side) && isMajorVersionDifferentSide.ContainsSide(side);
        }

        /// <summary>
        /// Returns what side(s) that should be updated using Align and Replace.
        /// 1. Check if same model type, check major version of the side(firmware, cdi and hi) to align and replace; both sides or one
        /// </summary>
        /// <param name="sameModelAsSessionSide"></param>
        /// <returns></returns>
        private EarSide GetShouldAlignAndReplaceSide(EarSide sameModelAsSessionSide)
        {
            // A side is picked only if it has the same model as the session and its major version
            // changed.
            EarSide shouldAlignAndReplaceSide = EarSide.None;

            if (sameModelAsSessionSide.ContainsSide(EarSide.Left) && IsMajorVersionDifferent(EarSide.Left))
                shouldAlignAndReplaceSide.Include(EarSide.Left);

            if (sameModelAsSessionSide.ContainsSide(EarSide.Right) && IsMajorVersionDifferent(EarSide.Right))
                shouldAlignAndReplaceSide.Include(EarSide.Right);

            return shouldAlignAndReplaceSide;
        }

        /// <summary>
        /// Compares the major version of the detected device name with that of the existing
        /// instrument's device name; minor versions are ignored.
        /// </summary>
        private bool IsMajorVersionDifferent(EarSide side)
        {
            bool isMajorVersionDifferent = false;

            if (side.IsMonaural())
            {
                FittingNetworkNode fittingNetworkNode = DeviceDetect.GetFittingSessionNode(side);

                if (fittingNetworkNode != null)
                {
                    Version hiSessionVersion = null;
                    IDeviceInformation deviceInformation = DeviceDetect.GetDeviceInformation(side);
                    // If either the device information or the instrument is missing, its version
                    // stays null and the result is false.
                    if (deviceInformation != null)
                        hiSessionVersion = new Version(deviceInformation.DeviceName.Version.Major, deviceInformation.DeviceName.Version.Minor);

                    Version instrumentVersion = null;
                    var instrument = DeviceSession.GetHearingInstrument(side);
                    if (instrument != null)
                    {
                        StringVersion hiDeviceName = new StringVersion(instrument.DeviceName);
                        instrumentVersion = new Version(hiDeviceName.Version.Major, hiDeviceName.Version.Minor);
                    }

                    // Example: detected 3.1 against an instrument at 2.7 gives majors 3 and 2 and
                    // so true, while 3.1 against 3.9 gives false.
                    if (instrumentVersion != null && hiSessionVersion != null)
                        isMajorVersionDifferent = instrumentVersion.Major != hiSessionVersion.Major;

                    if (isMajorVersionDifferent)
                        CyveZoLogger.Instance.Log($"FirmwareUpdate:: AlignAndReplace {side} instrument from version: {instrumentVersion} to version: {hiSessionVersion}", Category.Debug);
                }
            }

            return isMajorVersionDifferent;
        }

        /// <summary>
        /// Unlike GetHearingInstrument, this always creates a new instrument from the detected
        /// device and does not put it on the session.
        /// </summary>
        internal HearingInstrument GetAlignAndReplacementHearingInstrument(FittingNetworkNode node)
        {
            HearingInstrument hearingInstrument = null;
            EarSide sideToCreate = GetFittingNetworkNodeSide(node);

            if (sideToCreate.IsMonaural())
            {
                DeviceSession.CreateHearingInstrumentFromDetected(sideToCreate, false, false);
                hearingInstrument = DeviceSession.GetHearingInstrument(sideToCreate);
                CyveZoLogger.Instance.Log($"FirmwareUpdate:: Creating HearingInstrument during AlignAndReplace", Category.Debug);
            }

            return hearingInstrument;
        }

        /// <summary>
        /// Always returns true, which asks the alignment to stop; when event data is present, the
        /// details are logged first.
        /// </summary>
        private bool AligningProgramsIssueOccured(object sender, AlignProgramsEventArgs e)
        {
            bool stop = true;

            // We do not accept alignment errors, so the issue is logged and the alignment is told to stop.
            if (e != null)
            {
                StringBuilder stringbuilder = new StringBuilder();
                stringbuilder.AppendLine($">>> AlignAndReplace: Alignining Program issue occurred during align and replace.");
                stringbuilder.AppendLine($" AlignProgramsErrorType: {e.AlignProgramsErrorType}");
                stringbuilder.AppendLine($" SourceProgram: {e.SourceProgram?.Name}");
                stringbuilder.AppendLine($" TargetProgram: {e.TargetProgram?.Name}");
                stringbuilder.AppendLine($" SourceProperty: {e.SourceProperty?.Name} = {e.SourceProperty?.Value}");
                stringbuilder.AppendLine($" TargetProperty: {e.TargetProperty?.Name} = {e.TargetProperty?.Value}");

                CyveZoLogger.Instance.Log(stringbuilder.ToString(), Category.Error);
            }

            return stop;
        }

        private bool IsOfflineFirmwareUpdateMajorAvailable
        {
            // Reads as false when no preference service is available.
            get => _PreferenceService?.GetValue<bool>("OfflineFirmwareUpdateMajorJallerix") ?? false;
        }

        private void CheckForNumbSkullDeveloper()
        {
            if (FittingSession.RightNode != null && FittingSession.LeftNode != null)
            {
                if (FittingSession.RightNode.SerialNumber == FittingSession.LeftNode.SerialNumber)
                {
                    throw new Exception("Numbskull Developer detected! Do not burn devices with identical serialnumber! Go reburn your devices with UNIQUE numeric serial numbers!!!!");
                }
            }
        }

        private void CheckForNumericSerialNumber(EarSide side = EarSide.Both)
        {
            if (side == EarSide.None)
                return;

            if (side == EarSide.Both)
            {
                CheckForNumericSerialNumber(EarSide.Left);
                CheckForNumericSerialNumber(EarSide.Right);
            }
            else
            {
                var node = side == EarSide.Left ? FittingSession.LeftNode : FittingSession.RightNode;

                if (node != null)
                {
                    bool isNumeric = long.TryParse(node.SerialNumber, out var _);
                    if (!isNumeric)
                    {
                        throw new Exception($"The serial number '{node.SerialNumber}' for device {node.DeviceName} is not numeric! Devices from the factory come like this! Go reburn your device with unique NUMERIC serial number!!!!");
                    }

                }
            }
        }

        /// <summary>
        /// Skipped entirely while any device is in DFU mode; a mismatch between node and instrument
        /// serial numbers is only logged and does not fail the connect.
        /// </summary>
        private void VerifySerialNumber(EarSide side)
        {
            if (CheckIfAnyConnectedDeviceInDFUMode())
                return;

            FittingNetworkNode fittingNetworkNode = (side == EarSide.Left) ? FittingSession.LeftNode : FittingSession.RightNode;
            HearingInstrument hearingInstrument = DeviceSession.GetHearingInstrument(side);

            if (fittingNetworkNode != null && hearingInstrument != null)
            {
                string serialNumber = fittingNetworkNode.SerialNumber;
                // The instrument's serial number comes from its storage layout identification item
                // and is null if any part of that chain is missing.
                string hearingInstrumentSerialNumber = hearingInstrument.StorageLayout?.MiniIdentificationItem?.SerialNumber;
                if (serialNumber != hearingInstrumentSerialNumber)
                    CyveZoLogger.Instance.Log($"ConnectedDevice:: {side}: {fittingNetworkNode} {Environment.NewLine}Hearinginstrument SerialNumber does not match detected SerialNumber: {hearingInstrumentSerialNumber} != {serialNumber}", Category.Error);
            }
        }

        /// <summary>
        /// For Both it logs Left then Right; receiver details are added only when the node has
        /// current receiver data.
        /// </summary>
        internal void LogConnectedDevices(EarSide side = EarSide.Both)
        {
            if (side == EarSide.None)
                return;

            if (side == EarSide.Both)
            {
                LogConnectedDevices(EarSide.Left);
                LogConnectedDevices(EarSide.Right);
            }
            else
            {
                var node = side == EarSide.Left ? FittingSession.LeftNode : FittingSession.RightNode;

                if (node != null)
                {
                    if (node.CurrentReceiverData != null)
                    {
                        CyveZoLogger.Instance.Log($"ConnectedDevice:: Connected device for {side}: {node}{Environment.NewLine}DateModified={node.DateModified.DateTime} {Environment.NewLine}FittedReceiverData:    Version={node?.FittedReceiverData?.RomVersion}, SerialNumber={node?.FittedReceiverData?.SerialNumber}, Side={ node?.FittedReceiverData?.Side}, PowerLevel={node?.FittedReceiverData?.PowerLevel}, TubeLenght={node?.FittedReceiverData?.TubeLength} {Environment.NewLine}CurrentReceiverData: Version={node?.CurrentReceiverData?.RomVersion}, SerialNumber={node?.CurrentReceiverData?.SerialNumber}, Side={node?.CurrentReceiverData?.Side}, PowerLevel={node?.CurrentReceiverData?.PowerLevel}, TubeLenght={node?.CurrentReceiverData?.TubeLength}", Category.Debug);
                    }
                    else
                    {
                        CyveZoLogger.Instance.Log($"ConnectedDevice:: Connected device for {side}: {node}", Category.Debug);
                    }
                }
            }
        }

        public override void Dispose()
        {
        }

        /// <summary>
        /// True when the session exists and at least one ear is connected.
        /// </summary>
        public bool IsConnected()
        {
            return FittingSession != null && (FittingSession.IsRightConnected || FittingSession.IsLeftConnected);
        }

        // If side == EarSide.Both and only one side is connected, then this function would return false.
        // If side == EarSide.Both and both side is connected, then this function would return true.
        public bool IsConnected(EarSide side)
        {
            bool connected = false;

            // None is never connected.
            if (side == EarSide.None)
                return false;

            if (side == EarSide.Both)
            {
                connected = IsConnected(EarSide.Left);
                connected &= IsConnected(EarSide.Right);
            }
            else
            {
                connected = (side == EarSide.Left) ? (FittingSession?.IsLeftConnected == true) : (FittingSession?.IsRightConnected == true);
            }

            return connected;
        }

        /// <summary>
        /// Opens the config file named after the calling assembly plus ".dll.config"; the caller
        /// here is HandleDetection, which lives in this class's assembly.
        /// </summary>
        private Configuration GetDllConfiguration()
        {
            var fileMap = new ExeConfigurationFileMap { ExeConfigFilename = Assembly.GetCallingAssembly().GetName().Name + ".dll.config" };
            return ConfigurationManager.OpenMappedExeConfiguration(fileMap, ConfigurationUserLevel.None);
        }

        #region DFU Mode methods

        (FittingNetworkNode Left, FittingNetworkNode Right, HearingInstrument LeftInstrument, HearingInstrument RightInstrument) _SavedItems;

        /// <summary>
        /// Save the database representations of side that is in DFU mode
        /// </summary>
        /// <param name="inDFUModeSide">Side in DFU mode</param>
        public void SaveCurrentItems(EarSide inDFUModeSide)
        {
            FittingNetworkNode leftNode = null;
            FittingNetworkNode rightNode = null;
            HearingInstrument leftInstrument = null;
            HearingInstrument rightInstrument = null;

            if (inDFUModeSide.ContainsSide(EarSide.Left))
            {
                leftNode = FittingSession.LeftNode;
                leftInstrument = FittingSession.LeftInstrument;
            }

            if (inDFUModeSide.ContainsSide(EarSide.Right))
            {
                rightNode = FittingSession.RightNode;
                rightInstrument = FittingSession.RightInstrument;
            }

            _SavedItems = (Left: leftNode, Right: rightNode, LeftInstrument: leftInstrument, RightInstrument: rightInstrument);
        }

        /// <summary>
        /// Clear the database representations of side that is in DFU mode
        /// </summary>
        /// <param name="inDFUModeSide">Side in DFU mode</param>
        public void ClearDFUModeSide(EarSide inDFUModeSide)
        {
            if (inDFUModeSide.ContainsSide(EarSide.Left))
            {
                FittingSession.LeftNode = null;
                FittingSession.LeftInstrument = null;
            }

            if (inDFUModeSide.ContainsSide(EarSide.Right))
            {
                FittingSession.RightNode = null;
                FittingSession.RightInstrument = null;
            }
        }

        /// <summary>
        /// Restore database representations form private _SavedItems
        /// </summary>
        public void RestoreCurrentItems()
        {
            if (_SavedItems.Left != null)
            {
                FittingSession.LeftNode = _SavedItems.Left;
                FittingSession.LeftInstrument = _SavedItems.LeftInstrument;
            }

            if (_SavedItems.Right != null)
            {
                FittingSession.RightNode = _SavedItems.Right;
                FittingSession.RightInstrument = _SavedItems.RightInstrument;
            }
        }

        #endregion DFU Mode methods
    }
}

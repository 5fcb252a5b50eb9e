/*
 * Sends HCI commands to a Bluetooth controller and keeps the host-side connection bookkeeping in
 * step with what the controller reports. Public command methods follow one pattern:
 * EnsureCommandsAreAllowed checks the layer's state flags, the arguments are packed into a command
 * buffer, and the buffer goes to the communicator through SendHciCommand, which refuses to send
 * while the reader is stopped. Connection-oriented commands register a secondary-response waiter
 * before sending, then wait for the completion event once the status reply succeeds. White list,
 * resolving list, advertising and connect work is delegated to manager objects that receive this
 * layer. Disconnect events and connection-list removals feed one cleanup path, and a successful
 * reset clears every connection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Runtime.CompilerServices;

using NLog;

using Nibelung.CPD;
using Nibelung.Domain;

using CyveZo.Nibelung.Communication.Base;
using CyveZo.Nibelung.Communication.Base.HCI;
using CyveZo.Nibelung.Communication.Base.HCI.Advertising;
using CyveZo.Nibelung.Communication.Base.HCI.Events;
using CyveZo.Nibelung.Communication.Base.HCI.Response;
using CyveZo.Nibelung.Communication.Base.L2CAP;

using CyveZo.Nibelung.Core;
using CyveZo.Nibelung.Core.Domain;

using CyveZo.Nibelung.HCI.Commands;
using CyveZo.Nibelung.HCI.Domain;
using CyveZo.Nibelung.HCI.Exceptions;
using CyveZo.Nibelung.HCI.Manager;
using CyveZo.Nibelung.HCI.Manager.Event;

using CyveZo.Nibelung.NoahLink;

namespace CyveZo.Nibelung.HCI
{
	/// <summary>
	/// Responsible for handling the HCI (Host Controller Interface) commands and events to the 
	/// AirLink device / Bluetooth Chip.
	/// </summary>
	public class HciLayer : IHciLayerInternals
	{
		/// <summary>
		/// One NLog logger shared by every instance; API-call logging, debug traces and the Ensure
		/// checks all write through it.
		/// </summary>
		private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

		/// <summary>
		/// Tracks open connections alongside the connection list: InternalAddConnection registers
		/// each handle with it, ConnectionListOnConnectionRemoved drops it, and
		/// ReadInitializeBufferSize hands it the controller's ACL buffer sizes.
		/// </summary>
		private readonly ICommunicationManager _communicationManager;
		/// <summary>
		/// Source of truth for known connection handles; ValidateIsKnownConnectionHandle and
		/// NumberOfOpenConnections read it, and its OnConnectionRemoved event drives the
		/// per-connection cleanup.
		/// </summary>
		private readonly IConnectionListUpdater _connectionList;
		/// <summary>
		/// Holds the custom opcode registrations, the scan-report merging switch and the LE
		/// start-encryption handle; this layer only forwards to it.
		/// </summary>
		private readonly IEventManager _eventManager;
		/// <summary>
		/// Read only by Reset, to choose between the extended and the standard reset command.
		/// </summary>
		private readonly IAirLink _airLink;
		/// <summary>
		/// Pending L2CAP waits for a handle are aborted through this factory when that connection
		/// leaves the list.
		/// </summary>
		private readonly IWaitForL2CapResponseFactory _waitForL2CapResponseFactory;
        /// <summary>
        /// Cleared after a successful reset and also handed to ConnectManager.
        /// </summary>
        private readonly IRemovedConnectionCache _removedConnectionCache;
        /// <summary>
        /// Its feature flags steer Initialize and scan-report merging; it is also handed to
        /// ConnectManager.
        /// </summary>
        private readonly NibelungOptions _options;

		/// <summary>
		/// Each manager is built in the constructor with this layer; the public methods below run
		/// EnsureCommandsAreAllowed first and then delegate to the matching manager.
		/// </summary>
		private readonly WhiteListManager _whiteListManager;
		private readonly ResolveListManager _resolveListManager;
		private readonly AdvertisingManager _advertisingManager;
		private readonly ConnectManager _connectManager;
		
		/// <summary>
		/// Set once by Dispose(bool), so a second Dispose call skips the unsubscribing.
		/// </summary>
		private bool _disposed;

		/// <summary>
		/// Emptied every time a scan is enabled, so merged reports never carry over from an earlier
		/// scan.
		/// </summary>
		protected ScanReportMerger ScanReportMerger { get; }
		/// <summary>
		/// This class sets it only while SendResetCommand is sending; while it is true every
		/// EnsureCommandsAreAllowed call rejects its opcode, so no other command goes out during a
		/// reset.
		/// </summary>
		protected bool ResetInProgress { get; set; }
		/// <summary>
		/// In this class it is written only by SetScanIsRunningCallback, after the communicator
		/// reports a scan-enable send as successful; EnsureScanNotRunning reads it to block scan
		/// parameter changes and connection creation.
		/// </summary>
		public bool ScanIsRunning
		{
			get => _scanIsRunning;
			protected set
			{
				// The generation is bumped on every write, so a callback that snapshotted an older
				// generation no longer passes the check in SetScanIsRunningCallback. For example,
				// two enable calls both snapshot 5; the first callback writes and the generation
				// becomes 6, the second sees 5 >= 6 fail and leaves the flag alone.
				_scanIsRunningGeneration++;
				_scanIsRunning = value;
			}
		}
		/// <summary>
		/// Counts writes to ScanIsRunning; Common_SetScanEnable snapshots it before sending.
		/// </summary>
		private long _scanIsRunningGeneration;
		private bool _scanIsRunning;
		/// <summary>
		/// Changed only when LeSetAddressResolutionEnable gets a successful response, so it follows
		/// what the controller accepted, not what was requested.
		/// </summary>
		public bool AddressResolutionEnabled { get; private set; }
		/// <summary>
		/// Set this before calling LeCreateConnection() - we don't want to send other commands while connecting
		/// </summary>
		public bool ConnectInProgress { get; set; }
		/// <summary>
		/// When true, white list and resolving list commands are refused while ConnectInProgress is
		/// set.
		/// </summary>
		public bool ConnectUsesWhitelist { get; set; }

		/// <summary>
		/// Set this before calling LeSetAdvertiseEnable() - we don't want to send other commands while advertising
		/// </summary>
		public bool AdvertisingIsRunning { get; set; }
		/// <summary>
		/// When true, white list and resolving list commands are refused while AdvertisingIsRunning
		/// is set.
		/// </summary>
		public bool AdvertisingUsesWhitelist { get; set; }

        /// <summary>
        /// Events
        /// </summary>
        public event EventHandler<ConnectionRemovedEventArgs> OnConnectionRemoved;

        /// <summary>
        /// Raised by ResetAllConnections after a successful reset, once the connection list and the
        /// removed-connection cache have been cleared.
        /// </summary>
        public event EventHandler OnResetAllConnections;

		/// <summary>
		/// Return true if the reader is running, false otherwise
		/// </summary>
		public bool IsReaderRunning => Communicator.IsReaderRunning;

        /// <summary> the FW hci events </summary>        
        public IHciEvents HciEvents => hciEvents;

        /// <summary> the FW hci events </summary>
        private readonly IHciEvents hciEvents;

        /// <summary>
        /// The ACL data packet length that is read in Initialize()
        /// </summary>
        public int AclDataPacketLength { get; private set; }

		/// <summary>
		/// The total number of ACL data buffers that is read in Initialize()
		/// </summary>
		public int AclTotalDataPackets { get; private set; }

        /// <summary>
        /// <see cref="IHciLayer{TConnection}.NumberOfOpenConnections"/>
        /// </summary>
        public int NumberOfOpenConnections => _connectionList.ConnectionsInfo.NumberOfConnections;

		public bool IsDisposed => _disposed;

        /// <summary>
        /// All command traffic goes through this; SendHciCommand checks IsReaderRunning first,
        /// while SendResetCommand and Common_SetScanEnable call SendCommand on it directly.
        /// </summary>
        protected ICommunicator Communicator { get; }

        #region Constructor

	    /// <param name="hciEvents">The Events field of the <see cref="ICommunicator"/> interface.
	    /// <see cref="ICommunicator.Events"/> can't be referenced as it violates the SOLID Interface Segregation Principle</param>
		public HciLayer(IConnectionFactory connectionFactory
				, ICommunicator communicator
			    , IHciEvents hciEvents
			    , ICommunicationManager communicationManager
				, IConnectionListUpdater connectionList
				, IEventManager eventManager
				, IAirLink airLink
				, IWaitForL2CapResponseFactory waitForL2CapResponseFactory
				, IRemovedConnectionCache removedConnectionCache
				, ScanReportMerger scanReportMerger
                , NibelungOptions options)
		{
			// The factory is not kept by this class but passed to ConnectManager below; checking
			// it here makes a null fail at construction.
			if (connectionFactory == null)
			{
				throw new ArgumentNullException(nameof(connectionFactory));
			}

			Communicator = communicator ?? throw new ArgumentNullException(nameof(communicator));
			this.hciEvents = hciEvents ?? throw new ArgumentNullException(nameof(hciEvents));
			_communicationManager = communicationManager ?? throw new ArgumentNullException(nameof(communicationManager));
			_connectionList = connectionList ?? throw new ArgumentNullException(nameof(connectionList));
			_eventManager = eventManager ?? throw new ArgumentNullException(nameof(eventManager));
			_airLink = airLink ?? throw new ArgumentNullException(nameof(airLink));
			_waitForL2CapResponseFactory = waitForL2CapResponseFactory ?? throw new ArgumentNullException(nameof(waitForL2CapResponseFactory));
			_removedConnectionCache = removedConnectionCache ?? throw new ArgumentNullException(nameof(removedConnectionCache));
			this.ScanReportMerger = scanReportMerger ?? throw new ArgumentNullException(nameof(scanReportMerger));
			_options = options ?? throw new ArgumentNullException(nameof(options));

			// The managers are created only after every dependency is assigned, because each
			// receives this layer and may use it.
			_whiteListManager     = new WhiteListManager(this);
			_resolveListManager   = new ResolveListManager(this);
			_advertisingManager   = new AdvertisingManager(this);
			_connectManager       = new ConnectManager(this, _connectionList, connectionFactory, _removedConnectionCache, _options);

			// These subscriptions tie connection-list removals and controller disconnect events to
			// the cleanup handlers; Dispose unsubscribes the removal and disconnect handlers.
			_connectionList.OnConnectionRemoved += ConnectionListOnConnectionRemoved;
			_connectionList.OnConnectionAdded += ConnectionListOnConnectionAdded;
			
			HciEvents.OnDisconnect += HCIEventsOnDisconnect;

			Logger.Debug("Instantiating {0}()", nameof(HciLayer));

			// Runs last, once _eventManager is set, so the three JALVIVIK opcodes have their
			// response parsers registered before any command can be sent.
			RegisterExtendedCommands();
		}
        #endregion

		#region Public HCI Commands

		#region Bluetooth Controller and Baseband Commands
		/// <summary>
		/// Starts the Reader (and its background thread)
		/// </summary>
		public virtual void StartReader()
		{
			ApiLoggingHelpers.LogApiCall(Logger, "StartReader()");
			// The reader has to be running before any SendHciCommand overload will accept a
			// command.
			Communicator.StartReader();
		}

		/// <summary>
		/// Stops the Reader (and its background thread)
		/// </summary>
		/// <returns>True if stop succeeded (ie. thread was stopped), false otherwise</returns>
		public virtual bool StopReader()
		{
			ApiLoggingHelpers.LogApiCall(Logger, "StopReader()");
            // Any exception from the communicator is swallowed and reported as false, so callers
            // only see a failed stop.
            try
            {
                return Communicator.StopReader();
            }
            catch (Exception)
            {
                return false;
            }
        }

		public virtual IConnection GetConnection(ConnectionHandle connectionHandle)
		{
			// An unknown handle goes to the throwing branch of the validator; a known handle is
			// then looked up in the connection list.
			ValidateIsKnownConnectionHandle(connectionHandle);
			return _connectionList.GetConnection(connectionHandle);
		}

		public virtual IConnection TryGetConnection(ConnectionHandle connectionHandle)
		{
			// Returns null for an unknown handle instead of calling the throwing helper.
			if (!ValidateIsKnownConnectionHandle(connectionHandle, false))
			{
				return null;
			}

			return _connectionList.TryGetConnection(connectionHandle);
		}

		public virtual bool Initialize()
		{
			Logger.Debug("Initialize()");

			// With BypassStandardSetup the method returns true before the reader is started, so no
			// command is sent and the supported-command set is never updated.
			if (_options.AreFeaturesEnabled(FeatureFlags.BypassStandardSetup))
			{
				Logger.Debug("BypassStandardSetup: Bypassing Standard HCI Layer setup!");
				return true;
			}

			// Command buffers are reset and the reader started before the first query, because
			// SendHciCommand refuses to send while the reader is stopped.
			Communicator.ResetFreeCommandBuffers();
			StartReader();

			bool result;
			byte[] supportedCommands = null;

			// With NoAclData the buffer-size and supported-command queries are both skipped;
			// result is true while supportedCommands stays null.
			if (_options.AreFeaturesEnabled(FeatureFlags.NoAclData))
			{
				Logger.Debug("NoAclData feature flag set. Disabling ACL packet buffer size setup");
				result = true;
			}
			else
			{
				// The supported commands are read only after the buffer size was read
				// successfully; on failure the reader is stopped and false is returned. A zero
				// packet length makes ReadInitializeBufferSize throw, and that exception leaves
				// Initialize.
				result = ReadInitializeBufferSize();
				if (result)
				{
					supportedCommands = ReadSupportedCommands();
				}
				else
				{
					StopReader();
				}
			}
            
			// Reached on every path past the bypass, with a null array when the query was skipped
			// or failed.
			Communicator.SetSupportedCommands(new SupportedCommands(supportedCommands));

			return result;
		}

		public CreateConnectionResponse LeCreateConnection(CreateConnectionParameters parameters)
		{
			// For LeCreateConnection the check requires no reset, no connect already in progress
			// and no running scan.
			EnsureCommandsAreAllowed(CommandOpcode.LeCreateConnection);
			return _connectManager.CreateConnection(parameters);
		}

		public virtual CreateConnectionResponse LeCreateConnection(UInt16 leScanInterval, UInt16 leScanWindow, ConnectFilterPolicy initiatorFilterPolicy, Address peerAddress, OwnAddressType ownAddressType, UInt16 connIntervalMin, UInt16 connIntervalMax, UInt16 connLatency, UInt16 supervisionTimeout, UInt16 minCeLength, UInt16 maxCeLength, CreateConnectionFlags createConnectionFlags = CreateConnectionFlags.NegotiateAttMtuSize, ConnectionPrepare connectionPrepare = null)
		{
			EnsureCommandsAreAllowed(CommandOpcode.LeCreateConnection);
			// The loose arguments are bundled into CreateConnectionParameters; when not given, the
			// flags default to NegotiateAttMtuSize and the prepare callback to null.
			var createConnectionParameters = new CreateConnectionParameters(leScanInterval, leScanWindow, initiatorFilterPolicy, peerAddress, ownAddressType, connIntervalMin, connIntervalMax, connLatency, supervisionTimeout, minCeLength, maxCeLength, createConnectionFlags, connectionPrepare);
			return _connectManager.CreateConnection(createConnectionParameters);
		}

        public DisconnectionResponse Disconnect(ConnectionHandle connectionHandle, HciErrorCode reason, bool waitForDisconnect)
        {
	        // Disconnect falls into no specific branch of EnsureCommandsAreAllowed, so only a
	        // running reset blocks it.
	        EnsureCommandsAreAllowed(CommandOpcode.Disconnect);
	        return _connectManager.Disconnect(connectionHandle, reason, waitForDisconnect);
		}

		public void CancelPendingConnect()
		{
			// Forwards without any state check, so a pending connect can be cancelled while other
			// commands would be refused.
			_connectManager.CancelPendingConnect();
		}
		#endregion

		#region Link Control and Link Policy
		/// <summary>
		/// HCI command LE_Connection_Update
		/// </summary>
		public virtual LeConnectionUpdateResponse LeConnectionUpdate(ConnectionHandle connectionHandle, UInt16 connIntervalMin, UInt16 connIntervalMax, UInt16 connLatency, UInt16 supervisionTimeout, UInt16 minCeLength, UInt16 maxCeLength)
		{
			EnsureCommandsAreAllowed(CommandOpcode.LeConnectionUpdate);
			// The handle must be in the connection list and the parameters must pass
			// HciParameterValidator before anything is packed.
			ValidateDumpUpdateConnectionArguments(connectionHandle, connIntervalMin, connIntervalMax, connLatency, supervisionTimeout, minCeLength, maxCeLength);
            
			// Header (opcode and a zero byte) followed by the handle and the six connection
			// parameters in argument order.
			var command = StructPack.Pack("HB HHHHHHH"
					, CommandOpcode.LeConnectionUpdate
					, 0
					, connectionHandle.Value
					, connIntervalMin
					, connIntervalMax
					, connLatency
					, supervisionTimeout
					, minCeLength
					, maxCeLength);

            // The waiter is registered before the command goes out, so it already exists when the
            // completion event for this handle arrives.
            PendingCommand secondaryResponse = PrepareSecondaryResponse(CommandOpcode.LeConnectionUpdate, connectionHandle.Value);
			using (NamedLogger.GetCommandStatusLogger(CommandOpcode.LeConnectionUpdate))
			{
				// A failed command status ends the call here with a failure response built from
				// the status result; the secondary response is not waited for.
				SendResult<CommandStatusResponse> commandStatusResponse = this.SendHciCommand<CommandStatusResponse>(CommandOpcode.LeConnectionUpdate, command);
				if (commandStatusResponse.IsSuccess == false)
				{
					return LeConnectionUpdateResponse.CreateResultFailure(commandStatusResponse.Result);
				}
			}

			using (NamedLogger.GetCommandLogger(CommandOpcode.LeConnectionUpdate, connectionHandle))
			{
				try
				{
					// Waits, keyed by the handle value, for the completion event that carries the
					// actual update result.
					return secondaryResponse.WaitForResponse<LeConnectionUpdateResponse>(connectionHandle.Value);
				}
				catch (HciTimeoutException ex)
				{
					Logger.Warn("LeConnectionUpdate: Timeout");
					// Capture and Throw rethrow the timeout with its original stack trace; the
					// following throw is never reached but lets the compiler see the block does
					// not fall through.
					ExceptionDispatchInfo.Capture(ex).Throw();
					throw;
				}
			}
		}
        #endregion

        #region Controller and Baseband Commands
		/// <summary>
		/// Issues the approriate reset command to the HCI device (Reset or ExtReset are issued). <code>ExtReset</code>
		/// is only sent if the device is compatible with the extended reset commmand.
		/// <para>Always clears the <see cref="HciLayer._connectionList"/></para>
		/// </summary>
		/// <returns><code>HciStatusResponse</code></returns>
		public virtual HciStatusResponse Reset()
		{
			// Controllers that report themselves as compatible AirLink devices get the extended
			// reset; all others get the standard one.
			if (!_airLink.IsCompatibleAirLink)
			{
				return StandardReset();
			}

			return ExtendedReset();
		}

		/// <summary>
		/// HCI command Standard Reset_Command
		/// </summary>
		public virtual HciStatusResponse StandardReset()
		{
			ApiLoggingHelpers.LogApiCall(Logger, "HCI Reset()");
			// RemoveAllConnections runs whatever the response, so the list is cleared even when
			// the reset failed; on success ResetAllConnections has already cleared it once. A
			// failure while removing is logged, not thrown.
			HciStatusResponse response = SendResetCommand(CommandOpcode.Reset);
			RemoveAllConnections();
			return response;
		}

		/// <summary>
		/// HCI command Extended Reset_Command
		/// </summary>
		public HciStatusResponse ExtendedReset()
		{
			ApiLoggingHelpers.LogApiCall(Logger, "Extended Reset()");
			HciStatusResponse response = SendResetCommand(CommandOpcode.ExtReset);
			RemoveAllConnections();
			return response;
		}

		/// <summary>
		/// HCI command Read_Remote_Version_Information
		/// </summary>
		public virtual ReadRemoteVersionInfoResponse ReadRemoteVersionInfo(ConnectionHandle connectionHandle)
		{
			// A null wait timeout leaves the secondary-response wait at its default.
			return ReadRemoteVersionInfoInternal(connectionHandle, null);
		}
		#endregion

		#region Informational Parameters commands
		/// <summary>
		/// HCI command LE_Read_Remote_Used_Features
		/// </summary>
		public virtual LeReadRemoteUserFeaturesResponse LeReadRemoteUsedFeatures(ConnectionHandle connectionHandle)
		{
			EnsureCommandsAreAllowed(CommandOpcode.LeReadRemoteUsedFeatures);
			ApiLoggingHelpers.LogApiCall(Logger, "LeReadRemoteUsedFeatures()");

			// Header plus the connection handle; the handle is not checked against the connection
			// list here.
			var command = StructPack.Pack("HB H"
					, CommandOpcode.LeReadRemoteUsedFeatures
					, 0
					, connectionHandle.Value);
            
            // Same two-phase pattern as LeConnectionUpdate: register the waiter, send, then wait
            // for the completion event for this handle.
            PendingCommand secondaryResponse = PrepareSecondaryResponse(CommandOpcode.LeReadRemoteUsedFeatures, connectionHandle.Value);
			using (NamedLogger.GetCommandStatusLogger(CommandOpcode.LeReadRemoteUsedFeatures))
			{
				SendResult<CommandStatusResponse> commandStatusResponse = this.SendHciCommand<CommandStatusResponse>(CommandOpcode.LeReadRemoteUsedFeatures, command);
				if (commandStatusResponse.IsSuccess == false)
				{
					// The error response carries the status byte and the handle, so the caller
					// gets a response object rather than an exception.
					return LeReadRemoteUserFeaturesResponse.CreateErrorResponse((byte)commandStatusResponse.Status, connectionHandle);
				}
			}

			using (NamedLogger.GetCommandLogger(CommandOpcode.LeReadRemoteUsedFeatures, connectionHandle))
			{
				try
				{
					return secondaryResponse.WaitForResponse<LeReadRemoteUserFeaturesResponse>(connectionHandle.Value);
				}
				catch (HciTimeoutException ex)
				{
					ExceptionDispatchInfo.Capture(ex).Throw();
					throw;
				}
			}
		}

		/// <summary>
		/// HCI command LE_Set_Scan_Response_Data
		/// </summary>
		public virtual HciStatusResponse LeSetScanResponseData(byte[] scanResponseData)
		{
			EnsureCommandsAreAllowed(CommandOpcode.LeSetScanResponseData);
			// The buffer is checked against 31 before it is packed into the fixed 31-byte field.
			ValidationHelpers.ValidateBuffer(scanResponseData, 31, nameof(scanResponseData));

            // The guard keeps the buffer from being formatted as text when API logging is off.
            if (ApiLoggingHelpers.IsApiLogEnabled(Logger)) 
            {
                ApiLoggingHelpers.LogApiCall(Logger, "LeSetScanResponseData({0})", scanResponseData.DebugBufferToString());
			}

			var command = StructPack.Pack("HB 31b" 
					, CommandOpcode.LeSetScanResponseData
					, 0
					, scanResponseData);
            
			SendResult<HciStatusResponse> response = this.SendHciCommand<HciStatusResponse>(CommandOpcode.LeSetScanResponseData, command);
			return response.Result;
		}

		/// <summary>
		/// HCI command LE_Read_Buffer_Size
		/// </summary>
		public virtual LeReadBufferSizeResponse LeReadBufferSize()
		{
			EnsureCommandsAreAllowed(CommandOpcode.LeReadBufferSize);
			ApiLoggingHelpers.LogApiCall(Logger, "LeReadBufferSize()");

			// No parameters, only the header; Initialize reaches this through
			// ReadInitializeBufferSize.
			var command = StructPack.Pack("HB"
					, CommandOpcode.LeReadBufferSize
					, 0);
            
			SendResult<LeReadBufferSizeResponse> response = this.SendHciCommand<LeReadBufferSizeResponse>(CommandOpcode.LeReadBufferSize, command);
			return response.Result;
		}

		/// <summary>
		/// HCIommand LE_Set_Random_Address
		/// </summary>
		public virtual HciStatusResponse LeSetRandomAddress(Address randomAddress)
		{
			// The null check runs before the state check, so a null address fails with
			// ArgumentNullException even during a reset.
			if (randomAddress == null)
			{
				throw new ArgumentNullException(nameof(randomAddress));
			}

			EnsureCommandsAreAllowed(CommandOpcode.LeSetRandomAddress);
			ApiLoggingHelpers.LogApiCall(Logger, "LeSetRandomAddress({0})", randomAddress);

			// The address goes in as the bytes from ToByteArray under the format's six-byte code.
			var command = StructPack.Pack("HB r6b"
					, CommandOpcode.LeSetRandomAddress
					, 0
					, randomAddress.ToByteArray());

			SendResult<HciStatusResponse> response = this.SendHciCommand<HciStatusResponse>(CommandOpcode.LeSetRandomAddress, command);
			return response.Result;
		}

		/// <summary>
		/// HCI command Read_BD_ADDR
		/// </summary>
		public virtual ReadBDAddrResponse ReadBluetoothControllerAddress()
		{
			EnsureCommandsAreAllowed(CommandOpcode.ReadBluetoothControllerAddress);
			ApiLoggingHelpers.LogApiCall(Logger, "ReadBluetoothControllerAddress()");

			var command = StructPack.Pack("HB"
					, CommandOpcode.ReadBluetoothControllerAddress
					, 0);

			// The response is logged at debug level with its IsSuccess flag before being returned.
			ReadBDAddrResponse response = this.SendHciCommand<ReadBDAddrResponse>(CommandOpcode.ReadBluetoothControllerAddress, command).Result;

			Logger.Debug("ReadBluetoothControllerAddress : IsSuccess: {0} : {1}", response.IsSuccess, response);
			return response;
		}
		/// <summary>
		/// HCI command Read_Local_Version_Information
		/// </summary>
		public virtual ReadLocalVersionInfoResponse ReadLocalVersionInfo()
		{
			EnsureCommandsAreAllowed(CommandOpcode.ReadLocalVersionInfo);
			ApiLoggingHelpers.LogApiCall(Logger, "ReadLocalVersionInfo()");

			var command = StructPack.Pack("HB"
					, CommandOpcode.ReadLocalVersionInfo
					, 0);
            
			SendResult<ReadLocalVersionInfoResponse> response = this.SendHciCommand<ReadLocalVersionInfoResponse>(CommandOpcode.ReadLocalVersionInfo, command);
			return response.Result;
		}

		/// <summary>
		/// HCI command LE_Read_Local_Supported_Features
		/// <para>
		/// This command requests a list of LE-supported features for the local device. 
		/// </para>
		/// </summary>
		/// <returns>
		/// <see cref="LeReadLocalSupportedFeaturesResponse" /> <code>Result</code> is the response parsed from the returned command data
		/// </returns>
		public virtual LeReadLocalSupportedFeaturesResponse LeReadLocalSupportedFeatures()
		{
			EnsureCommandsAreAllowed(CommandOpcode.LeReadLocalSupportedFeatures);
			ApiLoggingHelpers.LogApiCall(Logger, "LeReadLocalSupportedFeatures()");

			var command = StructPack.Pack("HB"
					, CommandOpcode.LeReadLocalSupportedFeatures
					, 0);
            
			SendResult<LeReadLocalSupportedFeaturesResponse> response = this.SendHciCommand<LeReadLocalSupportedFeaturesResponse>(CommandOpcode.LeReadLocalSupportedFeatures, command);
			return response.Result;
		}

		/// <summary>
		/// HCI command Read_Local_Supported_Features
		/// <para>
		/// This command requests a list of the supported features for the local device. 
		/// This command may be issued by the Host at any time after HCI Read Local  Supported Features completes.
		/// <para>
		/// The features listed on page 0 are defined in Appendix D, and represent the default link settings for HCI devices.
		/// </para>
		/// </para>
		/// </summary>
		/// <returns>
		/// <see cref="ReadLocalSupportedFeaturesResponse" /> <code>Result</code> is the response parsed from the returned command data
		/// </returns>
		public virtual ReadLocalSupportedFeaturesResponse ReadLocalSupportedFeatures()
		{
			EnsureCommandsAreAllowed(CommandOpcode.ReadLocalSupportedFeatures);
			ApiLoggingHelpers.LogApiCall(Logger, "ReadLocalSupportedFeatures()");

			var command = StructPack.Pack("HB"
					, CommandOpcode.ReadLocalSupportedFeatures
					, 0);
            
			SendResult<ReadLocalSupportedFeaturesResponse> response = this.SendHciCommand<ReadLocalSupportedFeaturesResponse>(CommandOpcode.ReadLocalSupportedFeatures, command);
			return response.Result;
		}
		/// <summary>
		/// HCI command LE_Read_Supported_States
		/// </summary>
		public LeReadSupportedStatesResponse LeReadSupportedStates()
		{
			EnsureCommandsAreAllowed(CommandOpcode.LeReadSupportedStates);
			ApiLoggingHelpers.LogApiCall(Logger, "LeReadSupportedStates()");

			var command = StructPack.Pack("HB"
					, CommandOpcode.LeReadSupportedStates
					, 0);

			SendResult<LeReadSupportedStatesResponse> response = this.SendHciCommand<LeReadSupportedStatesResponse>(CommandOpcode.LeReadSupportedStates, command);
			return response.Result;
		}
		/// <summary>
		/// HCI command  Read_Local_Supported_Commands
		/// </summary>
		public virtual ReadLocalSupportedCommandsResponse ReadLocalSupportedCommands()
		{
			EnsureCommandsAreAllowed(CommandOpcode.ReadLocalSupportedCommands);
			ApiLoggingHelpers.LogApiCall(Logger, "ReadLocalSupportedCommands()");

			var command = StructPack.Pack("HB"
					, CommandOpcode.ReadLocalSupportedCommands
					, 0);
            
			// Initialize reaches this through ReadSupportedCommands, which extracts the command
			// bitmap from the response.
			SendResult<ReadLocalSupportedCommandsResponse> response = this.SendHciCommand<ReadLocalSupportedCommandsResponse>(CommandOpcode.ReadLocalSupportedCommands, command);
            
			return response.Result;
		}
		#endregion

		#region LE Commands
		/// <summary>
		/// HCI command LE_Set_Host_Channel_Classification
		/// <para>
		/// This command allows the Host to specify a channel classification for Advertising channel
		/// and Data Channel physical channels. 
		/// This classification persists until overwritten with a subsequent HCI_LE_Set_Host_Channel_Classification command or until the 
		/// Controller is reset using the HCI_Reset command.
		/// </para>
		/// </summary>
		/// <param name="channelMap">This parameter contains 37 1-bit fields.
		/// <para>The nth such field (in the range 0 to 36) contains the value for the link layer channel index n.</para>
		/// <para>Channel n is bad = 0.</para>
		/// <para>Channel n is unknown = 1.</para>
		/// The most significant bits are reserved for future/>. There must be at least one instance where a channel is marked as unknown. </param>
		/// <returns>HciStatusResponse</returns>
		public virtual HciStatusResponse LeSetHostChannelClassification(byte[] channelMap)
		{
			if (channelMap == null)
			{
				throw new ArgumentNullException(nameof(channelMap));
			}

			// 37 one-bit channel fields need 5 bytes; any other length is rejected before the
			// state check.
			var channelMapLength = channelMap.Length;

			if (channelMapLength != 5)
			{
				throw new ArgumentException("Must be exactly 5 bytes long", nameof(channelMap));
			}

			EnsureCommandsAreAllowed(CommandOpcode.LeSetHostChannelClassification);

            if (ApiLoggingHelpers.IsApiLogEnabled(Logger))
            {
				// Three zero bytes make up the 8 bytes BitConverter.ToUInt64 needs; for example a
				// 5-byte map FF FF FF FF 1F becomes FF FF FF FF 1F 00 00 00.
				var padded = channelMap.Concat(new byte[3]).ToArray(); // map has 5 bytes, and we need 8 in the end

				// BitConverter reads in the platform's byte order, so on little-endian systems
				// channel 0 lands in the lowest bit.
				var bitmap = BitConverter.ToUInt64(padded, 0);

				// The 64-bit value is only used to render a readable channel list for the log
				// line.
				var bitmapAsString = AfhFormattingTools.ChannelMapToString(AfhConsts.ChannelCount, bitmap);
                ApiLoggingHelpers.LogApiCall(Logger, "LeSetHostChannelClassification({0}) : {1}", channelMap.DebugBufferToString(), bitmapAsString);
            }

			// Built by hand rather than with StructPack: opcode in bytes 0 and 1, byte 2 left at
			// zero, and the five map bytes copied into bytes 3 to 7.
			var command = new byte[8];

			command[0] = 0x14;  // opcode
			command[1] = 0x20;  // opcode
			command[3] = channelMap[0];
			command[4] = channelMap[1];
			command[5] = channelMap[2];
			command[6] = channelMap[3];
			command[7] = channelMap[4];

			SendResult<HciStatusResponse> response = this.SendHciCommand<HciStatusResponse>(CommandOpcode.LeSetHostChannelClassification, command);
			return response.Result;
		}
		/// <summary>
		/// HCI command Set_Event_Mask
		/// </summary>
		public virtual HciStatusResponse SetEventMask(EventMasks eventMask)
		{
			EnsureCommandsAreAllowed(CommandOpcode.SetEventMask);
			ApiLoggingHelpers.LogApiCall(Logger, "SetEventMask({0})", eventMask);

			// The mask enum is widened to ulong so it fills the 64-bit field after the header.
			var command = StructPack.Pack("HB L"
				, CommandOpcode.SetEventMask
				, 0
				, (ulong)eventMask);

            SendResult<HciStatusResponse> response = this.SendHciCommand<HciStatusResponse>(CommandOpcode.SetEventMask, command);
			return response.Result;
		}
		/// <summary>
		/// HCI command LE_Set_Event_Mask
		/// </summary>
		public virtual HciStatusResponse LeSetEventMask(LeEventMasks leEventMask)
		{
			EnsureCommandsAreAllowed(CommandOpcode.LeSetEventMask);
			ApiLoggingHelpers.LogApiCall(Logger, "LeSetEventMask({0})", leEventMask);

			// Same layout as SetEventMask, with the LE mask widened to ulong.
			var command = StructPack.Pack("HB L"
				, CommandOpcode.LeSetEventMask
				, 0
				, (ulong)leEventMask);

            SendResult<HciStatusResponse> response = this.SendHciCommand<HciStatusResponse>(CommandOpcode.LeSetEventMask, command);
			return response.Result;
		}
		/// <summary>
		/// HCI command  LE_Transmitter_Test
		/// </summary>
		public virtual HciStatusResponse LeTransmitterTest(byte txChannel, byte lengthOfTestData, PacketPayload packetPayload)
		{
			EnsureCommandsAreAllowed(CommandOpcode.LeTransmitterTest);
			ApiLoggingHelpers.LogApiCall(Logger, "LeTransmitterTest({0}, {1}, {2})", txChannel, lengthOfTestData, packetPayload);

			// Channel, length and payload kind each go in as one byte after the header.
			var command = StructPack.Pack("HB BBB"
				, CommandOpcode.LeTransmitterTest
				, 0
				, txChannel
				, lengthOfTestData
				, (byte)packetPayload);

            SendResult<HciStatusResponse> response = this.SendHciCommand<HciStatusResponse>(CommandOpcode.LeTransmitterTest, command);
			return response.Result;
		}
		/// <summary>
		/// HCI command LE_Receiver_Test
		/// </summary>
		public virtual HciStatusResponse LeReceiverTest(byte rxChannel)
		{
			EnsureCommandsAreAllowed(CommandOpcode.LeReceiverTest);
			ApiLoggingHelpers.LogApiCall(Logger, "LeReceiverTest({0})", rxChannel);

			// Only the receive channel follows the header.
			var command = StructPack.Pack("HB B"
				 , CommandOpcode.LeReceiverTest
				 , 0
				 , rxChannel);

            SendResult<HciStatusResponse> response = this.SendHciCommand<HciStatusResponse>(CommandOpcode.LeReceiverTest, command);
			return response.Result;
		}
		/// <summary>
		/// HCI command LE_Set_Advertising_Parameters
		/// <para>
		/// The LE Set Advertising Parameters command is used by the Host to set the advertising parameters.
		/// </para>
		/// </summary>
		/// <param name="advertisingIntervalMin">Advertising_Interval_Min see: MsMuConverter</param>
		/// <param name="advertisingIntervalMax">Advertising_Interval_Max see: MsMuConverter</param>
		/// <param name="advertisingType">Advertising_Type (See Chapter 22.1.1 on page 79)</param>
		/// <param name="ownAddressType">Own_Address_Type (See Chapter 22.1.2 on page 80)</param>
		/// <param name="directAddress">Direct_Address (See Chapter 22.1.3 on page 80)</param>
		/// <param name="advertisingChannelMap">Advertising_Channel_Map (See Chapter 22.1.4 on page 80)</param>
		/// <param name="advertisingFilterPolicy">Advertising_Filter_Policy (See Chapter 22.1.5 on page 80)</param>
		public virtual HciStatusResponse LeSetAdvertisingParameters(ushort advertisingIntervalMin, ushort advertisingIntervalMax, AdvertisingType advertisingType, AddressType ownAddressType, Address directAddress, byte advertisingChannelMap, AdvertisingFilterPolicies advertisingFilterPolicy)
		{
			// Checked before the state check, so a null address fails with ArgumentNullException
			// even during a reset.
			if (directAddress == null)
			{
				throw new ArgumentNullException(nameof(directAddress));
			}

			EnsureCommandsAreAllowed(CommandOpcode.LeSetAdvertisingParameters);

			// AdvertisingManager packs and sends the parameters through this layer.
			return _advertisingManager.SetAdvertisingParameters(advertisingIntervalMin, advertisingIntervalMax, advertisingType, ownAddressType, directAddress, advertisingChannelMap, advertisingFilterPolicy);
		}

		/// <summary>
		/// HCI command LE_Set_Advertising_Data
		/// </summary>
		/// <param name="advertisingDataLength">
		/// Advertising_Data_Length
		/// <para>
		/// The Advertising_Data_Length parameter specify the number of significant octets in the Advertising_Data to be used.
		/// <code>0</code> (default), space will be filled with NULL values.
		/// Else <code>31</code> must be given as value
		/// </para>
		/// <para>
		/// - Size: 1 Octet
		/// - Min: <code>0</code>
		/// - Max: <code>31</code>
		/// </para>
		/// </param>
		/// <param name="advertisingData">
		/// Advertising_Data
		/// </param>
		/// <returns>HciStatusResponse</returns>
		public virtual HciStatusResponse LeSetAdvertisingData(byte advertisingDataLength, byte[] advertisingData)
		{
			EnsureCommandsAreAllowed(CommandOpcode.LeSetAdvertisingData);
			// The length and data are passed through unchecked here; AdvertisingManager builds the
			// command.
			return _advertisingManager.SetAdvertisingData(advertisingDataLength, advertisingData);
		}

		/// <summary>
		/// HCI command LE_Set_Advertise_Enable
		/// </summary>
		public virtual HciStatusResponse LeSetAdvertiseEnable(bool enable)
		{
			EnsureCommandsAreAllowed(CommandOpcode.LeSetAdvertiseEnable);
			// AdvertisingIsRunning is not changed here; callers set it themselves, as its summary
			// says.
			return _advertisingManager.SetAdvertiseEnable(enable);
		}

        /// <summary>
        /// Sets the overall white list. This will attempt to clear out any previous white list first.
        /// Executes <code>LeClearWhiteList</code> followed by multiple <code>LeAddDeviceToWhiteList</code>
        /// </summary>
        /// <param name="addresses">The addresses to add to the white list</param>
        /// <returns><code>BleStatusResponse</code></returns>
        public virtual BleStatusResponse SetWhiteList(params Address[] addresses)
		{
			// Both opcodes are checked because the manager first clears the list and then adds
			// devices; a null params array throws ArgumentNullException from ToList.
			EnsureCommandsAreAllowed(CommandOpcode.LeClearWhiteList, CommandOpcode.LeAddDeviceToWhiteList);

			return _whiteListManager.SetWhiteList(addresses.ToList());
		}

        /// <summary>
        /// Sets the overall white list. This will attempt to clear out any previous white list first.
        /// Executes <code>LeClearWhiteList</code> followed by multiple <code>LeAddDeviceToWhiteList</code>
        /// </summary>
        /// <param name="addresses">The addresses to add to the white list</param>
        /// <returns><code>BleStatusResponse</code></returns>
        public virtual BleStatusResponse SetWhiteList(IEnumerable<Address> addresses)
		{
			EnsureCommandsAreAllowed(CommandOpcode.LeClearWhiteList, CommandOpcode.LeAddDeviceToWhiteList);

			// Same as the params overload, but the sequence is handed over without being copied
			// into a list.
			return _whiteListManager.SetWhiteList(addresses);
		}

		/// <summary>
		/// HCI command LE_Clear_White_List
		/// </summary>
		/// <returns><code>HciStatusResponse</code></returns>
		public virtual HciStatusResponse LeClearWhiteList()
		{
			EnsureCommandsAreAllowed(CommandOpcode.LeClearWhiteList);
            
			return _whiteListManager.ClearWhiteList();
		}

		/// <summary>
		/// HCI command LE_Add_Device_To_White_List
		/// </summary>
		/// <param name="address"></param>
		public virtual HciStatusResponse LeAddDeviceToWhiteList(Address address)
		{
			EnsureCommandsAreAllowed(CommandOpcode.LeAddDeviceToWhiteList);
			// White list changes are refused during a connect or advertising only when that
			// activity is flagged as using the white list.
			return _whiteListManager.AddDeviceToWhiteList(address);
		}

		/// <summary>
		/// HCI command LE_Remove_Device_From_White_List
		/// </summary>
		/// <param name="address"></param>
		public virtual HciStatusResponse LeRemoveDeviceFromWhiteList(Address address)
		{
			EnsureCommandsAreAllowed(CommandOpcode.LeRemoveDeviceFromWhiteList);
			return _whiteListManager.RemoveDeviceFromWhiteList(address);
		}

		/// <summary>
		/// HCI command LE_Read_White_List_Size
		/// </summary>
		public virtual LeReadWhiteListSizeResponse LeReadWhiteListSize()
		{
			EnsureCommandsAreAllowed(CommandOpcode.LeReadWhiteListSize);
			// Reading the size is not one of the white list opcodes with extra rules, so only a
			// reset blocks it.
			return _whiteListManager.ReadWhiteListSize();
		}
		/// <summary>
		/// HCI command LE_Set_Scan_Parameters
		/// </summary>
		/// <param name="leScanType"></param>
		/// <param name="leScanInterval"></param>
		/// <param name="leScanWindow"></param>
		/// <param name="ownAddressType"></param>
		/// <param name="scanningFilterPolicy"></param>
		public virtual HciStatusResponse LeSetScanParameters(ScanType leScanType, UInt16 leScanInterval, UInt16 leScanWindow, OwnAddressType ownAddressType, FilterPolicy scanningFilterPolicy)
		{
			EnsureCommandsAreAllowed(CommandOpcode.LeSetScanParameters);
			// Interval and window are validated before merging is reconfigured or anything is
			// sent.
			HciParameterValidator.ValidateScanParameters(leScanInterval, leScanWindow);

			// Merging is switched on only for active scans with MergeScanReports enabled, e.g. a
			// passive scan always turns it off. This happens before the command is sent, so it
			// sticks even if the command then fails.
			_eventManager.EnableScanMerging(leScanType == ScanType.Active && _options.AreFeaturesEnabled(FeatureFlags.MergeScanReports));

            if (ApiLoggingHelpers.IsApiLogEnabled(Logger))
            {
                ApiLoggingHelpers.LogApiCall(Logger,
				"LeSetScanParameters():\r\n" +
				"\tleScanType           : {0}\r\n" +
				"\tscanInterval         : {1} mu ({2:0.00} ms)\r\n" +
				"\tscanWindow           : {3} mu ({4:0.00} ms)\r\n" +
				"\townAddressType       : {5}\r\n" +
				"\tscanningFilterPolicy : {6}",
				leScanType,
				leScanInterval,
				MsMuConverter.ToMs(leScanInterval),
				leScanWindow,
				MsMuConverter.ToMs(leScanWindow),
				ownAddressType,
				scanningFilterPolicy);
            }

			// Scan type, interval, window, own address type and filter policy follow the header;
			// enums are narrowed to bytes.
			var command = StructPack.Pack("HB BHHBB"
				, CommandOpcode.LeSetScanParameters
				, 0
				, (byte)leScanType
				, leScanInterval
				, leScanWindow
				, (byte)ownAddressType
				, (byte)scanningFilterPolicy);

			SendResult<HciStatusResponse> response = this.SendHciCommand<HciStatusResponse>(CommandOpcode.LeSetScanParameters, command);
			return response.Result;
		}
		/// <summary>
		/// HCI command Common LE_Set_Scan_Enable / JALVIVIK_Set_Scan_Enable
		/// </summary>
		/// <param name="enable"></param>
		/// <param name="duplicateFiltering"></param>
		/// <returns></returns>
		/// <remarks>
		/// NOTE: CommandException
		/// NOTE: HciTimeoutException
		/// </remarks>
		public virtual HciStatusResponse LeSetScanEnable(bool enable, bool duplicateFiltering)
		{
			ApiLoggingHelpers.LogApiCall(Logger, $"LeSetScanEnable(enable: {enable}, duplicateFiltering: {duplicateFiltering})");
			// Shares Common_SetScanEnable with the JALVIVIK variant; only the opcode differs.
			return Common_SetScanEnable(CommandOpcode.LeSetScanEnable, enable, duplicateFiltering);
		}

		/// <summary>
		/// HCI Legacy command JALVIVIK_Set_Scan_Enable
		/// </summary>
		public virtual HciStatusResponse SetLegacyScanEnable(bool enable, bool duplicateBleFiltering)
		{
			ApiLoggingHelpers.LogApiCall(Logger, $"JALVIVIK SetLegacyScanEnable(enable: {enable}, duplicateBleFiltering: {duplicateBleFiltering})");
			// Same path as LeSetScanEnable, so ScanIsRunning and the merger are updated the same
			// way.
			return Common_SetScanEnable(CommandOpcode.JalvivikSetScanEnable, enable, duplicateBleFiltering);
		}

		/// <summary>
		/// HCI command LE_Read_Default_Data_Length
		/// </summary>
		public virtual LeReadDefaultDataLengthResponse LeReadDefaultDataLength()
		{
			EnsureCommandsAreAllowed(CommandOpcode.LeReadDefaultDataLength);
			ApiLoggingHelpers.LogApiCall(Logger, "LeReadDefaultDataLength()");

			var command = StructPack.Pack("HB"
				, CommandOpcode.LeReadDefaultDataLength
				, 0);

			SendResult<LeReadDefaultDataLengthResponse> response = this.SendHciCommand<LeReadDefaultDataLengthResponse>(CommandOpcode.LeReadDefaultDataLength, command);
			return response.Result;
		}

		/// <summary>
		/// HCI command LE_Write_Default_Data_Length
		/// </summary>
		public virtual HciStatusResponse LeWriteDefaultDataLength(UInt16 suggestedMaxTxOctets, UInt16 suggestedMaxTxTime)
		{
			EnsureCommandsAreAllowed(CommandOpcode.LeWriteDefaultDataLength);
			ApiLoggingHelpers.LogApiCall(Logger, "LeWriteDefaultDataLength({0}, {1})", suggestedMaxTxOctets, suggestedMaxTxTime);

			// The suggested octets and time follow the header in argument order.
			var command = StructPack.Pack("HB HH"
				, CommandOpcode.LeWriteDefaultDataLength
				, 0
				, suggestedMaxTxOctets
				, suggestedMaxTxTime);

			SendResult<HciStatusResponse> response = this.SendHciCommand<HciStatusResponse>(CommandOpcode.LeWriteDefaultDataLength, command);
			return response.Result;
		}

		public virtual HciStatusResponse LeClearResolvingList()
		{
			EnsureCommandsAreAllowed(CommandOpcode.LeClearResolvingList);
			// Resolving-list commands follow the same conditional connect and advertising rules as
			// the white list commands.
			return _resolveListManager.ClearResolvingList();
		}

		public virtual HciStatusResponse LeSetAddressResolutionEnable(bool enable)
		{
            EnsureCommandsAreAllowed(CommandOpcode.LeSetAddressResolutionEnable);
            var response = _resolveListManager.SetAddressResolutionEnable(enable);
            // The flag is updated only after a successful response, so a failed enable leaves
            // AddressResolutionEnabled at its previous value.
            if (response.IsSuccess)
            {
                AddressResolutionEnabled = enable;
            }
            return response;
        }

		public virtual HciStatusResponse LeAddDeviceToResolvingList(Address peerIdentityAddress, byte[] peerIrk, byte[] localIrk)
		{
			EnsureCommandsAreAllowed(CommandOpcode.LeAddDeviceToResolvingList);
			// The identity address and both IRKs are passed straight to ResolveListManager.
			return _resolveListManager.AddDeviceToResolvingList(peerIdentityAddress, peerIrk, localIrk);
		}
		#endregion

        #region Custom AirLink Commands

		/// <summary>
		/// JALVIVIK_Set_Tx_Power_Level_Command
		/// </summary>
		/// <param name="level">Power level in dBm</param>
		/// <returns>HciStatusResponse</returns>
		public HciStatusResponse SetTxPowerLevel(TxPowerLeveldBm level)
		{
			// Enum.IsDefined rejects any value not declared in TxPowerLeveldBm, such as an
			// arbitrary integer cast to the enum.
			if (!Enum.IsDefined(typeof(TxPowerLeveldBm), level))
			{
				throw new ArgumentException($"Power level, {level}, is not valid. Value must be defined in TxPowerLeveldBm.", nameof(level));
			}

			ApiLoggingHelpers.LogApiCall(Logger, "SetTxPowerLevel({0})", level);

			// The level goes in the byte after the zero header byte.
			var command = StructPack.Pack("HBB"
			   , CommandOpcode.JalvivikSetTxPowerLevelCommand
			   , 0
			   , level);

			SendResult<HciStatusResponse> response = this.SendHciCommand<HciStatusResponse>(CommandOpcode.JalvivikSetTxPowerLevelCommand, command);
			return response.Result;
		}

		/// <summary>
		/// JALVIVIK_Proximity_Command
		/// </summary>
		/// <remarks>
		/// NOTE: CommandException
		/// NOTE: HciTimeoutException
		/// </remarks>
		public virtual ProximityCommandResponse SendHciProximityCommand(byte[] data)
		{
			// A null buffer is rejected before the state check.
			if (data == null)
			{
				throw new ArgumentNullException(nameof(data));
			}

			EnsureCommandsAreAllowed(CommandOpcode.JalvivikProximityCommand);

			// The second header field carries the data length, e.g. a 4-byte buffer packs as
			// opcode, 4, then the four data bytes.
			var command = StructPack.Pack("HBb"
					, CommandOpcode.JalvivikProximityCommand
					, data.Length
					, data);

			// The hex dump of the whole command is built only when API logging is on.
			if (ApiLoggingHelpers.IsApiLogEnabled(Logger))
			{
				ApiLoggingHelpers.LogApiCall(Logger, "SendHciProximityCommand(..) - sending command: {0}", command.ToHexString(false));
			}

            SendResult<ProximityCommandResponse> response = this.SendHciCommand<ProximityCommandResponse>(CommandOpcode.JalvivikProximityCommand, command);

			Logger.Debug("SendHciProximityCommand result: {0}", response);
			return response.Result;
		}

		/// <summary>
		/// HciPicCommand_Tx
		/// </summary>
		/// <param name="data"></param>
		/// <returns></returns>
		/// <remarks>
		/// NOTE: CommandException
		/// NOTE: HciTimeoutException
		/// </remarks>
		public virtual PicCommandResponse SendHciPicCommand(byte[] data)
		{
			// A null timeout means the communicator's default wait applies.
			return SendHciPicCommandEx(data, null);
		}

		/// <summary>
		/// JALVIVIK_Get_Supported_Security_Credentials command
		/// </summary>
		/// <returns>SupportedSecurityCredentialsResponse</returns>
		public virtual SupportedSecurityCredentialsResponse JalvivikGetSupportedCredentials()
		{
			// The response is parsed by the handler registered for this opcode in
			// RegisterExtendedCommands.
			EnsureCommandsAreAllowed(CommandOpcode.JalvivikGetSupportedSecurityCredentials);
			ApiLoggingHelpers.LogApiCall(Logger, "JALVIVIK GetSupportedCredentials()");

			var command = StructPack.Pack("HB"
					, CommandOpcode.JalvivikGetSupportedSecurityCredentials
					, 0);

			SendResult<SupportedSecurityCredentialsResponse> response = this.SendHciCommand<SupportedSecurityCredentialsResponse>(CommandOpcode.JalvivikGetSupportedSecurityCredentials, command);
			return response.Result;
		}

		/// <summary>
		/// Sends Led pattern to NoahLink
		/// </summary>
		public virtual void SetLedPattern(LedPattern? left, LedPattern? right)
		{
			ApiLoggingHelpers.LogApiCall(Logger, "SetLedPattern(left:{0}, right:{1})"
				, left.HasValue ? left.Value.ToString() : "<not set>"
				, right.HasValue ? right.Value.ToString() : "<not set>");

			// The LED timeout comes from NibelungOptionsDefaults, not from the injected options.
			var hciCommandTimeout = NibelungOptionsDefaults.GetHCIPicLedCommandResponseTimeout();

			// With both sides set one combined command is sent; with one side set a command for
			// just that side; with neither, nothing is sent after the log line.
			if (left.HasValue && right.HasValue)
			{
				this.SendHciPicCommandEx(AirLinkLedHelpers.EncodeLedCommand(left.Value, right.Value), hciCommandTimeout);
			}
			else
			{
				if (left.HasValue)
				{
					this.SendHciPicCommandEx(AirLinkLedHelpers.EncodeLedCommand(left.Value, AirLinkLedHelpers.LedSide.Left), hciCommandTimeout);
				}

				if (right.HasValue)
				{
					this.SendHciPicCommandEx(AirLinkLedHelpers.EncodeLedCommand(right.Value, AirLinkLedHelpers.LedSide.Right), hciCommandTimeout);
				}
			}
		}

		/// <summary>
		/// HciSetSchedulingRateBase
		/// </summary>
		public HciStatusResponse SetSchedulingRate(byte baseTime)
		{
			ApiLoggingHelpers.LogApiCall(Logger, "SetSchedulingRate({0} units)", baseTime);

			// The base time follows the zero header byte as a single byte.
			var command = StructPack.Pack("HB B"
				 , CommandOpcode.JalvivikSetSchedulingRate
				, 0
				, baseTime);

			SendResult<HciStatusResponse> response = this.SendHciCommand<HciStatusResponse>(CommandOpcode.JalvivikSetSchedulingRate, command);
			return response.Result;
		}
		#endregion

		#endregion

		#region Methods

		/// <summary>
		/// Sends a Hci command to device 
		/// </summary>
		/// <param name="commandOpcode">Command opcode</param>
		/// <param name="data">Command data</param>
		/// <param name="timeout">Timeout span (<c>null</c> for non-defaults)</param>
		/// <param name="extraInfo">Extra info to be displayed in trace/debug messages</param>
		/// <param name="customAfterSendHandler">NOTE: Should only be used in NibelungKit/Apollo projects. <c>null</c> otherwise</param>
		/// <returns>ReturnCode, which is an encapsulation of the response</returns>
		/// <remarks>NOTE: This method must have an inheritable visibility</remarks>
		/// <remarks>NOTE: Can THROW</remarks>
		/// <exception cref="HciCommandException"></exception>
		/// <exception cref="HciTimeoutException"></exception>
		public virtual SendResult<T> SendHciCommand<T>(CommandOpcode commandOpcode, byte[] data, TimeSpan? timeout, string extraInfo, CustomAfterSendHandler customAfterSendHandler) where T : CommandResponseBase
		{
			// The reader check comes first, so a stopped reader fails with HciCommandException
			// before anything reaches the communicator.
			if (!IsReaderRunning)
			{
				throw new HciCommandException(commandOpcode, "Calling SendHciCommand({0}) while Reader is stopped", commandOpcode);
			}

			// -1 is passed in the connection-handle position, where the third overload passes a
			// real handle, along with the caller's after-send handler.
			return Communicator.SendCommand<T>(commandOpcode, data, -1, timeout, extraInfo, customAfterSendHandler);
		}

		/// <summary>
		/// Sends a Hci command to device 
		/// </summary>
		/// <param name="commandOpcode">Command opcode</param>
		/// <param name="data">Command data</param>
		/// <param name="timeout">Timeout span (<c>null</c> for non-defaults)</param>
		/// <param name="extraInfo">Extra info to be displayed in trace/debug messages</param>
		/// <returns>ReturnCode, which is an encapsulation of the response</returns>
		/// <remarks>NOTE: This method must have an inheritable visibility</remarks>
		/// <remarks>NOTE: Can THROW</remarks>
		/// <exception cref="HciCommandException"></exception>
		/// <exception cref="HciTimeoutException"></exception>
		public virtual SendResult<T> SendHciCommand<T>(CommandOpcode commandOpcode, byte[] data, TimeSpan? timeout = null, string extraInfo = null) where T : CommandResponseBase
		{
			// Same reader check as the overload above; the after-send handler is always null here.
			if (!IsReaderRunning)
			{
				throw new HciCommandException(commandOpcode, "Calling SendHciCommand({0}) while Reader is stopped", commandOpcode);
			}

			// Nearly every command method in this class goes out through this overload.
			return Communicator.SendCommand<T>(commandOpcode, data, -1, timeout, extraInfo, null);
		}

		/// <summary>
		/// Sends a Hci command to device 
		/// </summary>
		/// <param name="commandOpcode">Command opcode</param>
		/// <param name="data">Command data</param>
		/// <param name="connectionHandleValue">Connection Handle Value</param>
		/// <param name="timeout">Timeout span (<c>null</c> for non-defaults)</param>
		/// <returns>ReturnCode, which is an encapsulation of the response</returns>
		/// <remarks>NOTE: This method must have an inheritable visibility</remarks>
		/// <remarks>NOTE: Can THROW</remarks>
		/// <exception cref="HciCommandException"></exception>
		/// <exception cref="HciTimeoutException"></exception>
		public virtual SendResult<T> SendHciCommand<T>(CommandOpcode commandOpcode, byte[] data, int connectionHandleValue, TimeSpan? timeout = null) where T : CommandResponseBase
		{
			if (!IsReaderRunning)
			{
				// The handle value is included in the error text so a failed send can be traced to
				// its connection.
				throw new HciCommandException(commandOpcode, "Calling SendHciCommand({0}, Connection Handle: {1}) while Reader is stopped", commandOpcode, connectionHandleValue);
			}

			// The handle value reaches the communicator; no extra info or after-send handler is
			// passed.
			return Communicator.SendCommand<T>(commandOpcode, data, connectionHandleValue, timeout);
		}

		/// <summary>
		/// Prepares a waiter for a secondary response by registering a waiter in the connectionParameterPendingCommands list
		/// </summary>
		/// <param name="commandOpcode">Command opcode</param>
		/// <param name="connectionHandleValue">Connection Handle Value</param>
		/// <returns>The <see cref="PendingCommand"/> that was registered for this secondary response</returns>
		public virtual PendingCommand PrepareSecondaryResponse(CommandOpcode commandOpcode, int connectionHandleValue)
		{
			// Must be called before the command is sent, so the completion event finds a waiter;
			// LeConnectionUpdate, LeReadRemoteUsedFeatures and ReadRemoteVersionInfoInternal all
			// follow that order.
			return Communicator.PrepareSecondaryResponse(commandOpcode, connectionHandleValue);
		}

		public virtual bool IsKnownConnectionHandle(ConnectionHandle connectionHandle)
		{
			// Returns false for an unknown handle without calling the throwing helper.
			if (!ValidateIsKnownConnectionHandle(connectionHandle, false))
			{
				return false;
			}

			return _connectionList.TryGetConnection(connectionHandle) != null;
		}

		public CommandOpcode GetRegisteredOpcode(UInt16 opcodeValue)
		{
			// Maps a raw 16-bit opcode value to the CommandOpcode registered in the event manager.
			return _eventManager.GetRegisteredOpcode(opcodeValue);
		}

		public virtual void RegisterCustomHciCommand(CommandOpcode opcode, CreateFromDataHandler commandCompleteHandler)
		{
			if (opcode == null)
			{
				throw new ArgumentNullException(nameof(opcode));
			}

			// The handler turns the controller's reply data for this opcode into a typed response;
			// RegisterExtendedCommands uses this for the JALVIVIK opcodes.
			_eventManager.RegisterCustomHciCommand(opcode, commandCompleteHandler);
		}

		public virtual bool RemoveCustomHciCommand(CommandOpcode opcode)
		{
			if (opcode == null)
			{
				throw new ArgumentNullException(nameof(opcode));
			}

			// Returns the event manager's result, telling whether a registration was removed.
			return _eventManager.RemoveCustomHciCommand(opcode);
		}

		public virtual void RemoveCustomHciCommands(params CommandOpcode[] opcodes)
		{
			if (opcodes == null)
			{
				throw new ArgumentNullException(nameof(opcodes));
			}

			// Each opcode is removed in turn and the individual results are discarded.
			foreach (var opcode in opcodes)
			{
				_eventManager.RemoveCustomHciCommand(opcode);
			}
		}

		public virtual bool IsHciCommandRegistered(CommandOpcode opcode)
		{
			if (opcode == null)
			{
				throw new ArgumentNullException(nameof(opcode));
			}

			// Asks the event manager whether a handler is registered for the opcode.
			return _eventManager.IsHciCommandRegistered(opcode);
		}

		public void SetLeStartEncryptionConnectionHandle(ConnectionHandle connectionHandle)
		{
			// Hands the handle to the event manager; ResetLeStartEncryptionConnectionHandle clears
			// it again.
			_eventManager.SetLeStartEncryptionConnectionHandle(connectionHandle);
		}

		public void ResetLeStartEncryptionConnectionHandle()
		{
			_eventManager.ResetLeStartEncryptionConnectionHandle();
		}

		/// <summary>
		/// HciPicCommand_Tx
		/// </summary>
		/// <param name="data"></param>
		/// <returns></returns>
		/// <remarks>
		/// NOTE: CommandException
		/// NOTE: HciTimeoutException
		/// </remarks>
		protected virtual PicCommandResponse SendHciPicCommandEx(byte[] data, TimeSpan? timeout)
		{
			if (data == null)
			{
				throw new ArgumentNullException(nameof(data));
			}

			// The timeout is validated only when given; zero is accepted and a negative span is
			// rejected.
			if (timeout != null)
			{
				if (timeout.Value.TotalMilliseconds < 0)
				{
					throw new ArgumentOutOfRangeException(nameof(timeout), "Must be positive");
				}
			}

			// The PIC buffer has a fixed size: longer data is rejected and shorter data is padded
			// up to it.
			const int picBufferMaxLength = 60;

			if (data.Length > picBufferMaxLength)
			{
				throw new ArgumentException($"Cannot send more than {picBufferMaxLength} bytes", nameof(data));
			}

			if (data.Length < picBufferMaxLength)
			{
				// For example 10 bytes of LED data are padded to 60, so every PIC command carries
				// exactly 60 data bytes.
				data = BufferHelpers.PadBuffer(data, picBufferMaxLength);
			}

			// The state check runs after argument validation, so bad arguments fail first even
			// during a reset.
			EnsureCommandsAreAllowed(CommandOpcode.JalvivikPicCommand);

			var timeoutTemp = timeout == null ? "<default>" : timeout.Value.ToString();

            if (ApiLoggingHelpers.IsApiLogEnabled(Logger))
            {
                ApiLoggingHelpers.LogApiCall(Logger, "SendHciPicCommandEx(" + data.ToHexString(false) + ", timeout: " + timeoutTemp + ")");
            }

			// After padding data.Length is always 60, so the length field is always 60.
			var command = StructPack.Pack("HB b"
					, CommandOpcode.JalvivikPicCommand
					, data.Length
					, data);

			if (Logger.IsDebugEnabled)
			{
				Logger.Debug("SendHciPicCommandEx(..) - sending command: " + command.DebugBufferToString());
			}

            // The caller's timeout is forwarded; null leaves the default.
            SendResult<PicCommandResponse> response = this.SendHciCommand<PicCommandResponse>(CommandOpcode.JalvivikPicCommand, command, timeout);

			if (Logger.IsDebugEnabled)
			{
				Logger.Debug($"SendHciPicCommandEx result: {response}");
			}

			return response.Result;
		}

        public void InternalAddConnection(IConnection connection)
        {
            if (connection == null)
            {
                throw new ArgumentNullException(nameof(connection));
            }

            // The connection is added to the list first, then registered with the communication
            // manager with its priority flag; ConnectionListOnConnectionRemoved undoes the second
            // step.
            _connectionList.AddConnection(connection);
            _communicationManager.AddConnection(connection.ConnectionHandle, connection.IsHighPriority);
        }

        /// <summary>
		/// HCI command Read_Remote_Version_Information
		/// </summary>
		public ReadRemoteVersionInfoResponse ReadRemoteVersionInfoInternal(ConnectionHandle connectionHandle, TimeSpan? waitTimeout)
        {
            // Same as the public ReadRemoteVersionInfo, with an optional limit for the wait on the
            // completion event.
            EnsureCommandsAreAllowed(CommandOpcode.ReadRemoteVersionInfo);
            ApiLoggingHelpers.LogApiCall(Logger, "ReadRemoteVersionInfo()");

            var command = StructPack.Pack("HB H"
                    , CommandOpcode.ReadRemoteVersionInfo
                    , 0
                    , connectionHandle.Value);

            PendingCommand secondaryResponse = PrepareSecondaryResponse(CommandOpcode.ReadRemoteVersionInfo, connectionHandle.Value);
			// The waiter is also handed to ConnectManager for this handle, so connection handling
			// can use the same pending command.
			_connectManager.SetReadRemoteVersionInfoWaiter(connectionHandle, secondaryResponse);

			using (NamedLogger.GetCommandStatusLogger(CommandOpcode.ReadRemoteVersionInfo))
            {
                SendResult<CommandStatusResponse> commandStatusResponse = this.SendHciCommand<CommandStatusResponse>(CommandOpcode.ReadRemoteVersionInfo, command);
                if (commandStatusResponse.IsSuccess == false)
                {
                    // A failed command status yields an error response with the status byte rather
                    // than an exception.
                    return ReadRemoteVersionInfoResponse.CreateErrorResponse((byte)commandStatusResponse.Status, connectionHandle);
                }
            }

            using (NamedLogger.GetCommandLogger(CommandOpcode.ReadRemoteVersionInfo, connectionHandle))
            {
				try
				{
					return secondaryResponse.WaitForResponse<ReadRemoteVersionInfoResponse>(connectionHandle.Value, waitTimeout);
				}
				catch (HciTimeoutException ex)
				{
					ExceptionDispatchInfo.Capture(ex).Throw();
					throw;
				}
				catch (HciCommandStatusException ex) when (ex.Status == HciErrorCode.UnknownConnectionIdentifier || ex.Status == HciErrorCode.InvalidHciCommandParameters)
				{
					return ReadRemoteVersionInfoResponse.CreateErrorResponse((byte)ex.Status, connectionHandle);
				}
			}
        }
        #endregion

        #region Private methods

        /// <summary>
        /// Checks each opcode in order; the first failing check ends the loop through its
        /// exception.
        /// </summary>
        public virtual void EnsureCommandsAreAllowed(params CommandOpcode[] opcodes)
		{
			if (opcodes == null)
			{
				throw new ArgumentNullException(nameof(opcodes));
			}

			foreach (var opcode in opcodes)
			{
				EnsureCommandsAreAllowed(opcode);
			}
		}


		/// <summary>
		/// Every opcode first requires that no reset is running; the branches below add rules only
		/// for scan parameters, connection creation and white or resolving list changes, and every
		/// other opcode passes with just the reset check.
		/// </summary>
		public virtual void EnsureCommandsAreAllowed(CommandOpcode opcode)
		{
			if (opcode == null)
			{
				throw new ArgumentNullException(nameof(opcode));
			}

			EnsureResetNotInProgress();

			if (opcode == CommandOpcode.LeSetScanParameters)
			{
				// Scan parameters may not change while a scan is running.
				EnsureScanNotRunning();
			}
			else if (opcode == CommandOpcode.LeCreateConnection)
			{
				// A new connection needs both no connect in progress and no running scan.
				EnsureCreateConnectionNotInProgress();
				EnsureScanNotRunning();
			}
			else if (opcode == CommandOpcode.LeCreateConnectionCancel)
			{
				// Do nothing.
			}
			else if (opcode == CommandOpcode.LeAddDeviceToWhiteList || opcode == CommandOpcode.LeRemoveDeviceFromWhiteList || opcode == CommandOpcode.LeClearWhiteList)
			{
				// White list edits are refused during a connect or while advertising only when
				// that activity is flagged as using the white list; with both flags false only the
				// reset check applies.
				if (ConnectUsesWhitelist)
				{
					EnsureCreateConnectionNotInProgress();
				}

				if (AdvertisingUsesWhitelist)
				{
					EnsureAdvertisingNotRunning();
				}
			}
			else if (opcode == CommandOpcode.LeClearResolvingList ||
                     opcode == CommandOpcode.LeSetAddressResolutionEnable ||
                     opcode == CommandOpcode.LeAddDeviceToResolvingList)
			{
				// The resolving list uses the same conditional rules as the white list.
				if (ConnectUsesWhitelist)
				{
					EnsureCreateConnectionNotInProgress();
				}

				if (AdvertisingUsesWhitelist)
				{
					EnsureAdvertisingNotRunning();
				}
			}
		}

		private HciStatusResponse Common_SetScanEnable(CommandOpcode opcode, bool enable, bool duplicateFiltering)
		{
			// Both scan-enable opcodes are checked, whichever one is sent. The standard and JALVIVIK
			// variants then obey the same reset and state rules.
			EnsureCommandsAreAllowed(CommandOpcode.LeSetScanEnable, CommandOpcode.JalvivikSetScanEnable);

			// Enable and duplicate filtering are each sent as one byte, 1 for true and 0 for
			// false.
			byte[] command = StructPack.Pack("HB BB"
				, opcode
				, 0
				, (byte)(enable ? 1 : 0)
				, (byte)(duplicateFiltering ? 1 : 0));

			// Cleared before the command is sent, so a failed enable still empties the merger.
			if (enable)
			{
				// Clear out existing results
				ScanReportMerger.Clear();
			}

			// Snapshotted before sending, so a scan-state write made meanwhile makes this call's
			// callback stale.
			long currentGeneration = _scanIsRunningGeneration;
			try
			{
				var valueStr = enable.ToString();
				// The callback runs after the send and updates ScanIsRunning only if the send
				// succeeded and the snapshot is still current; the enable value, as "True" or
				// "False", goes along as extra info for trace messages.
				return Communicator.SendCommand<HciStatusResponse>(opcode, command, -1, null, valueStr, sendSucceeded => SetScanIsRunningCallback(sendSucceeded, currentGeneration, enable)).Result;
			}
			catch (HciTimeoutException)
			{
				Logger.Warn($"Timeout exception in {opcode.Name}");
				// A timeout is turned into a failure response carrying the
				// ConnectionAcceptTimeoutExceeded code, so callers see a failed status instead of
				// an exception.
				return HciStatusResponse.CreateFailureResponse(opcode, (byte)HciErrorCode.ConnectionAcceptTimeoutExceeded);
			}
			catch (System.Exception ex)
			{
				Logger.Error(ex, $"Exception in {opcode.Name} : {ex.Message}");
				// Any other exception is logged and rethrown with its original stack trace; the
				// throw after it only satisfies the compiler.
				ExceptionDispatchInfo.Capture(ex).Throw();
				throw;
			}
		}

		private void SetScanIsRunningCallback(bool sendSucceeded, long currentGeneration, bool value)
		{
			// Both conditions must hold; a failed send, or one overtaken by a newer write, leaves
			// ScanIsRunning unchanged.
			if (sendSucceeded && currentGeneration >= _scanIsRunningGeneration)
			{
				ScanIsRunning = value;
			}
		}

		private byte[] ReadSupportedCommands()
		{
			// Goes through the public query, so it obeys the same reader and reset checks.
			var readSupportedCommandsResponse = ReadLocalSupportedCommands();
			if (readSupportedCommandsResponse.IsSuccess == false)
			{
				Logger.Error("Unable to read HCI Local Supported Commands (ReadLocalSupportedCommands() failed: {0})", readSupportedCommandsResponse.StatusMessage);
				// Null tells Initialize that no supported-command bitmap is available.
				return null;
			}

			return readSupportedCommandsResponse.GetSupportedCommands();
		}

		private bool ReadInitializeBufferSize() 
		{
			// Runs the LE buffer-size query; a failed status returns false so Initialize can stop
			// the reader.
			var readBufferSizeResponse = LeReadBufferSize();
			if (readBufferSizeResponse.IsSuccess == false)
			{
				Logger.Error("Unable to read HCI Buffer Size (LeReadBufferSize() failed: {0})", readBufferSizeResponse.StatusMessage);
				return false;
			}
			Logger.Debug("ReadInitializeBufferSize: {0}", readBufferSizeResponse);
            
			var dataPacketLength = readBufferSizeResponse.LeDataPacketLength;
			var totalNumLeDataPackets = readBufferSizeResponse.TotalNumLeDataPackets;
			// A zero packet length is treated as fatal and thrown, unlike a failed status, because
			// no ACL data could be sent with it.
			if (dataPacketLength == 0)
			{ 
				Logger.Error("Unable to read HCI Buffer Size (LE ReadBufferSize() failed - zero data packet length");
				throw new HciException("Unable to read HCI Buffer Size (LE ReadBufferSize() failed - zero data packet length");
			}

			AclDataPacketLength = dataPacketLength;
			AclTotalDataPackets = totalNumLeDataPackets;
			Logger.Debug("Setting AclDataPacketLength to {0} (max ACL data packet length)", AclDataPacketLength);
			Logger.Debug("Setting AclTotalDataPackets to {0} (total number of ACL data buffers)", AclTotalDataPackets);
			// The communication manager gets the same length and packet count that are stored in
			// the two properties above.
			_communicationManager.SetDataBufferSize(dataPacketLength, totalNumLeDataPackets);

			return true;
		}

		/// <summary>
		/// This method sends a reset command
		/// </summary>
		/// <param name="resetCommand"></param>
		/// <returns>HciStatusResponse</returns>
		private HciStatusResponse SendResetCommand(CommandOpcode resetCommand)
		{
			// The state check runs before ResetInProgress is set; in the other order the reset
			// would be refused by its own flag.
			EnsureCommandsAreAllowed(resetCommand);

			byte[] command = StructPack.Pack("HB", resetCommand, 0);

			// Set for the whole send and cleared in finally, so the flag is released even when the
			// send throws.
			ResetInProgress = true;
			try
			{
				// Sent straight to the communicator with its default timeout, bypassing the reader
				// check in SendHciCommand.
				SendResult<HciStatusResponse> response = Communicator.SendCommand<HciStatusResponse>(resetCommand, command);
				if (response.IsSuccess)
				{
					// Connections are torn down and OnResetAllConnections raised only when the
					// controller confirmed the reset.
					ResetAllConnections();
				}
				return response.Result;
			}
			catch (AggregateException ex)
			{
				// The aggregate is flattened and wrapped into an HciException that names
				// SendHciCommand as context.
				throw MapAggregateException(ex, $"SendHciCommand");
			}
			finally
			{
				ResetInProgress = false;
			}
		}

		private void ValidateDumpUpdateConnectionArguments(ConnectionHandle connectionHandle, UInt16 connIntervalMin, UInt16 connIntervalMax, UInt16 connLatency, UInt16 supervisionTimeout, UInt16 minCeLength, UInt16 maxCeLength)
		{
			ValidateIsKnownConnectionHandle(connectionHandle);
			HciParameterValidator.ValidateConnectionParameters(connIntervalMin, connIntervalMax, connLatency, supervisionTimeout, minCeLength, maxCeLength);

			// supervisionTimeout counts 10 ms units, e.g. 400 gives 4000 ms; the value is only
			// used for logging.
			var supervisionTimeoutMilliseconds = TimeSpan.FromMilliseconds(supervisionTimeout * 10);
            
            if (ApiLoggingHelpers.IsApiLogEnabled(Logger))
            {
				// Intervals are logged in 1.25 ms units, e.g. 24 shows as 30.00 ms; nothing is
				// logged when API logging is off.
				ApiLoggingHelpers.LogApiCall(Logger,
				"LeConnectionUpdate():\r\n" +
				"\tConnectionHandle    : {0}\r\n" +
				"\tConnection-Interval : {1} mu - {3} mu ({2:0.00} ms - {4:0.00} ms)\r\n" +
				"\tconnLatency         : {5}\r\n" +
				"\tsupervisionTimeout  : {6} ({7} in x10 ms units)\r\n" +
				"\tCE-Length           : {8} - {9}",
				connectionHandle,
				connIntervalMin, connIntervalMin * 1.25,
				connIntervalMax,connIntervalMax * 1.25,
				connLatency,
				supervisionTimeoutMilliseconds, supervisionTimeout,
				minCeLength, maxCeLength);
            }
		}

        private static void ConnectionListOnConnectionAdded(object sender, ConnectionAdddedEventArgs e)
		{
		}

		private void ConnectionListOnConnectionRemoved(object sender, ConnectionRemovedEventArgs e)
		{
			// Cleanup order: drop the handle from the communication manager, abort pending L2CAP
			// waits for it, then raise OnConnectionRemoved for users.
			_communicationManager.RemoveConnection(e.ConnectionHandle);
			_waitForL2CapResponseFactory.AbortWaiting(e.ConnectionHandle);
			OnConnectionRemovedReceived(this, e.ConnectionHandle);
		}

		protected static Exception MapAggregateException(AggregateException ex, string context)
		{
			// Flatten folds nested aggregates into one level; a null argument reaches
			// MapRethrowingException as null.
			var aggrEx = ex?.Flatten();

			var ctx = $"Exception in {context}";
			return MapRethrowingException(aggrEx, ctx);
		}

		private void ResetAllConnections()
		{
			// Clears the connection list first, then the removed-connection cache, and only then
			// tells subscribers.
			RemoveAllConnections();

            _removedConnectionCache.Clear();
			OnResetAllConnectionsReceived(this);
		}

		private static Exception MapRethrowingException(Exception ex, string context)
		{
			// An HciException is returned as it is; anything else, including null, is wrapped in a
			// new HciException with the context message.
			if (ex is HciException)
			{
				return ex;
			}

			return new HciException(context, ex);
		}

		private void HCIEventsOnDisconnect(object sender, DisconnectEventArgs disconnectEventArgs)
		{
			// The connection is taken out of the list first, which through the list's removal
			// event also runs ConnectionListOnConnectionRemoved.
			IConnection connection = _connectionList.RemoveConnection(disconnectEventArgs.ConnectionHandle, false, false);
			ApiLoggingHelpers.LogApiEvent(Logger, "Connection Disconnect EVENT : Connection Handle: {0} - \"{1} ({2})\"",
				disconnectEventArgs.ConnectionHandle, disconnectEventArgs.ReasonText, disconnectEventArgs.Reason);
			if (connection != null)
			{
				// Only for a handle that was in the list: pending commands for it are cancelled
				// with the ConnectionFailedToBeEstablished status, then the connection raises its
				// own disconnect event with the reason.
				Communicator.CancelAllCommandsForConnection(connection.ConnectionHandle.Value, (byte)HciErrorCode.ConnectionFailedToBeEstablished);
				connection.FireOnDisconnect(disconnectEventArgs.Reason, disconnectEventArgs.ReasonText);
			}
		}

		/// <summary>
		/// Registers extended commands and events
		/// </summary>
		private void RegisterExtendedCommands()
		{
			// Each JALVIVIK opcode gets the parser that turns its reply data into the matching
			// typed response.
			RegisterCustomHciCommand(CommandOpcode.JalvivikGetSupportedSecurityCredentials, SupportedSecurityCredentialsResponse.CreateFromData);
			RegisterCustomHciCommand(CommandOpcode.JalvivikProximityCommand, ProximityCommandResponse.CreateFromData);
			RegisterCustomHciCommand(CommandOpcode.JalvivikPicCommand, PicCommandResponse.CreateFromData);
		}
		#endregion

		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity", Justification = "Acceptable")]
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private bool ValidateIsKnownConnectionHandle(ConnectionHandle connectionHandle, bool throwOnUnknownHandle = true)
        {
            // A handle counts as known exactly when the connection list returns a connection for
            // it.
            if (_connectionList.TryGetConnection(connectionHandle) == null)
            {
                if (throwOnUnknownHandle)
                {
                    // Reached only when the caller asked for the throwing behaviour; the false
                    // below is what non-throwing callers see.
                    HciExceptionHelpers.LogThrowHciUnknownHandleException(Logger, nameof(ValidateIsKnownConnectionHandle), "Unknown Connection Handle: {0}", connectionHandle);
                }

                return false;
            }

            return true;
        }

		protected virtual void AddConnection(IConnection connection)
		{
			// Derived classes can override this to change how a connection is registered; the base
			// just calls InternalAddConnection.
			InternalAddConnection(connection);
		}

		protected virtual void RemoveAllConnections()
		{
			try
			{
				// Failures while closing connections are logged as warnings and not rethrown, so
				// reset paths still finish.
				_connectionList.RemoveAllConnections();
			}
			catch (Exception ex)
			{
				Logger.Warn(ex, "Error closing all connections : {0}", ex.Message);
			}
		}

		/// <summary>Fire OnConnectionRemoved</summary>
		protected virtual void OnConnectionRemovedReceived(object sender, ConnectionHandle connectionHandle)
		{
			// The delegate is copied first so an unsubscribe on another thread cannot null it
			// between the check and the call.
			EventHandler<ConnectionRemovedEventArgs> handler = OnConnectionRemoved;
			if (handler != null)
			{
				var e = new ConnectionRemovedEventArgs(connectionHandle);
				EventHelpers.InvokeUserEvent(sender, nameof(OnConnectionRemoved), handler, e);
			}
		}

        /// <summary>Fire OnResetAllConnections</summary>
        protected virtual void OnResetAllConnectionsReceived(object sender)
        {
            // Same copy-then-check pattern as OnConnectionRemovedReceived.
            EventHandler handler = OnResetAllConnections;
            if (handler != null)
            {
                EventHelpers.InvokeUserEvent(sender, nameof(OnResetAllConnections), handler);
            }
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
		protected void EnsureAdvertisingNotRunning()
		{
			// Used for white list and resolving list changes when AdvertisingUsesWhitelist is set.
			if (AdvertisingIsRunning)
			{
				HciExceptionHelpers.LogThrowHciInvalidOperationException(Logger, nameof(EnsureAdvertisingNotRunning), "Advertising already running!");
			}
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		protected void EnsureScanNotRunning()
		{
			// Used for scan parameter changes and connection creation.
			if (ScanIsRunning)
			{
				HciExceptionHelpers.LogThrowHciInvalidOperationException(Logger, nameof(EnsureScanNotRunning), "Scanning is running!");
			}
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		protected void EnsureResetNotInProgress()
		{
			// Checked first for every opcode that goes through EnsureCommandsAreAllowed.
			if (ResetInProgress)
			{
				HciExceptionHelpers.LogThrowHciInvalidOperationException(Logger, nameof(EnsureResetNotInProgress), "Reset command in progress!");
			}
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		protected void EnsureCreateConnectionNotInProgress()
		{
			// Used for connection creation, and for white and resolving list changes when
			// ConnectUsesWhitelist is set.
			if (ConnectInProgress)
			{
				HciExceptionHelpers.LogThrowHciInvalidOperationException(Logger, nameof(EnsureCreateConnectionNotInProgress), "LE Create Connection already in progress!");
			}
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		protected void EnsureCreateConnectionInProgress()
		{
			if (!ConnectInProgress)
			{
				HciExceptionHelpers.LogThrowHciInvalidOperationException(Logger, nameof(EnsureCreateConnectionInProgress), "LE Create Connection is not in progress!");
			}
		}

		protected virtual void Dispose(bool disposing)
		{
			// Runs only on the first managed dispose; later calls do nothing.
			if (disposing && !_disposed)
			{
				_disposed = true;
				HciEvents.OnDisconnect -= HCIEventsOnDisconnect;
				// Dropping every OnConnectionRemoved subscriber means no user handler is called
				// after disposal.
				OnConnectionRemoved = null;

				_connectionList.OnConnectionRemoved -= ConnectionListOnConnectionRemoved;
			}
		}

		/// <summary>
		/// Standard dispose method to dispose of managed and unmanaged resources
		/// </summary>
		public void Dispose()
		{
			// Passes true so the managed cleanup runs, then tells the runtime no finalizer call is
			// needed.
			Dispose(true);
			GC.SuppressFinalize(this);
		}
	}
}

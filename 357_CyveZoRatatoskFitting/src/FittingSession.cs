using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using NLog;
using CyveZo.Ratatosk.Communication;
using CyveZo.Ratatosk.Communication.Accessories.Ble;
using CyveZo.Ratatosk.Extensions;
using CyveZo.Ratatosk.Fitting.FittingSessionExceptions;
using CyveZo.Ratatosk.Fitting.Workflows;
using CyveZo.Ratatosk.Helpers;
using CyveZo.Ratatosk.NvramLayout;
using CyveZo.Ratatosk.Product;
using CyveZo.Ratatosk.Product.Properties;
using CyveZo.Ratatosk.Product.Workflows;
using Logger = NLog.Logger;

namespace CyveZo.Ratatosk.Fitting
{
	/// <summary>
	/// Represents a fitting session with the hearing instruments of the left and right side, and associates a number
	/// of available operations on this session with these.
	/// </summary>
	// ReSharper disable once InconsistentNaming
	public class FittingSession : IDisposable, IReportProgress, IReportCompletion
	{
		#region fields

		#region Static

		private static readonly Logger               Logger                                             = NLog.LogManager.GetLogger("Ratatosk.WorkFlow");
		private static readonly TimeSpan             DefaultTimeOut                                     = TimeSpan.FromSeconds(150);
		private static readonly TimeSpan             CancelCurrentOperationWarnPeriod                   = TimeSpan.FromMilliseconds(1000);
		private static readonly TimeSpan             DetectMaxParallelExecutionTime;
		private static readonly TimeSpan             ConnectMaxParallelExecutionTime;
		private static readonly TimeSpan             SynchronizeMaxParallelExecutionTime;
		private static readonly TimeSpan             FinalProgrammingMaxParallelExecutionTime;
		private static readonly TimeSpan             WriteImageMaxParallelExecutionTime;
		private static readonly TimeSpan             StartProgramMaxParallelExecutionTime;
		private static readonly TimeSpan             SettingsTransferMaxParallelExecutionTime;
		private static readonly TimeSpan             _accessoryFirmwareUpdateReDetectTimeout;
		private                  bool                _disposed                                          = false;
		private                  FittingNetworkNode  _leftNode;
		private                  FittingNetworkNode  _rightNode;

		private readonly object  _monitorLock                                                           = new object();

		/// <summary>
		/// Starts signalled, so a CancelCurrentOperation(timeout) made while no workflow is running
		/// returns at once. ExecuteWorkflow resets it for each run and sets it again in a finally
		/// block, which releases waiters when the run ends, whether it succeeded or threw.
		/// </summary>
		private readonly ManualResetEvent _operationIsCancelled = new ManualResetEvent(true);
		private readonly INodeMonitorFactory _externalNodeMonitorFactory;

		#endregion Static

		private FittingSessionOptions _options = new FittingSessionOptions();

		/// <summary>
		/// Options used for the session.
		/// </summary>
		public FittingSessionOptions Options
		{
			get => _options;
			// Never null, so the rest of the class reads Options without null checks.
			set => _options = value ?? throw new ArgumentNullException(nameof(value));
		}

		/// <summary>
		/// Pre-filled with both sides so lookups by Left or Right never hit a missing key. A null
		/// value means no program is known to be running.
		/// </summary>
		internal Dictionary<Side, HearingInstrumentProgram> CurrentlyRunningProgram { get; } = new Dictionary<Side, HearingInstrumentProgram>
		{
			{ Side.Right, null },
			{ Side.Left, null }
		};

		#endregion fields

		#region Constructors

		static FittingSession()
		{
			// Timeouts are read once per process from the CyveZo.Ratatosk.Product settings. Each
			// is looked up by its field name via nameof, so renaming one of these fields changes
			// the setting key it reads and also the Options key used by the matching *Value
			// property. Logger and DefaultTimeOut are field initializers, so they are set before
			// this body runs, and the helpers called here rely on both.
			RatatoskSettings settings = GetRatatoskSettings();
			DetectMaxParallelExecutionTime = GetSettingsTimeValue(settings, nameof(DetectMaxParallelExecutionTime));
			ConnectMaxParallelExecutionTime = GetSettingsTimeValue(settings, nameof(ConnectMaxParallelExecutionTime));
			SynchronizeMaxParallelExecutionTime = GetSettingsTimeValue(settings, nameof(SynchronizeMaxParallelExecutionTime));
			FinalProgrammingMaxParallelExecutionTime = GetSettingsTimeValue(settings, nameof(FinalProgrammingMaxParallelExecutionTime));
			WriteImageMaxParallelExecutionTime = GetSettingsTimeValue(settings, nameof(WriteImageMaxParallelExecutionTime));
			StartProgramMaxParallelExecutionTime = GetSettingsTimeValue(settings, nameof(StartProgramMaxParallelExecutionTime));
			SettingsTransferMaxParallelExecutionTime = GetSettingsTimeValue(settings, nameof(SettingsTransferMaxParallelExecutionTime));
			_accessoryFirmwareUpdateReDetectTimeout = RatatoskConfiguration.TryGetSetting("CyveZo.Ratatosk.Product", "AccessoryFirmwareUpdateReDetectTimeout", TimeSpan.FromMinutes(3));
		}

		/// <summary>
		/// Default constructor initializing the <see cref="FittingSession"/> instance.
		/// </summary>
		public FittingSession()
		{
		}

		/// <summary>
		/// Alternative constructor initializing the <see cref="FittingSession"/> instance with the
		/// <paramref name="communicationDevice"/>.
		/// </summary>
		/// <param name="communicationDevice"><see cref="CommunicationDevice"/> used for communication between Hearing
		/// Instrument and PC.</param>
		public FittingSession(CommunicationDevice communicationDevice)
		{
			CommunicationDevice = communicationDevice;
		}

		/// <summary>
		/// Alternative constructor initializing the <see cref="FittingSession"/> instance with the
		/// <paramref name="communicationDevice"/> and <paramref name="externalNodeMonitorFactory"/>.   This constructor is used by
		/// applications using external node monitor factories.
		/// </summary>
		/// <param name="communicationDevice"><see cref="CommunicationDevice"/> used for communication between Hearing
		/// Instrument and PC.</param>
		/// <param name="externalNodeMonitorFactory">External node monitor factory.</param>
		public FittingSession(CommunicationDevice communicationDevice, INodeMonitorFactory externalNodeMonitorFactory) : this(communicationDevice)
		{
			_externalNodeMonitorFactory = externalNodeMonitorFactory;
		}

		/// <summary>
		/// Defaults for optional parameters must be compile-time constants, so these are consts; a
		/// delegate-typed const can only be null.
		/// </summary>
		private const bool DefaultShouldCreatePrograms = false;
		private const Func<FittingNetworkNode, HearingInstrument> DefaultCreatorFunc = null;
		private const bool DefaultShouldLoadFittingBlockToRam = true;
		private const bool DefaultShouldReceiveFittingBlock = true;
		private const int DefaultCancbrilaNixtTimeoutMs = 12000;

		#endregion Constructors

		#region Internal properties
		internal bool BypassWriteImagePreconditionVersionCheck { get; set; }

		/// <summary>
		/// Used specifically for updating AX.007.x.x accessories (as of 2021-04, using 'NewAccessoryFirmwareUpdates' flag)
		/// </summary>
		internal AccessoryUpdateProtocol AccessoryUpdateProtocol { get; set; }

		internal BackgroundMonitor Monitor { get; private set; }

		/// <summary>
		/// Per-session override: Options can replace the process-wide timeout under the same name.
		/// </summary>
		private TimeSpan DetectMaxParallelExecutionTimeValue =>
			Options.GetOrDefault(nameof(DetectMaxParallelExecutionTime), DetectMaxParallelExecutionTime);

		private TimeSpan ConnectMaxParallelExecutionTimeValue =>
			Options.GetOrDefault(nameof(ConnectMaxParallelExecutionTime), ConnectMaxParallelExecutionTime);

		private TimeSpan SynchronizeMaxParallelExecutionTimeValue =>
			Options.GetOrDefault(nameof(SynchronizeMaxParallelExecutionTime), SynchronizeMaxParallelExecutionTime);

		private TimeSpan FinalProgrammingMaxParallelExecutionTimeValue =>
			Options.GetOrDefault(nameof(FinalProgrammingMaxParallelExecutionTime), FinalProgrammingMaxParallelExecutionTime);

		private TimeSpan WriteImageMaxParallelExecutionTimeValue =>
			Options.GetOrDefault(nameof(WriteImageMaxParallelExecutionTime), WriteImageMaxParallelExecutionTime);

		private TimeSpan StartProgramMaxParallelExecutionTimeValue =>
			Options.GetOrDefault(nameof(StartProgramMaxParallelExecutionTime), StartProgramMaxParallelExecutionTime);

		private TimeSpan SettingsTransferMaxParallelExecutionTimeValue =>
			Options.GetOrDefault(nameof(SettingsTransferMaxParallelExecutionTime), SettingsTransferMaxParallelExecutionTime);

		internal bool IsCancellationPending { get; private set; }

		#endregion

		#region Properties

		/// <summary>
		/// <see cref="FittingNetworkNode"/> holding the detected information for the Hearing Instrument for the Left side.
		/// </summary>
		public FittingNetworkNode LeftNode
		{
			get => _leftNode;
			set
			{
				// Replacing the node drops the old side from the background monitor; assigning the
				// same node again leaves the monitor alone. Non-null values must be
				// hearing-instrument nodes.
				if (value != _leftNode)
				{
					if (Logger.IsDebugEnabled)
					{
						Logger.Debug("[FittingSession] Assigning new value to LeftNode");
					}
					Monitor?.RemoveSide(Side.Left);
				}

				_leftNode = value?.MustBeAHearingInstrument();
			}
		}

		/// <summary>
		/// <see cref="FittingNetworkNode"/> holding the detected information for the Hearing Instrument for the Right side.
		/// </summary>
		public FittingNetworkNode RightNode
		{
			get => _rightNode;
			set
			{
				if (value != _rightNode)
				{
					if (Logger.IsDebugEnabled)
					{
						Logger.Debug("[FittingSession] Assigning new value to RightNode");
					}
					Monitor?.RemoveSide(Side.Right);
				}

				_rightNode = value?.MustBeAHearingInstrument();
			}
		}

		/// <summary>
		/// <see cref="CommunicationDevice"/> used for communication between Hearing Instrument and PC.
		/// </summary>
		public CommunicationDevice CommunicationDevice { get; set; }

		/// <summary>
		/// <see cref="HearingInstrument"/> instance for Left side.
		/// </summary>
		public HearingInstrument LeftInstrument { get; set; }

		/// <summary>
		/// <see cref="HearingInstrument"/> instance for Right side.
		/// </summary>
		public HearingInstrument RightInstrument { get; set; }
		
		/// <summary>
		/// It returns the updated session related equivalent value of the custom instrument monitor result type FittingSessionMonitorResult.
		/// </summary>
		public FittingSessionMonitorResult MonitorResult => Monitor?.MonitorResult;

		/// <summary>
		/// The off/body protocol (e.g BLE) that has been enabled for the currently open communication session
		/// </summary>
		internal Protocols CurrentProtocol => LeftNode?.Protocol ?? RightNode?.Protocol ?? CommunicationDevice?.SupportedProtocols ?? Protocols.None;

		/// <summary>
		/// Is Left side connected.
		/// </summary>
		public bool IsLeftConnected => LeftNode != null && LeftNode.IsConnected;

		/// <summary>
		/// Is Right side connected.
		/// </summary>
		public bool IsRightConnected => RightNode != null && RightNode.IsConnected;

		/// <summary>
		/// Indicates whether a settings transfer is required on the Hearing Aids. <see cref="Connect(bool,int,Func{FittingNetworkNode,HearingInstrument},bool,bool)"/> does not proceed
		/// if a settings transfer is required. If a settings transfer is required then it is necessary to call
		/// either the <see cref="Detect()"/> or <see cref="Connect(System.DateTime)"/> followed by <see cref="TransferSettings(FittingSessionTransferSettingsOptions)"/>.
		/// </summary>
		/// <see cref="Connect(bool,int,Func{FittingNetworkNode,HearingInstrument},bool,bool)"/>
		public bool IsSettingsTransferRequired
		{
			get
			{
				// True when either side needs a settings transfer.
				if (RightNode?.IsSettingsTransferRequired ?? false)
				{
					return true;
				}

				if (LeftNode?.IsSettingsTransferRequired ?? false)
				{
					return true;
				}

				return false;
			}
		}

		/// <summary>
		/// Retrieves the maximum number of entries in the Bluetooth pairing table.
		/// </summary>
		public int MaximumNumberOfBlePairingEntries => PairingTableLengthCalculator(hi => hi?.MaximumNumberOfBlePairingEntries);

		/// <summary>
		/// Retrieves the maximum number of entries in the proximity pairing table.
		/// </summary>
		public int MaximumNumberOfProximityPairingEntries => PairingTableLengthCalculator(hi => hi?.MaximumNumberOfProximityPairingEntries);

		#endregion Properties

		#region IReportProgress

		/// <summary>
		/// Event to be notified when a change in progress state happens.
		/// </summary>
		public event EventHandler<OperationProgressEventArgs> OnProgressChanged;

		#endregion IReportProgress

		#region IReportCompletion

		/// <summary>
		/// Event to be notified when an operation is completed
		/// </summary>
		public event EventHandler<OperationCompletedEventArgs> OnOperationCompleted;

		#endregion IReportCompletion

		/// <summary>
		/// Event to be notified when the monitoring result of a side changes.
		/// </summary>
		public event EventHandler<MonitorResultValueChangedEventArgs> OnMonitorResultValueChanged;

		#region Methods

		/// <summary>
		/// Gets currently running <see cref="HearingInstrumentProgram"/> for <see cref="Side.Left"/> or <see cref="Side.Right"/> hearing aid.
		/// </summary>
		/// <param name="side">Left or right hearing aid</param>
		/// <exception cref="ArgumentException"> when wrong <paramref name="side"/> is provided. <see cref="Side.Left"/> or <see cref="Side.Right"/></exception>
		/// <returns><see cref="HearingInstrumentProgram"/> that is currently running or will be started by <see cref="StartProgram"/></returns>
		public HearingInstrumentProgram GetCurrentlyRunningProgram(Side side)
		{
			// Only Left and Right are accepted. The value is null when nothing has been started on
			// that side, and DisconnectNode resets it to null.
			side.MustBeLeftOrRight();

			return CurrentlyRunningProgram[side];
		}

		#region Detect

		/// <summary>
		/// Detects all <see cref="FittingNetworkNode"/> and assigns left or right connection with the two
		/// first found Hearing Instruments.
		/// When doing wired detection, only first found set of nodes will be returned
		/// </summary>
		/// <returns>List of <see cref="FittingNetworkNode"/>s found.</returns>
		/// <exception cref="DetectException"> <idoc:token ref="T:Exception.cref"/> If other processes are running or
		/// something wrong happens</exception>
		public IEnumerable<FittingNetworkNode> Detect()
		{
			return InternalDetect(new FittingSessionDetectionOptions());
		}

		/// <summary>
		/// Detects all <see cref="FittingNetworkNode"/> and assigns left or right connection with the two
		/// first found Hearing Instruments.
		/// </summary>
		/// <param name="duration"> Duration in milliseconds for detecting <see cref="FittingNetworkNode"/>
		/// (from 1000 to 120000 ms, providing 0 will default to 3 seconds) </param>
		/// <returns>List of <see cref="FittingNetworkNode"/>s found.</returns>
		/// <exception cref="DetectException"> <idoc:token ref="T:Exception.cref"/> If other processes are running or
		/// something wrong happens</exception>
		public IEnumerable<FittingNetworkNode> Detect(int duration)
		{
			return InternalDetect(new FittingSessionDetectionOptions(duration));
		}

		/// <summary>
		/// Detects all <see cref="FittingNetworkNode"/> and assigns left or right connection with the two
		/// first found Hearing Instruments.
		/// </summary>
		/// <param name="duration"> Duration in milliseconds for detecting <see cref="FittingNetworkNode"/>
		/// (from 1000 to 120000 ms, providing 0 will default to 3 seconds) </param>
		/// <returns>List of <see cref="FittingNetworkNode"/>s found.</returns>
		/// <exception cref="DetectException"> <idoc:token ref="T:Exception.cref"/> If other processes are running or
		/// something wrong happens</exception>
		public IEnumerable<FittingNetworkNode> Detect(long duration)
		{
			return InternalDetect(new FittingSessionDetectionOptions(duration));
		}

		/// <summary>
		/// Detects all <see cref="FittingNetworkNode"/> and assigns left or right connection with the two
		/// first found Hearing Instruments.
		/// </summary>
		/// <param name="duration">Duration in milliseconds for detecting <see cref="FittingNetworkNode"/>s (from 1000 to 120000 ms, providing 0 will default to 3 seconds)</param>
		/// <returns>List of <see cref="FittingNetworkNode"/>s found.</returns>
		/// <exception cref="DetectException"> <idoc:token ref="T:Exception.cref"/> If other processes are running or
		/// something wrong happens</exception>
		public IEnumerable<FittingNetworkNode> Detect(TimeSpan duration)
		{
			return InternalDetect(new FittingSessionDetectionOptions((long)duration.TotalMilliseconds));
		}

		/// <summary>
		/// Detects the <paramref name="nodesToLookFor"/>.
		/// </summary>
		/// <param name="nodesToLookFor">The nodes to look for.</param>
		/// <returns>List of <see cref="FittingNetworkNode"/>s found.</returns>
		/// <exception cref="DetectException"> <idoc:token ref="T:Exception.cref"/> If other processes are running or
		/// something wrong happens</exception>
		public IEnumerable<FittingNetworkNode> Detect(IEnumerable<FittingNetworkNode> nodesToLookFor)
		{
			return InternalDetect(new FittingSessionDetectionOptions().WithNodesToLookFor(nodesToLookFor));
		}

		/// <summary>
		/// Detects all supplied nodes
		/// </summary>
		/// <param name="nodesToLookFor">The nodes to look for.</param>
		/// <param name="duration"> Duration in milliseconds for detecting <see cref="FittingNetworkNode"/>s
		/// (from 1000 to 120000 ms, providing 0 will default to 3 seconds)</param>
		/// <returns>List of <see cref="FittingNetworkNode"/>s found.</returns>
		/// <exception cref="DetectException"> <idoc:token ref="T:Exception.cref"/> If other processes are running or
		/// something wrong happens</exception>
		public IEnumerable<FittingNetworkNode> Detect(IEnumerable<FittingNetworkNode> nodesToLookFor, int duration)
		{
			return InternalDetect(new FittingSessionDetectionOptions(duration).WithNodesToLookFor(nodesToLookFor));
		}

		/// <summary>
		/// Detects all supplied nodes
		/// </summary>
		/// <param name="nodesToLookFor">The nodes to look for.</param>
		/// <param name="duration"> Duration in milliseconds for detecting <see cref="FittingNetworkNode"/>s
		/// (from 1000 to 120000 ms, providing 0 will default to 3 seconds)</param>
		/// <returns>List of <see cref="FittingNetworkNode"/>s found.</returns>
		/// <exception cref="DetectException"> <idoc:token ref="T:Exception.cref"/> If other processes are running or
		/// something wrong happens</exception>
		public IEnumerable<FittingNetworkNode> Detect(IEnumerable<FittingNetworkNode> nodesToLookFor, TimeSpan duration)
		{
			return InternalDetect(new FittingSessionDetectionOptions((long) duration.TotalMilliseconds).WithNodesToLookFor(nodesToLookFor));
		}

		/// <summary>
		/// Detects all with specified options.  Supports trying to detect specific nodes all specified nodes using multiple attempts.
		/// See <see cref="FittingSessionDetectionOptions.MultiDetect(IEnumerable{FittingNetworkNode},int,int)"/> and overloads.
		/// </summary>
		/// <param name="options">The options to control the detetion proceedure.</param>
		/// <returns>List of <see cref="FittingNetworkNode"/>s found.</returns>
		/// <exception cref="DetectException"> <idoc:token ref="T:Exception.cref"/> If other processes are running or
		/// something wrong happens</exception>
		public IEnumerable<FittingNetworkNode> Detect(FittingSessionDetectionOptions options)
		{
			return InternalDetect(options);
		}

		/// <summary>
		/// Shared by all Detect overloads. Discovered nodes are collected through the device's
		/// discovery event for the whole call, across attempts. Monitoring is paused for the whole
		/// loop. It is resumed in the finally block, which also restores the session's exact-detect
		/// setting.
		/// </summary>
		private IEnumerable<FittingNetworkNode> InternalDetect(FittingSessionDetectionOptions detectionOptions)
		{
			var nodesFound = new ConcurrentDictionary<string, FittingNetworkNode>();

			EventHandler<NetworkNodeDiscoveredEventArgs> nodeHandler = (sender, e) =>
			{
				FittingNetworkNode node = e.FittingNetworkNode;
				// Nodes without a serial number are dropped because the serial number is the
				// dictionary key. ConcurrentDictionary rejects a null key with
				// ArgumentNullException, which would otherwise be thrown inside this handler.
				if (node.SerialNumber == null)
				{
					return;
				}
				// With exact detection, nodes whose serial number is not in NodesToLookFor are
				// ignored and never reach the multi-detect result.
				if (detectionOptions.ExactDetect && !detectionOptions.NodesToLookFor.Any(n => n.SerialNumber == node.SerialNumber))
				{
					return;
				}
				// Keyed by serial number, so a node reported again in a later attempt replaces the
				// earlier entry instead of being listed twice.
				nodesFound[node.SerialNumber] = node;
			};

			List<FittingNetworkNode> detectedNodes = new List<FittingNetworkNode>();
			var multiDetectionEnabled = detectionOptions.MultiDetectInUse;

			try
			{
				var (wasMonitoringActive, currentActiveSide) = PauseMonitoring();

				var originalExactDetect = Options.ExactDetect;
				// Options is shared session state read by the workflow items, so exact detection
				// requested for this call is merged into it here, and the caller's value is
				// restored in the finally below. Example: with Options.ExactDetect false and
				// detection options true, it is true during this call and false afterwards.
				Options.ExactDetect = Options.ExactDetect || detectionOptions.ExactDetect;

				try
				{

					var maxAttempts = GetCheckMultiDetectMaxAttempts(detectionOptions);
					LogDebug($"InternalDetect called. MultiDetectMaxAttempts: {detectionOptions.MultiDetectMaxAttempts}, NodesToLookFor: {detectionOptions.NodesToLookFor.Count()}, ExactDetect: {detectionOptions.ExactDetect}, multiDetectionEnabled: {multiDetectionEnabled}");

					// Cleared once for the whole multi-attempt run. The finally below sets it back
					// to true, so the flag reads as cancelled whenever no detection is in
					// progress.
					IsCancellationPending = false;
					CommunicationDevice.NetworkNodeDiscoveredHandler += nodeHandler;

					bool allNodesFound = false;
					for (var detectIndex = 0; detectIndex < maxAttempts; detectIndex++)
					{
						if (IsCancellationPending)
						{
							LogDebug("InternalDetect: User cancelled detection. Bailing out");
							break;
						}

						if (multiDetectionEnabled)
						{
							LogDebug($"Starting multi-detect iteration {detectIndex + 1} / {maxAttempts}");
						}

						// Re-evaluated on each attempt. When the caller set no protocols, the
						// device's full SupportedProtocols are used; explicit protocols must be a
						// subset of them.
						var explicitDetectionProtocols = detectionOptions.GetUserDefinedDetectionProtocols();
						if (!explicitDetectionProtocols.HasValue)
						{
							detectionOptions = detectionOptions.WithDetectionProtocols(CommunicationDevice.SupportedProtocols);
							if (Logger.IsTraceEnabled)
							{
								Logger.Trace($"As no user defined detection protocols, the CommunicationDevice.SupportedProtocols " +
								             $"{CommunicationDevice.SupportedProtocols} is updated to detectionOptions");
							}
						}
						else
						{
							// Example: requesting BLE | Zircon on a device that supports only BLE
							// leaves Zircon here, and detection fails with
							// DetectionProtocolsAreNotSupported before InnerDetect runs.
							Protocols unsupportedProtocols = explicitDetectionProtocols.Value & ~CommunicationDevice.SupportedProtocols;
							if (unsupportedProtocols != Protocols.None)
							{
								throw new DetectException($"The communication device does not support to {unsupportedProtocols} protocol(s)",
									DetectErrorCode.DetectionProtocolsAreNotSupported);
							}
						}

						detectedNodes = InnerDetect(detectionOptions).ToList();

						if (multiDetectionEnabled)
						{
							var foundNodesList = nodesFound.Values.ToList();
							// A wanted node counts as found if it matches any node gathered in any
							// attempt so far, not just in the current one.
							allNodesFound = detectionOptions.NodesToLookFor.All(n => n.ExistsIn(foundNodesList, false));
							if (allNodesFound)
							{
								break;
							}
						}
					}

					// A cancelled multi-detect returns the nodes found so far rather than failing
					// with NotAllNodesFound.
					if (!IsCancellationPending)
					{
						if (multiDetectionEnabled)
						{
							if (allNodesFound)
							{
								LogDebug("Multi-detect finished and all nodes were found!");
							}
							else
							{
								var foundNodesList = nodesFound.Values.ToList();
								var notFoundNodes = detectionOptions.NodesToLookFor.Where(n => !n.ExistsIn(foundNodesList, false));
								var notFoundNodeSerialNumbers = string.Join(", ", notFoundNodes.Select(n => n.SerialNumber));
								var errorString = $"Multi-detect finished but the following nodes were not found: {notFoundNodeSerialNumbers}";
								LogError(errorString);
								// Caught by the DetectException clause below and rethrown
								// unchanged, keeping its NotAllNodesFound code.
								throw new DetectException(errorString, DetectErrorCode.NotAllNodesFound);
							}
						}
					}
				}
				finally
				{
					CommunicationDevice.NetworkNodeDiscoveredHandler -= nodeHandler;
					// As we have paused the background monitor, we also need to resume it
					ResumeMonitoring(wasMonitoringActive, currentActiveSide);
					Options.ExactDetect = originalExactDetect;
					IsCancellationPending = true;
					_operationIsCancelled.SafeSet();
				}

				// With multi-detect, the result is every node gathered by the handler across all
				// attempts; otherwise it is only what the last InnerDetect call returned.
				return multiDetectionEnabled
					? nodesFound.Values.ToList()
					: detectedNodes;
			}
			catch (DetectException de)
			{
				// DetectException is rethrown as is, so codes set inside detection survive. The
				// later clauses wrap everything else: WorkFlowBusyException as WorkflowBusy and
				// unknown failures as UnexpectedError.
				LogError(de, "Detect error: {0}", de.Message);
				throw;
			}
			catch (AggregateException ae)
			{
				LogError(ae, "Detect error: {0}", ae.Message);
				throw new DetectException(ae);
			}
			catch (WorkFlowBusyException wfe)
			{
				throw new DetectException(wfe.Message, DetectErrorCode.WorkflowBusy, wfe);
			}
			catch (Exception e)
			{
				LogError(e, "Detect error: {0}", e.Message);
				throw new DetectException("Detect error", DetectErrorCode.UnexpectedError, e);
			}
		}

		private IEnumerable<FittingNetworkNode> InnerDetect(FittingSessionDetectionOptions detectionOptions)
		{
			// Runs one detection pass on its own sequence. Monitoring has already been paused by
			// InternalDetect for the whole attempt loop.
			using (WorkFlowSequence sequence = CreateWorkFlowSequence())
			{
				// setCancel is false here and on unhook so a cancellation requested by
				// CancbrilaNixt stays visible. InternalDetect clears the flag once before its
				// attempt loop and checks it between attempts. A hookup with setCancel true would
				// clear a pending cancel, and an unhook with setCancel true would set the flag and
				// end the loop after the first attempt.
				HookupSequence(sequence, false);
				List<WorkFlowItem> workFlowItems =
					WorkFlowItem.CreateWorkFlowItemSequence(this, WorkFlowItemType.Detection).ToList();
				// Throws StartDetectFailed when the device's detection sequence contains no
				// DetectionWorkFlowItem to configure.
				if (!(workFlowItems.FirstOrDefault(it => it is DetectionWorkFlowItem) is DetectionWorkFlowItem
					detectionWorkFlowItem))
				{
					throw new DetectException("Not able to do detection for this communication device.", DetectErrorCode.StartDetectFailed);
				}

				detectionWorkFlowItem.Duration = detectionOptions.Duration;
				if (detectionOptions.NodesToLookFor != null)
				{
					// EnsureProtocolIsSetForNode is lazy and writes Protocol on the caller's node
					// objects. ToList forces that here, and the change stays on those nodes after
					// detection.
					detectionWorkFlowItem.NodesToLookFor =
						EnsureProtocolIsSetForNode(detectionOptions.NodesToLookFor)
						.ToList();
				}

				detectionWorkFlowItem.DetectionProtocols = detectionOptions.DetectionProtocols;
				detectionWorkFlowItem.PreserveStateDuringWiredDetection =
					detectionOptions.PreserveStateDuringWiredDetection;
				detectionWorkFlowItem.DetectionDeviceType = detectionOptions.DetectionDeviceType;
				detectionWorkFlowItem.NodePublishingMode = detectionOptions.NodePublishingMode;

				detectionWorkFlowItem.ReadDeviceModel = detectionOptions.ReadDeviceModel;
				sequence.AddItems(workFlowItems);
				ExecuteWorkflow(sequence, DetectMaxParallelExecutionTimeValue);
				UnHookSequence(sequence, false);
				return detectionWorkFlowItem.GetDiscoveredNodes();
			}
		}

		/// <summary>
		/// Fills in a protocol for nodes that have none, as the note below explains. Example: a
		/// device supporting BLE | Proximity gives such a node BLE, and a device supporting neither
		/// BLE nor Zircon leaves it at None.
		/// </summary>
		private IEnumerable<FittingNetworkNode> EnsureProtocolIsSetForNode(
			IEnumerable<FittingNetworkNode> nodes)
		{
			foreach (var node in nodes)
			{
				if (node.Protocol == Protocols.None)
				{
					// NOTE: This is done for backwards compatibility. NodesToLookFor currently only supports serial numbers,
					// and when specific serial numbers are looked for, the protocol is initially "None" - though if we
					// proceed to Connect the code will then check for BLE and Zircon specifically, which at such a stage
					// in the detection process is necessarily what the user wishes. Specifically, we would otherwise not
					// establish a secure BLE link during Connect(), which would stop the correct functioning of e.g.
					// programming, replacement, wireless monitoring, et cetera.
					node.Protocol = CommunicationDevice.SupportedProtocols & (Protocols.Zircon | Protocols.Ble);
				}

				yield return node;
			}
		}

		/// <summary>
		/// Multi-detect success is judged against NodesToLookFor, so with nothing to look for any
		/// other attempt count is reduced to one, with a warning. A non-empty list keeps the
		/// configured count as is.
		/// </summary>
		private static int GetCheckMultiDetectMaxAttempts(FittingSessionDetectionOptions detectionOptions)
		{
			int attempts = detectionOptions.MultiDetectMaxAttempts;
			if (attempts != 1 && !detectionOptions.NodesToLookFor.Any())
			{
				LogWarn($"{nameof(FittingSessionDetectionOptions.MultiDetectMaxAttempts)} set to {attempts} but NodesToLookFor is empty");
				return 1;
			}

			return attempts;
		}

		/// <summary>
		/// Cancel the current detect in the communicationDevice.
		/// </summary>
		/// <param name="timeout">millisecond (success wait time that the detect cancelled) </param>
		/// <exception cref="DetectException"> <idoc:token ref="T:Exception.cref"/> when stop detecting is failed </exception>
		public void CancbrilaNixt(int timeout)
		{
			LogTrace("Start to cancel the detect with timeout milliseconds: " + timeout);

			try
			{
				// Any failure, including a CancelCurrentOperationException on timeout, is reported
				// as DetectException with StopDetectFailed.
				CancelCurrentOperation(timeout);
			}
			catch (Exception ex)
			{
				LogWarn("Cancellation of current operation timed out");
				throw new DetectException("Cancellation of current operation timed out", DetectErrorCode.StopDetectFailed, ex);
			}

			LogTrace("The detect is cancelled");
		}

		/// <summary>
		/// Cancel the current detect in the communicationDevice.
		/// </summary>
		/// <param name="timeout">success wait time that the detect cancelled</param>
		/// <exception cref="DetectException"> <idoc:token ref="T:Exception.cref"/> when stop detecting is failed </exception>
		public void CancbrilaNixt(TimeSpan timeout)
		{
			CancbrilaNixt((int) timeout.TotalMilliseconds);
		}

		/// <summary>
		/// Cancel the current detect in the communicationDevice with a little time to get cancelled
		/// </summary>
		/// <exception cref="DetectException"> <idoc:token ref="T:Exception.cref"/> when stop detecting is failed</exception>
		public void CancbrilaNixt()
		{
			// Waits up to DefaultCancbrilaNixtTimeoutMs, which is 12000 ms.
			CancbrilaNixt(DefaultCancbrilaNixtTimeoutMs);
		}

		#endregion Detect

		#region Connect

		/// <summary>
		/// Connect to the device specified in the <paramref name="requests"/>. This method make use of the new '<see cref="NetworkableServerFittingDongle"/>' (also known as '<see cref="Modular2"/>' boards), which accommodate for external devices to connect, as opposed to regular PC connections. <br/>
		/// This overload make use of the current instrument creator.
		/// </summary>
		/// <param name="requests">Direct connection request parameters to be used for connecting the devices.</param>
		/// <exception cref="CommunicationException">Cannot connect to the device.</exception>
		/// <exception cref="ArgumentException">When the 'requests' parameter is null or contains no connection request.</exception>
		/// <exception cref="InvalidOperationException">When bonding is not enabled.  You can set it via Options.DoBleBonding = true</exception>
		public void Connect(params DirectConnectRequest[] requests)
		{
			Connect(DefaultCreatorFunc, requests);
		}

		/// <summary>
		/// Connect to the device specified in the <paramref name="requests"/>. This method make use of the new '<see cref="NetworkableServerFittingDongle"/>' (also known as '<see cref="Modular2"/>' boards), which accommodate for external devices to connect, as opposed to regular PC connections. <br/>
		/// This overload assignes the <paramref name="creatorFunction"/> to <see cref="FittingSessionOptions.CreatorMethod"/>.
		/// </summary>
		/// <param name="creatorFunction">
		/// The function to create hearing instrument instances. If CreatorMethod
		/// is provided in Options, it is ignored in this scenario. </param>
		/// <param name="requests">Direct connection request parameters to be used for connecting the devices.</param>
		/// <exception cref="CommunicationException">Cannot connect to the device.</exception>
		/// <exception cref="ArgumentException">When the 'requests' parameter is null or contains no connection request.</exception>
		/// <exception cref="InvalidOperationException">
		/// <list type="bullet">
		/// <item>
		/// When the communication device is not <see cref="Modular2"/>.
		/// </item>
		/// <item>
		/// When bonding is not enabled.  You can set it via Options.DoBleBonding = true.
		/// </item>
		/// <item>
		/// When trying to connect while an existing connection has been established.
		/// </item>
		/// </list>
		/// </exception>
		public void Connect(Func<FittingNetworkNode, HearingInstrument> creatorFunction, params DirectConnectRequest[] requests)
		{
			// Checks run in this order: non-empty requests, device present, device named
			// FittingDongle, BLE bonding enabled, not both sides already connected, and no request
			// aimed at a side that is already connected.
			if (requests.IsNullOrEmpty())
			{
				throw new ArgumentException($"{nameof(requests)} cannot be null or empty");
			}

			ThrowIfNoCommunicationDevice();
			if (CommunicationDevice.DeviceName != $"FittingDongle")
			{
				throw new InvalidOperationException($"Direct connection is not supported on {CommunicationDevice.DeviceName} only FittingDongle is supported");
			}
			if (Options.DoBleBonding == false)
			{
				throw new InvalidOperationException("Bonding is required for direct connection");
			}
			if (LeftNode?.IsConnected == true && RightNode?.IsConnected == true)
			{
				throw new InvalidOperationException($"Left and Right nodes are already connected");
			}

			// Requests without a side are not checked here. The query is lazy and the foreach
			// throws on the first match, so the message names a single side.
			var onExisting = requests.Where(request => request.Side.HasValue && (GetFittingNetworkNode(request.Side.Value)?.IsConnected ?? false));
			foreach (var existingConnection in onExisting)
			{
				throw new InvalidOperationException($"Unable to connect to already connected side {existingConnection.Side}");
			}

			// A null creator keeps whatever Options.CreatorMethod already holds; a non-null one
			// replaces it for the rest of the session.
			if (creatorFunction != null)
			{
				Options.CreatorMethod = creatorFunction;
			}

			ExecuteDirectConnect(requests);
		}

		private void ExecuteDirectConnect(IReadOnlyCollection<DirectConnectRequest> requests)
		{
			// Clears leftover state from nodes that are assigned but not connected before new
			// connections are made.
			PreConnectCleanupStates();
			List<WorkFlowItem> workFlowItems = WorkFlowItem.CreateWorkFlowItemSequence(this, WorkFlowItemType.DirectConnection).ToList();
			BleDirectConnectDeviceWorkFlowItem bleDirectConnectDeviceWorkFlowItem =
				workFlowItems.OfType<BleDirectConnectDeviceWorkFlowItem>().FirstOrDefault() ?? throw new InvalidOperationException($"No {nameof(BleDirectConnectDeviceWorkFlowItem)} was found");
			bleDirectConnectDeviceWorkFlowItem.DirectConnectContexts = requests;
			try
			{
				var maxAttempts = ConnectMaxParallelExecutionTimeValue;
				ExecuteCustomSequence(workFlowItems, maxAttempts);

				// The direct-connect item records failed requests instead of letting the sequence
				// throw. A single failure is rethrown with its own exception as inner; several are
				// wrapped in an AggregateException. Only the failed requests are listed.
				var exceptionRequests = bleDirectConnectDeviceWorkFlowItem.ExceptionRequests.ToList();
				if (!exceptionRequests.Any())
				{
					return;
				}
				var exception = exceptionRequests.Count == 1
					? exceptionRequests.FirstOrDefault().Exception
					: new AggregateException(exceptionRequests.Select(it => it.Exception));
				throw new ConnectionRequestFailedException(exceptionRequests.Select(it => it.Request).ToList(), exception, "Direct connection failed");
			}
			catch (ConnectionRequestFailedException e)
			{
				// This clause comes first so the exception built above is not rewrapped by the
				// general clause, which would report every request as failed.
				LogError(e, "Connect error: {0}", e.Message);
				throw;
			}
			catch (Exception e)
			{
				LogError(e, "Connect error: {0}", e.Message);
				var exceptionRequests = bleDirectConnectDeviceWorkFlowItem.ExceptionRequests;

				// When the sequence itself threw and some requests had already failed, all
				// requests are reported. Otherwise the original exception propagates.
				if (exceptionRequests.Any())
				{
					throw new ConnectionRequestFailedException(requests, e, "Direct connection failed");
				}
				throw;
			}
		}

		/// <summary>
		/// Connect to the found devices and creates new instruments for the hearing aids found.
		/// </summary>
		/// <param name="timeout">Waiting time to get prepared and connected (the unit is millisecond.)</param>
		/// <param name="shouldCreatePrograms">
		/// Indicates whether standard hearing instrument programs should be created
		/// on start (external EXP devices should set this to false).
		/// </param>
		/// <param name="creator">
		/// The function to create hearing instrument instances. If CreatorMethod
		/// is provided in Options, it is ignored in this scenario
		/// </param>
		/// <param name="shouldLoadFittingBlockToRam"> Indicates whether the fitting block should be loaded to RAM. </param>
		/// <param name="shouldReceiveFittingBlock"> Indicates whether the fitting block should be read back after loading to RAM.
		/// If this value is <c>false</c> the HearingInstrument instance obtained will not reflect the updated values loaded to the device.</param>
		/// <remarks>
		/// If the number of nodes found during detection is not 2 (left/right) then the method will throw an
		/// <see cref="InvalidOperationException"/> exception.
		/// </remarks>
		public void Connect(
			TimeSpan timeout,
			bool shouldCreatePrograms = DefaultShouldCreatePrograms,
			Func<FittingNetworkNode, HearingInstrument> creator =
				DefaultCreatorFunc,
			bool shouldLoadFittingBlockToRam = DefaultShouldLoadFittingBlockToRam,
			bool shouldReceiveFittingBlock = DefaultShouldReceiveFittingBlock)
		{
			// Converted to milliseconds, and the cast drops fractions, so 1.9 ms becomes 1. Values
			// above int.MaxValue ms, about 24.8 days, are rejected. Zero selects the configured
			// connect timeout.
			var timeOut = timeout.TotalMilliseconds;

			if (timeOut < 0 || timeOut > int.MaxValue)
			{
				throw new ArgumentOutOfRangeException(nameof(timeout));
			}

			Connect(shouldCreatePrograms, (int) timeOut, creator, shouldLoadFittingBlockToRam, shouldReceiveFittingBlock);
		}

		/// <summary>
		/// Connect to the found devices and creates new instruments for the hearing aids found.
		/// </summary>
		/// <param name="shouldCreatePrograms">
		/// Indicates whether standard hearing instrument programs should be created
		/// on start (set this to false when using EXP Devices).
		/// </param>
		/// <param name="timeOut">Waiting time to get prepared and connected (the unit is millisecond)</param>
		/// <param name="creator">
		/// The function to create hearing instrument instances. If CreatorMethod
		/// is provided in Options, it is ignored in this scenario
		/// </param>
		/// <param name="shouldLoadFittingBlockToRam"> Indicates whether the fitting block should be loaded to RAM. </param>
		/// <param name="shouldReceiveFittingBlock"> Indicates whether the fitting block should be read back after loading to RAM.
		/// If this value is <c>false</c> the HearingInstrument instance obtained will not reflect the updated values loaded to the device.</param>
		/// <remarks>
		/// If the number of nodes found during detection is not 2 (left/right) then the method will throw an
		/// <see cref="InvalidOperationException"/> exception.
		/// </remarks>
		public void Connect(
			bool shouldCreatePrograms = DefaultShouldCreatePrograms,
			int timeOut = 0,
			Func<FittingNetworkNode, HearingInstrument> creator =
				DefaultCreatorFunc,
			bool shouldLoadFittingBlockToRam = DefaultShouldLoadFittingBlockToRam,
			bool shouldReceiveFittingBlock = DefaultShouldReceiveFittingBlock)
		{
			if (timeOut < 0)
			{
				throw new ArgumentOutOfRangeException(nameof(timeOut));
			}

			// Only non-default arguments are written into Options: true for shouldCreatePrograms,
			// a non-null creator, and false for the two fitting-block flags. Passing the defaults
			// keeps values set earlier on Options. The six-argument overload below writes all of
			// them.
			if (shouldCreatePrograms)
			{
				Options.ShouldCreatePrograms = shouldCreatePrograms;
			}

			if (creator != null)
			{
				Options.CreatorMethod = creator;
			}

			if (shouldLoadFittingBlockToRam == false)
			{
				Options.ShouldLoadFittingBlockToRam = shouldLoadFittingBlockToRam;
			}

			if (shouldReceiveFittingBlock == false)
			{
				Options.ShouldReceiveFittingBlock = shouldReceiveFittingBlock;
			}

			ExecuteConnect(timeOut);
		}

		/// <summary>
		/// This overload for Connect exposes all available parameters used by RATAPP to connect Hearing Instruments
		/// and it will set all passed parameters on <see cref="FittingSession.Options"/> as is, ignoring what
		/// might be already set on <see cref="FittingSession.Options"/>.
		/// </summary>
		/// <param name="shouldCreatePrograms">
		/// Indicates whether standard hearing instrument programs should be created
		/// on start (set this to false when using EXP Devices).
		/// </param>
		/// <param name="shouldReadPrograms">
		/// Indicates wheter or not to read the programs.
		/// </param>
		/// <param name="timeOut">Waiting time to get prepared and connected (the unit is millisecond)</param>
		/// <param name="creator">The function to create the Hearing Instrument instances.</param>
		/// <param name="shouldLoadFittingBlockToRam"> Indicates whether the fitting block should be loaded to RAM. </param>
		/// <param name="shouldReceiveFittingBlock"> Indicates whether the fitting block should be read back after loading to RAM.
		/// If this value is <c>false</c> the HearingInstrument instance obtained will not reflect the updated values loaded to the device.</param>
		public void Connect(bool shouldCreatePrograms, bool shouldReadPrograms, int timeOut, Func<FittingNetworkNode, HearingInstrument> creator, bool shouldLoadFittingBlockToRam, bool shouldReceiveFittingBlock)
		{
			if (timeOut < 0)
			{
				throw new ArgumentOutOfRangeException(nameof(timeOut));
			}

			// Unlike the overload above, every value is written as given, so a null creator clears
			// Options.CreatorMethod.
			Options.ShouldCreatePrograms = shouldCreatePrograms;
			Options.CreatorMethod = creator;
			Options.ShouldLoadFittingBlockToRam = shouldLoadFittingBlockToRam;
			Options.ShouldReceiveFittingBlock = shouldReceiveFittingBlock;
			Options.ShouldReadPrograms = shouldReadPrograms;

			ExecuteConnect(timeOut);
		}

		/// <exception cref="ConnectionException"> <idoc:token ref="T:Exception.cref"/> If something wrong happens</exception>
		private void ExecuteConnect(int timeOut)
		{
			if (Logger.IsDebugEnabled)
			{
				Logger.Debug($"[FittingSession] ExecuteConnect: timeout={timeOut}, LeftNode=[{LeftNode}], RightNode=[{RightNode}], Options={Options}");
			}

			// Runs outside the try below, so its exceptions reach the caller as they are rather
			// than wrapped in ConnectionException.
			ValidateConnectOptions();

			try
			{
				// Check must be earliest in the function, because Connect is used to open/record the session.
				// This function can be used to verify, if trying to connect requires settings transfer.
				// However, even though we probably still only will return FittingSessionExceptions.ConnectionException it should
				// no longer re-assign the IsSettingsTransferRequired.
				CheckIsSettingsTransferRequired();

				PreConnectCleanupStates();
				List<WorkFlowItem> workFlowItems = WorkFlowItem.CreateWorkFlowItemSequence(this, WorkFlowItemType.Connection).ToList();
				// Zero selects the configured connect timeout; any other value is used as
				// milliseconds.
				var maxAttempts = timeOut == 0 ? ConnectMaxParallelExecutionTimeValue : TimeSpan.FromMilliseconds(timeOut);
				ExecuteCustomSequence(workFlowItems, maxAttempts);
			}
			catch (AggregateException ae)
			{
				LogError(ae, "Connect error: {0}", ae.Message);
				// Any failure while a node needs a settings transfer is reported with the
				// SettingsTransferRequired code. That includes the refusal from
				// CheckIsSettingsTransferRequired.
				if (IsSettingsTransferRequired)
				{
					throw new ConnectionException(ae.Message, Side.Both, ConnectErrorCode.SettingsTransferRequired, ae);
				}

				throw new ConnectionException(ae, Side.Both);
			}
			catch (Exception ex)
			{
				LogError(ex, "Connect error: {0}", ex.Message);
				if (IsSettingsTransferRequired)
				{
					throw new ConnectionException(ex.Message, Side.Both, ConnectErrorCode.SettingsTransferRequired, ex);
				}

				throw new ConnectionException(ex, Side.Both);
			}
			finally
			{
				if (Logger.IsTraceEnabled)
				{
					Logger.Trace($"[FittingSession] ExecuteConnect completed");
				}
			}
		}

		#endregion Connect

		#region Disconnect

		/// <summary>
		/// Disconnects the hearingInstrument and <paramref name="side"/>.
		/// </summary>
		/// <param name="side"> Left, Right or both sides</param>
		/// <param name="clearSession">If set to <c>true</c>, the session is nulled</param>
		/// <exception cref="DisconnectException"> <idoc:token ref="T:Exception.cref"/> If hearingInstrument was not connected
		/// or something wrong happens</exception>
		public void Disconnect(Side side = Side.Both, bool clearSession = false)
		{
			try
			{
				// Each early return makes the call a no-op: there is no device, no node at all, or
				// no node on the named side. Side.Both with only one node proceeds, and
				// DisconnectNode skips the null one.
				if (CommunicationDevice == null)
				{
					return;
				}

				if (LeftNode == null && RightNode == null)
				{
					return;
				}

				if (LeftNode == null && side == Side.Left)
				{
					return;
				}

				if (RightNode == null && side == Side.Right)
				{
					return;
				}

				LogTrace("I FittingSession.Disconnect(side: {0}, clearSession: {1}):", side, clearSession);

				// Monitoring for the affected side is stopped first. StopMonitoring wraps any
				// failure in MonitoringException, which becomes StopMonitoringFailed below, and in
				// that case no node is disconnected.
				StopMonitoring(side);

				// Devices without BLE give null here, and DisconnectNode then only updates session
				// state.
				IBluetoothLowEnergyDevice device = CommunicationDevice as IBluetoothLowEnergyDevice;
				if (side == Side.Left || side == Side.Both)
				{
					DisconnectNode(LeftNode, device);
				}

				if (side == Side.Right || side == Side.Both)
				{
					DisconnectNode(RightNode, device);
				}

				if (clearSession)
				{
					// The monitor is cleared before the nodes so the LeftNode and RightNode
					// setters find no monitor to remove sides from.
					Monitor?.Dispose();
					Monitor = null;

					LeftNode = null;
					LeftInstrument = null;
					RightNode = null;
					RightInstrument = null;
				}
			}
			catch (MonitoringException me)
			{
				LogError(me, "Disconnect error: {0}", me.Message);
				throw new DisconnectException(me.Message, me.Side, DisconnectErrorCode.StopMonitoringFailed, me);
			}
			catch (Exception e)
			{
				LogError(e, "Disconnect error: {0}", e.Message);
				throw new DisconnectException("Disconnect failed", side, DisconnectErrorCode.DisconnectFailed, e);
			}
		}

		#endregion Disconnect

		#region Synchronize

		/// <summary>
		/// Synchronizes the <paramref name="synchronizationType"/> to both Hearing Instrument sides.
		/// Use<see cref="SynchronizationType.High"/> to synchronize from the left instrument to the right instrument.
		/// Use<see cref="SynchronizationType.Low"/> to synchronize from the right instrument to the left instrument.
		/// </summary>
		/// <param name="synchronizationType">Type of the synchronization.</param>
		/// <exception cref="OperationException"> <idoc:token ref="T:Exception.cref"/> If SettingsTransfer is required and
		/// not done yet.</exception>
		public void Synchronize(SynchronizationType synchronizationType)
		{
			// Refused with SettingsTransferRequiredException while either node needs a settings
			// transfer.
			VerifyIfSettingsTransferIsRequired();

			SynchronizationHelper.Synchronize(() =>
			{
				List<SynchronizationWorkFlowItem> synchronizationWorkFlowItems = WorkFlowItem.CreateWorkFlowItemSequence(this, WorkFlowItemType.Synchronization)
				                                                                              .OfType<SynchronizationWorkFlowItem>()
				                                                                              .ToList();
				foreach (var synchronizationWorkFlowItem in synchronizationWorkFlowItems)
				{
					synchronizationWorkFlowItem.SynchronizationType = synchronizationType;
				}

				ExecuteCustomSequence(synchronizationWorkFlowItems, SynchronizeMaxParallelExecutionTimeValue);
			}, LeftInstrument, RightInstrument);
		}

		/// <summary>
		/// Synchronizes both Hearing Instruments with the specified instrument program.
		/// </summary>
		/// <param name="options">The <see cref="StartProgramOptions" /></param>
		/// <param name="synchronizationType">Type of the synchronization.</param>
		/// <exception cref="OperationException"> <idoc:token ref="T:Exception.cref"/> If SettingsTransfer is required and
		/// not done yet.</exception>
		/// <exception cref="ArgumentNullException">options is null.</exception>
		public void Synchronize(StartProgramOptions options, SynchronizationType synchronizationType)
		{
			VerifyIfSettingsTransferIsRequired();

			ThrowIfDisposed();

			if (options == null)
			{
				throw new ArgumentNullException(nameof(options));
			}

			SynchronizationHelper.Synchronize(() =>
			{
				List<SynchronizationWorkFlowItem> synchronizationWorkFlowItems = CreateProgramSequence(options, WorkFlowItemType.Synchronization)
				                                                                                        .OfType<SynchronizationWorkFlowItem>()
				                                                                                        .ToList();
				foreach (var synchronizationWorkFlowItem in synchronizationWorkFlowItems)
				{
					synchronizationWorkFlowItem.SynchronizationType = synchronizationType;
					synchronizationWorkFlowItem.ProgramOptions = options;
				}

				// This overload uses the final-programming time limit, not the synchronize one.
				ExecuteCustomSequence(synchronizationWorkFlowItems, FinalProgrammingMaxParallelExecutionTimeValue);
			}, LeftInstrument, RightInstrument);
		}

		#endregion

		#region FinalProgramming

		/// <summary>
		/// Performs the final programming sequence to activate settings in the Hearing Instrument and make it ready for use.
		/// </summary>
		/// <exception cref="FinalProgrammingException">Error happens while doing the Final programming.</exception>
		public void FinalProgramming()
		{
			FinalProgramming(new FittingSessionFinalProgrammingOptions(Side.Both));
		}

		/// <summary>
		/// Performs the final programming sequence to activate settings in the Hearing Instrument and make it ready for use.
		/// </summary>
		/// <param name= "options" > FinalProgramming options </param>
		/// <exception cref="FinalProgrammingException">Error happens while doing the Final programming.</exception>
		internal void FinalProgramming(FittingSessionFinalProgrammingOptions options)
		{
			if (LeftInstrument == null && RightInstrument == null)
			{
				throw new ArgumentException(Resources.AtLeastOneHIMustBeConnected);
			}

			ThrowIfDisposed();

			try
			{
				List<WorkFlowItem> workFlowItems = WorkFlowItem.CreateWorkFlowItemSequence(this, WorkFlowItemType.FinalProgramming).ToList();
				// Every final-programming item in the sequence gets the same options object,
				// including its side.
				workFlowItems.OfType<FinalProgrammingWorkFlowItem>().ToList().ForEach(item => item.Options = options);

				ExecuteCustomSequence(workFlowItems, FinalProgrammingMaxParallelExecutionTimeValue);
			}
			catch (Product.FittingSessionExceptions.FinalProgrammingException fpe)
			{
				// Exceptions that are already FinalProgrammingException are logged and rethrown.
				// The other clauses wrap by kind, using the side from options and a WorkflowBusy
				// or UnexpectedError code.
				Logger.Error(fpe, "FinalProgrammingException : " + fpe.Message);
				throw;
			}
			catch (AggregateException ae)
			{
				Logger.Error(ae, "AggregateException : " + ae.Message);
				throw new Product.FittingSessionExceptions.FinalProgrammingException(ae, options.Side);
			}
			catch (WorkFlowBusyException wfe)
			{
				Logger.Error(wfe, "WorkFlowBusyException : " + wfe.Message);
				throw new Product.FittingSessionExceptions.FinalProgrammingException("WorkFlowBusyException", options.Side, Product.FittingSessionExceptions.FinalProgrammingErrorCode.WorkflowBusy, wfe);
			}
			catch (Exception e)
			{
				Logger.Error(e, "Unknown error occurs : " + e.Message);
				throw new Product.FittingSessionExceptions.FinalProgrammingException("UnKnown error occurs in FinalProgramming", options.Side, Product.FittingSessionExceptions.FinalProgrammingErrorCode.UnexpectedError, e);
			}
		}

		#endregion FinalProgramming

		#region WriteImage

		/// <summary>
		/// Writes the images to HWI. <br/>
		/// Note: This assumes that WiMAX has already been established ,
		/// and that HWI is in a state where HAMP Download Mode can be started.
		/// </summary>
		/// <param name="writeImagePackageConfigurations">One or more package configurations.</param>
		/// <exception cref="WriteImageException"> <idoc:token ref="T:Exception.cref"/> If communicationDevice is
		/// not set.</exception>
		public void WriteImage(params WriteImagePackageConfiguration[] writeImagePackageConfigurations)
		{
			ThrowIfNoCommunicationDevice();

			ThrowIfDisposed();

			if (LeftInstrument == null && RightInstrument == null)
			{
				throw new InvalidOperationException(Resources.AtLeastOneHIMustBeConnected);
			}
			// All() is true for an empty array, so an empty argument is rejected here as well as
			// one holding only nulls.
			if (writeImagePackageConfigurations == null || writeImagePackageConfigurations.All(c => c == null))
			{
				throw new ArgumentNullException(nameof(writeImagePackageConfigurations) + " is null or empty!");
			}
			// Each configuration targets exactly one side, and each side at most once, so there
			// are at most two configurations.
			if (writeImagePackageConfigurations.Any(x => x.Side == Side.Both))
			{
				throw new InvalidOperationException("Side needs to be either left or right");
			}
			if (writeImagePackageConfigurations.Count(x => x.Side == Side.Right) > 1)
			{
				throw new InvalidOperationException("Cannot write to side right twice");
			}
			if (writeImagePackageConfigurations.Count(x => x.Side == Side.Left) > 1)
			{
				throw new InvalidOperationException("Cannot write to side left twice");
			}

			// Side reported for a busy workflow: Both for two configurations, otherwise the single
			// configuration's side. Example: one Right configuration gives Right.
			var side = writeImagePackageConfigurations.Length == 2
				? Side.Both
				: writeImagePackageConfigurations.First().Side;

			try
			{
				try
				{
					var workFlowItems = WorkFlowItem.CreateWorkFlowItemSequence(this, WorkFlowItemType.WriteImage)
					                                .ToList()
					                                .OfType<WriteImageWorkFlowItem>().ToList();
					foreach (var workFlowItem in workFlowItems)
					{
						workFlowItem.Images = writeImagePackageConfigurations;
					}

					ExecuteCustomSequence(workFlowItems, WriteImageMaxParallelExecutionTimeValue);
				}
				catch (AggregateException ae)
				{
					// For aggregated failures the side is merged from all configurations instead.
					throw new WriteImageException(ae, writeImagePackageConfigurations.Select(it => it.Side).MergeSides());
				}
				catch (WorkFlowBusyException wfe)
				{
					throw new WriteImageException("WorkFlowBusyException occurred in during write image", side, errorCode: WriteImageErrorCode.WorkflowBusy, innerException: wfe);
				}
			}
			catch (Exception e)
			{
				// Every exception, including the WriteImageExceptions built above, is logged here
				// and rethrown unchanged.
				Logger.Error(e, "Error while executing WriteImage: " + e.Message);
				throw;
			}
		}

		/// <summary>
		/// Writes the images to HWI passed as a package <br/>
		/// Note: This assumes that WiMAX has already been established ,
		/// and that HWI is in a state where HAMP Download Mode can be started.
		/// </summary>
		/// <param name="package">package to load to hearing instrument</param>
		/// <exception cref="WriteImageException"> <idoc:token ref="T:Exception.cref"/> If communicationDevice is
		/// not set.</exception>
		public void WriteImage(DeviceUpdatePackage package)
		{
			// Boots into BootType.Normal after writing.
			WriteImage(package, BootType.Normal);
		}

		/// <summary>
		/// Writes the images to HWI passed as a package with specified bootMode <br/>
		/// Note: This assumes that WiMAX has already been established ,
		/// and that HWI is in a state where HAMP Download Mode can be started.
		/// </summary>
		/// <param name="package">package to load to hearing instrument</param>
		/// <param name="mode">Next boot mode</param>
		/// <exception cref="ArgumentNullException"> <idoc:token ref="T:Exception.cref"/> If package is
		/// not set.</exception>
		/// <exception cref="WriteImageException"> <idoc:token ref="T:Exception.cref"/> If communicationDevice is
		/// not set.</exception>
		public void WriteImage(DeviceUpdatePackage package, BootType mode)
		{
			if (package == null)
			{
				throw new ArgumentNullException(nameof(package));
			}

			// One configuration per present instrument, both sharing the package and the boot
			// mode. With no instrument the array is empty, and the called overload rejects the
			// call for having no instrument.
			List<WriteImagePackageConfiguration> configurations = new List<WriteImagePackageConfiguration>();
			if (LeftInstrument != null)
			{
				configurations.Add(new WriteImagePackageConfiguration(Side.Left, package, mode));
			}

			if (RightInstrument != null)
			{
				configurations.Add(new WriteImagePackageConfiguration(Side.Right, package, mode));
			}

			WriteImage(configurations.ToArray());
		}

		/// <summary>
		/// Writes to BLE Accessory
		/// </summary>
		/// <param name="node">The BLE accessory FittingNetworkNode</param>
		/// <param name="accessoryUpdatePackage">The SRAP AccessoryUpdatePackage</param>
		/// <exception cref="ArgumentNullException"><paramref name="node"/> is null</exception>
		/// <exception cref="InvalidOperationException"><paramref name="node"/> is not a BLE accessory</exception>
		public void WriteImage(FittingNetworkNode node, AccessoryUpdatePackage accessoryUpdatePackage)
		{
			ThrowIfNoCommunicationDevice();
			CheckNodeConnectionState(node);

			if (accessoryUpdatePackage == null)
			{
				throw new ArgumentNullException(nameof(accessoryUpdatePackage));
			}

			// The package is checked against the node's identifier before anything is written.
			CheckPackageValidForBleIdentifier(accessoryUpdatePackage, node.BleIdentifier);

			// Captured before the update so the version seen after re-detection can be compared
			// with it.
			Version oldVersion = node.BleIdentifier.CreateVersion();

			// The session value is restored in the finally block whatever the update or the
			// re-detect does to it.
			var initialExactDetect = Options.ExactDetect;

			// Attempt count for the re-detect after the update, 6 unless configured. The total
			// re-detect duration, 3 minutes unless configured, is read in the static constructor.
			int multiDetectMaxAttempts = RatatoskConfiguration.TryGetSetting("CyveZo.Ratatosk.Product", "AccessoryMultiDetectCount", 6);

			try
			{
				// Limit WorkFlow sequence to deal with no other nodes
				var sequence = WorkFlowItem.CreateWorkFlowItemSequence(this, WorkFlowItemType.WriteImageAccessory).ToList();
				sequence.OfType<AccessoryFirmwareUpdateWorkflowItem>().ToList()
				    .ForEach(item =>
				    {
					    // Spanning the whole workflow we act as a target for 100% of progress
					    item.ProgressEndPercentage = 100;
					    item.UpdatePackage = accessoryUpdatePackage;
					    item.Node = node;
						// Used for AX.007.x.x accessories
						item.UpdaterProtocol = AccessoryUpdateProtocol;
				    });
				ExecuteCustomSequence(sequence, WriteImageMaxParallelExecutionTimeValue);

				// Reset session state as stored node becomes invalid after reboot ad new detection required
				var newNodes = InternalDetect(new FittingSessionDetectionOptions()
				    .WithExactDetect(true)
				    .WithNodesToLookFor(node)
				    .WithDuration(_accessoryFirmwareUpdateReDetectTimeout)
				    .WithDetectionBleOnly()
				    .WithDeviceDetectionType(DetectionDeviceType.Accessory)
				    .WithMultiDetect_FromTotalDetectDuration(_accessoryFirmwareUpdateReDetectTimeout, multiDetectMaxAttempts));
				// Re-detection looks only for this serial number, over BLE only. If it throws, the
				// catch-all below reports the failure as UnknownError; this check covers a run
				// that returns without the node.
				if (newNodes.Where(n => n.SerialNumber == node.SerialNumber).ToList().Count == 0)
				{
					Logger.Error("Unable to detect BLE Accessory after firmware upgrade.");
					throw new WriteImageException("Unable to detect BLE Accessory after firmware upgrade.", Side.None, WriteImageErrorCode.UnableToFindRepaired);
				}
				else if (oldVersion == node.BleIdentifier.CreateVersion())
				{
					// The version is re-read from the node instance passed in, so this comparison
					// sees the new firmware only if re-detection refreshed that instance. Version
					// compares by value.
					Logger.Error("Unexpected BLE Accessory firmware version detected after upgrade. Accessory detected with pre-upgrade version.");
					throw new WriteImageException("Unexpected BLE Accessory firmware version detected after upgrade. Accessory detected with pre-upgrade version.", Side.None, WriteImageErrorCode.Unknown);
				}
			}
			catch (WriteImageException)
			{
				// Without this WriteImageExceptions would end up in the below catch-all statement
				throw;
			}
			catch (AggregateException ae)
			{
				Logger.Error(ae, "Error while executing BLE Accessory Write-Image: " + ae.Message);
				throw new WriteImageException(ae, Side.None);
			}
			catch (WorkFlowBusyException wfe)
			{
				Logger.Error(wfe, "Workflow error while executing BLE Accessory Write-Image: " + wfe.Message);
				throw new WriteImageException("WorkFlowBusyException occurred in during BLE Accessory Write-Image", Side.None, errorCode: WriteImageErrorCode.WorkflowBusy, innerException: wfe);
			}
			catch (Exception e)
			{
				Logger.Error(e, "General error while executing BLE Accessory Write-Image: " + e.Message);
				throw new WriteImageException("Error updating BLE Accessory", Side.None, WriteImageErrorCode.Unknown, e);
			}
			finally
			{
				Options.ExactDetect = initialExactDetect;
			}
		}

		private static void CheckNodeConnectionState(FittingNetworkNode nodeToUse)
		{
			// Requirements for an accessory update: a BLE node of type Accessory, with Side.None,
			// and not currently connected.
			FittingNetworkNodeExtensions.MusBeBleNodeOrThrow(nodeToUse);

			if (nodeToUse == null)
			{
				throw new ArgumentNullException("node");
			}

			if (nodeToUse.NodeType != FittingNetworkNodeType.Accessory)
			{
				throw new InvalidOperationException("Not a BLE Accessory");
			}

			if (nodeToUse.Side != Side.None)
			{
				throw new InvalidOperationException("BLE Accessory must have side set to None");
			}

			if (nodeToUse.IsConnected)
			{
				throw new InvalidOperationException("BLE Accessory node is already connected");
			}
		}

		private void CheckPackageValidForBleIdentifier(
			AccessoryUpdatePackage accessoryUpdatePackageToUse,
			CyveZo.XPlatform.BleIdentifier.BleIdentifier bleIdentifier)
		{
			// Only FirmwareVersionNotHighEnough can be bypassed, through
			// BypassWriteImagePreconditionVersionCheck. Algo package and hardware platform
			// mismatches fail here with IncompatibleFile.
			AccessoryUpdatePackageValidationResult updatePackageValidationResult = accessoryUpdatePackageToUse.CheckIfPackageIsValidUpdateForDevice(bleIdentifier);

			switch (updatePackageValidationResult)
			{
				case AccessoryUpdatePackageValidationResult.ValidUpdate:
					break;

				case AccessoryUpdatePackageValidationResult.IncompatibleAlgoPackage:
					var algoPackageException =
						new WriteImageException(message: $"Incompatible AlgoPackage. Cannot update a {bleIdentifier.AlgoPackage} device with a {accessoryUpdatePackageToUse.AlgoPackage} accessory update package. AlgoPackage must be identical.",
							side: Side.None, errorCode: WriteImageErrorCode.IncompatibleFile);
					Logger.Error(algoPackageException);
					throw algoPackageException;

				case AccessoryUpdatePackageValidationResult.IncompatibleHardwarePlatform:
					var hardwarePlatformException =
						new WriteImageException(message: $"Incompatible HardwarePlatform. Cannot update a {bleIdentifier.HWPlatform} device with a {accessoryUpdatePackageToUse.HardwarePlatform} accessory update package. HardwarePlatform must be identical.",
							side: Side.None, errorCode: WriteImageErrorCode.IncompatibleFile);
					Logger.Error(hardwarePlatformException);
					throw hardwarePlatformException;

				case AccessoryUpdatePackageValidationResult.OlderOrEqualVersion:
					if (BypassWriteImagePreconditionVersionCheck)
					{
						Logger.Info("WriteImage: Firmware it too old but pre-condition version check has been disabled");
						break;
					}

					var invalidVersionException =
						new WriteImageException($"Invalid Version. Cannot update version {bleIdentifier.VersionTdiMajor}.{bleIdentifier.VersionTdiMinor}.{bleIdentifier.VersionCdi}.{bleIdentifier.VersionFdi} to {accessoryUpdatePackageToUse.Version}. Accessory Update Package version must be higher than that of the device.",
							Side.None, WriteImageErrorCode.FirmwareNewerThanFilesToLoad);
					Logger.Error(invalidVersionException);
					throw invalidVersionException;
			}
		}
#endregion

		#region TransferSettings

		/// <summary>
		/// Gets the required side for SettingsTransfer.
		/// </summary>
		/// <returns>The side that requires SettingsTransfer.</returns>
		public Side GetSettingsTransferRequiredSide()
		{
			// Returns Both only when both nodes need a transfer; otherwise it returns the single
			// side that does. Throws when neither does, so check IsSettingsTransferRequired first.
			if (RightNode?.IsSettingsTransferRequired ?? false)
			{
				if (LeftNode?.IsSettingsTransferRequired ?? false)
				{
					return Side.Both;
				}
			}
			if (LeftNode?.IsSettingsTransferRequired ?? false)
			{
				return Side.Left;
			}

			if (RightNode?.IsSettingsTransferRequired ?? false)
			{
				return Side.Right;
			}

			throw new InvalidOperationException($"{nameof(GetSettingsTransferRequiredSide)} is called without any need for SettingsTransfer");
		}

		/// <summary>
		/// Sets settings from vendor specification file into running instruments.
		/// </summary>
		/// <param name="options"><see cref="FittingSessionTransferSettingsOptions"/>.</param>
		/// <returns><c>true</c> for success, <c>false</c> for failure</returns>
		public bool TransferSettings(FittingSessionTransferSettingsOptions options)
		{
			if (options == null)
			{
				throw new ArgumentNullException(nameof(options));
			}

			ThrowIfNoCommunicationDevice();

			if (options.DeviceNameToXdiNameMappingFunction == null)
			{
				throw new InvalidOperationException($"{nameof(FittingSessionTransferSettingsOptions)} does not contain valid {nameof(FittingSessionTransferSettingsOptions.DeviceNameToXdiNameMappingFunction)}");
			}

			// Each requested side must have a node, and a node that needs a transfer must be
			// disconnected first.
			if (options.Side == Side.Both && LeftNode == null && RightNode == null)
			{
				throw new InvalidOperationException($"Cannot do SettingsTransfer for Side.Both without assigned either LeftNode or RightNode");
			}

			if (options.Side == Side.Left && LeftNode == null)
			{
				throw new InvalidOperationException($"Cannot do SettingsTransfer on LeftNode when no FittingNetworkNode is assigned");
			}
			if (options.Side == Side.Right && RightNode == null)
			{
				throw new InvalidOperationException($"Cannot do SettingsTransfer on RightNode when no FittingNetworkNode is assigned");
			}

			if ((options.Side.IncludesSide(Side.Left)) && LeftNode != null && LeftNode.IsSettingsTransferRequired && LeftNode.IsConnected)
			{
				throw new InvalidOperationException($"Cannot do SettingsTransfer with connected left node. Disconnect left node before calling {nameof(TransferSettings)}.");
			}
			if ((options.Side.IncludesSide(Side.Right)) && RightNode != null && RightNode.IsSettingsTransferRequired && RightNode.IsConnected)
			{
				throw new InvalidOperationException($"Cannot do SettingsTransfer with connected right node. Disconnect right node before calling {nameof(TransferSettings)}.");
			}

			// Captured before the transfer so the finally block can return sides that were not
			// connected now to the disconnected state.
			bool leftDisconnected = LeftNode == null || LeftNode.IsConnected == false;
			bool rightDisconnected = RightNode == null || RightNode.IsConnected == false;

			// Without ForceSettingsTransfer, a call for sides that need no transfer returns false
			// and does nothing.
			if (options.ForceSettingsTransfer == false)
			{
				if ((options.Side == Side.Both && IsSettingsTransferRequired == false)
				    || ((options.Side == Side.Left && LeftNode != null && LeftNode.IsSettingsTransferRequired == false)
				        || (options.Side == Side.Right && RightNode != null && RightNode.IsSettingsTransferRequired == false)))
				{
					Logger.Debug($"Skipping {nameof(TransferSettings)}. Nodes do not require SettingsTransfer");
					return false;
				}
			}

			// Side.Both is narrowed to the one side that needs the transfer and has a node.
			// Example: the left side needs a transfer and the right does not, so Right is removed
			// and the transfer runs on Left. If zero or two sides remain, Both is kept.
			Side transferSide = options.Side;
			if (transferSide == Side.Both)
			{
				List<Side> sides = new List<Side>(SideConstants.LeftAndRightSidesAsEnumerable);
				// At most one side is removed by this step; the right side is considered only when
				// the left was not removed.
				if ((options.Side.IncludesSide(Side.Left)) && LeftNode != null && LeftNode.IsSettingsTransferRequired == false)
				{
					sides.Remove(Side.Left);
				}
				else if ((options.Side.IncludesSide(Side.Right)) && RightNode != null && RightNode.IsSettingsTransferRequired == false)
				{
					sides.Remove(Side.Right);
				}
				if (sides.Contains(Side.Right) && RightNode == null)
				{
					sides.Remove(Side.Right);
				}
				if (sides.Contains(Side.Left) && LeftNode == null)
				{
					sides.Remove(Side.Left);
				}

				if (sides.Count == 1)
				{
					transferSide = sides.First();
				}
			}

			// A copy carrying the narrowed side. The caller's options object is left unchanged,
			// and the transfer, boot and final-programming items below all use this side.
			var clonedOptions = new FittingSessionTransferSettingsOptions(transferSide,
			                                                              options.DeviceNameToXdiNameMappingFunction,
			                                                              options.ForceSettingsTransfer);

			ThrowIfDisposed();

			// Held so the finally block can put back the instruments the session had before the
			// sequence ran, whatever the sequence assigns to LeftInstrument or RightInstrument in
			// the meantime.
			var hearingInstrumentLeft = LeftInstrument;
			var hearingInstrumentRight = RightInstrument;

			try
			{
				List<WorkFlowItem> workFlowItems = WorkFlowItem.CreateWorkFlowItemSequence(this, WorkFlowItemType.SettingsTransfer).ToList();
				workFlowItems.OfType<TransferSettingsWorkFlowItem>()
				             .ToList()
				             .ForEach(item => item.Options = clonedOptions);
				// Boot items are set to restart, and final-programming items get the same narrowed
				// side.
				workFlowItems.OfType<BootDeviceWorkFlowItem>()
				             .ToList()
				             .ForEach(item => item.Options = new FittingSessionBootDeviceOptions(clonedOptions.Side, BootType.Normal));
				workFlowItems.OfType<FinalProgrammingWorkFlowItem>()
				             .ToList()
				             .ForEach(item => item.Options = new FittingSessionFinalProgrammingOptions(clonedOptions.Side));
				ExecuteCustomSequence(workFlowItems, SettingsTransferMaxParallelExecutionTimeValue);
			}
			catch (TransferSettingsException tse)
			{
				LogError(tse, "TransferSettingsException : " + tse.Message);
				throw;
			}
			catch (AggregateException ae)
			{
				LogError(ae, "AggregateException : " + ae.Message);
				// Errors report the side from the caller's options, not the narrowed side.
				throw new TransferSettingsException(ae, options.Side);
			}
			catch (WorkFlowBusyException wfe)
			{
				LogError(wfe, "WorkFlowBusyException : " + wfe.Message);
				throw new TransferSettingsException("WorkFlowBusyException", options.Side, TransferSettingsErrorCode.MultipleErrors, wfe);
			}
			catch (Exception e)
			{
				var errorString = "Unknown error : " + e.Message;
				Logger.Error(e, errorString);
				throw new TransferSettingsException(errorString, options.Side, TransferSettingsErrorCode.Unknown, e);
			}
			finally
			{
				// Errors from these quiet disconnects are swallowed so they cannot replace an
				// exception already thrown by the transfer, which an exception escaping a finally
				// block would do.
				if (leftDisconnected)
				{
					// make a "quiet disconnect"
					try
					{
						Disconnect(Side.Left, false);
					}
					catch
					{
						// Don't worry about it.
					}
				}
				if (rightDisconnected)
				{
					// make a "quiet disconnect"
					try
					{
						Disconnect(Side.Right, false);
					}
					catch
					{
						// Don't worry about it.
					}
				}
				// Restore hearing instruments
				LeftInstrument = hearingInstrumentLeft;
				RightInstrument = hearingInstrumentRight;
			}

			return true;
		}

		#endregion

		#region Reconfigure

		/// <summary>
		/// Reconfigure the devices according to the specified reconfiguration values.
		/// </summary>
		/// <param name="reconfiguration">The reconfiguration that should be executed.</param>
		/// <param name="side">Specify the side of the product to reconfigure.</param>
		/// <exception cref="ArgumentNullException"><paramref name="reconfiguration"/> is null</exception>
		public void Reconfigure(ReconfigurationValues reconfiguration, Side side = Side.Both)
		{
			if (reconfiguration == null)
			{
				throw new ArgumentNullException(nameof(reconfiguration));
			}

			if (LeftInstrument == null && RightInstrument == null)
			{
				throw new ArgumentException(Resources.AtLeastOneHIMustBeConnected);
			}

			ThrowIfDisposed();

			List<WorkFlowItem> workFlowItems = WorkFlowItem.CreateWorkFlowItemSequence(this, WorkFlowItemType.Reconfigure).ToList();
			foreach (var item in workFlowItems.OfType<ReconfigurationWorkFlowItem>().ToList())
			{
				item.ReconfigurationValues = reconfiguration;
				item.Side = side;
			}

			ExecuteCustomSequence(workFlowItems, SynchronizeMaxParallelExecutionTime);
		}

		#endregion Reconfigure

		#region Accessories

		/// <summary>
		/// Pairs and retrieves accessory information from the Hearing Instruments.
		/// </summary>
		/// <param name="options">The pair accessories options.</param>
		/// <returns>A collection of accessories.</returns>
		/// <exception cref="ArgumentException">Both LeftInstrument and RightInstrument are null.</exception>
		public IEnumerable<Accessory> PairAccessories(PairAccessoriesOptions options)
		{
			if (LeftInstrument == null && RightInstrument == null)
			{
				throw new ArgumentException(Resources.AtLeastOneHIMustBeConnected);
			}

			if (options == null)
			{
				throw new ArgumentNullException(nameof(options));
			}

			ThrowIfDisposed();

			List<Accessory> accessories = new List<Accessory>();

			// Monitoring is paused for the pairing and resumed in the finally block, even when
			// pairing fails.
			var (wasMonitoringActive, currentActiveSide) = PauseMonitoring();

			try
			{
				using (WorkFlowSequence sequence = CreateWorkFlowSequence())
				{
					HookupSequence(sequence);
					List<WorkFlowItem> workFlowItems = WorkFlowItem.CreateWorkFlowItemSequence(this, WorkFlowItemType.AccessoryPairing).ToList();
					AccessoryPairingWorkFlowItem pairingWorkFlowItem = workFlowItems.OfType<AccessoryPairingWorkFlowItem>().FirstOrDefault();
					if (pairingWorkFlowItem == null)
					{
						throw new ArgumentException("Accessory pairing is not supported for this communication device.");
					}

					pairingWorkFlowItem.Duration = options.Duration;
					pairingWorkFlowItem.AccessoryDiscoveredHandler = options.AccessoryDiscoveredCallback;
					pairingWorkFlowItem.PairingProtocol = options.Protocols;
					sequence.AddItems(workFlowItems);

					try
					{
						// options.Duration serves as both the pairing duration and the sequence
						// time limit.
						ExecuteWorkflow(sequence, options.Duration);
					}
					catch (Exception ex)
					{
						// Error side: Both when both instruments exist, otherwise the one that
						// does.
						Side side = Side.Both;
						if (LeftInstrument == null) side = Side.Right;
						if (RightInstrument == null) side = Side.Left;

						if (ex is AggregateException ae)
						{
							throw new Product.FittingSessionExceptions.AccessoryException(ae, side);
						}
						throw new Product.FittingSessionExceptions.AccessoryException(ex.Message, side, Product.FittingSessionExceptions.AccessoryErrorCode.Unknown, ex);
					}
					finally
					{
						// Detached in every case so the item keeps no reference to the caller's
						// callback after the run.
						pairingWorkFlowItem.AccessoryDiscoveredHandler = null;
					}

					accessories.AddRange(pairingWorkFlowItem.Accessories);
					UnHookSequence(sequence);
				}
			}
			catch (Exception e)
			{
				LogError(e, "PairAccessories error: {0}", e.Message);
				throw;
			}
			finally
			{
				ResumeMonitoring(wasMonitoringActive, currentActiveSide);
			}

			return accessories;
		}

		/// <summary>
		/// Pairs and retrieves accessory information from the Hearing Instruments.
		/// </summary>
		/// <param name="duration">The duration.</param>
		/// <param name="callback">Callback for each discovered accessory</param>
		/// <param name="cancellationCallback">Optional callback that should return false if the pairing should continue, when called the current list of paired accessories will be provided.</param>
		/// <returns>A collection of accessories.</returns>
		/// <exception cref="ArgumentException">Both LeftInstrument and RightInstrument are null.</exception>
		public IEnumerable<Accessory> PairAccessories(int duration = 60,
		                                              EventHandler<AccessoryDiscoveredEventArgs> callback = null,
		                                              Predicate<IEnumerable<Accessory>> cancellationCallback = null)
		{
			List<Accessory> accessories = new List<Accessory>();

			// Collects each accessory and forwards it to callback. The value handed back to the
			// pairing item is cancellationCallback's answer for a snapshot of all accessories so
			// far, or true when no cancellationCallback was given.
			bool Callback(Accessory acc)
			{
				accessories.Add(acc);
				callback?.Invoke(this, new AccessoryDiscoveredEventArgs(acc));

				return cancellationCallback?.Invoke(accessories.ToArray()) ?? true;
			}

			// duration is in seconds, and pairing uses the Proximity protocol only.
			var options = new PairAccessoriesOptions()
				.WithProtocols(Protocols.Proximity)
				.WithDuration(TimeSpan.FromSeconds(duration))
				.WithAccessoryDiscoveredCallback(Callback);

			return PairAccessories(options);
		}

		#endregion Accessories

		#region ExecuteCustomSequence

		/// <summary>
		/// Execute a <see cref="WorkFlowItem"/> that have no predefined
		/// <see cref="WorkFlowItemType"/>. i.e an <see cref="WorkFlowItemType.Unknown"/>
		/// </summary>
		/// <param name="workFlowItems">List of <see cref="WorkFlowItem"/>s to be executed sequentially.</param>
		/// <param name="timeOut">Time in milliseconds after which the workflow sequence will be aborted.</param>
		/// <exception cref="OperationException"> <idoc:token ref="T:Exception.cref"/> If something wrong happens</exception>
		public void ExecuteCustomSequence(IEnumerable<WorkFlowItem> workFlowItems, TimeSpan timeOut)
		{
			ExecuteCustomSequence(workFlowItems, timeOut, null);
		}

		/// <summary>
		/// Execute a <see cref="WorkFlowItem"/> that have no predefined
		/// <see cref="WorkFlowItemType"/>. i.e an <see cref="WorkFlowItemType.Unknown"/>
		/// </summary>
		/// <param name="workFlowItems">List of <see cref="WorkFlowItem"/>s to be executed sequentially.</param>
		/// <param name="timeOut">Time in milliseconds after which the workflow sequence will be aborted.</param>
		/// <param name="waitFinished">If set the Execute function will wait for the events to handlers to finish, but will throw if the events take longer than this</param>
		/// <exception cref="OperationException"> <idoc:token ref="T:Exception.cref"/> If something wrong happens</exception>
		public void ExecuteCustomSequence(IEnumerable<WorkFlowItem> workFlowItems, TimeSpan timeOut, TimeSpan? waitFinished)
		{
			// Monitoring is paused for the run and resumed in finally for the side that was active
			// before, even when the run throws.
			var (wasMonitoringActive, currentActiveSide) = PauseMonitoring();

			try
			{
				using (var sequence = CreateWorkFlowSequence())
				{
					HookupSequence(sequence);

					sequence.AddItems(workFlowItems);

					ExecuteWorkflow(sequence, timeOut);

					UnHookSequence(sequence);

					// Waits for event handlers only after the sequence has been unhooked from this
					// session.
					if (waitFinished != null)
					{
						sequence.WaitFinished(waitFinished.Value);
					}
				}
			}
			finally
			{
				ResumeMonitoring(wasMonitoringActive, currentActiveSide);
			}
		}

		private WorkFlowSequence CreateWorkFlowSequence()
		{
			// The sequence name is tied to the device id; with no device the name is null.
			return CommunicationDevice == null
				? new WorkFlowSequence(null)
				: new WorkFlowSequence("FittingSession_" + CommunicationDevice.CommunicationDeviceId.Name);
		}

		#endregion ExecuteCustomSequence

		#region Monitor

		/// <summary>
		/// Starts monitoring for <paramref name="side"/>.
		/// </summary>
		/// <param name="side"> Left, Right or both sides.</param>
		public void StartMonitoring(Side side = Side.Both)
		{
			lock (_monitorLock)
			{
				try
				{
					LogTrace("FittingSession is starting the monitoring");

					// Created on first start and reused afterwards. Disconnect with clearSession
					// disposes it and sets it to null.
					if (Monitor == null)
					{
						Monitor = new BackgroundMonitor(this, new RatatoskNodeMonitorFactory(), _externalNodeMonitorFactory);
					}

					Monitor.Start(side);

					// DoMonitoring turns on only once the monitor reports itself active.
					if (Monitor.IsActive)
					{
						Options.DoMonitoring = true;
					}
				}
				catch (MonitoringException)
				{
					throw;
				}
				catch (NotSupportedException nse)
				{
					LogError(nse, "StartMonitoring error: {0}", nse.Message);
					throw new MonitoringException(nse.Message, MonitorErrorCode.NotSupportedException, side, nse);
				}
				catch (Exception ex)
				{
					LogError(ex, "StartMonitoring error: {0}", ex.Message);
					throw new MonitoringException(ex.Message, MonitorErrorCode.Unknown, side, ex);
				}
			}
		}

		/// <summary>
		/// Stops monitoring for <paramref name="side"/>.
		/// </summary>
		/// <param name="side"> Left, Right or both sides.</param>
		public void StopMonitoring(Side side = Side.Both)
		{
			lock (_monitorLock)
			{
				try
				{
					LogTrace($"FittingSession is stopping the monitoring for side {side}");

					if (Options == null)
					{
						Options = new FittingSessionOptions();
					}

					Monitor?.Stop(side);

					// DoMonitoring turns off only when no monitor is active any more.
					if (Monitor == null || !Monitor.IsActive)
					{
						Options.DoMonitoring = false;
					}
				}
				catch (Exception ex)
				{
					LogError(ex, "StopMonitoring error: {0}", ex.Message);
					throw new MonitoringException("Failed to stop monitoring", MonitorErrorCode.Unknown, side, ex);
				}
			}
		}

		#endregion Monitor

		#region StartProgram / StopProgram

		/// <summary>
		/// Starts the current program <paramref name="options"/>.<see cref="StartProgramOptions.Side"/> hearing instrument with TDI number <paramref name="options"/>.<see cref="StartProgramOptions.PresetNumber"/>.
		/// </summary>
		/// <param name="options">The <see cref="StartProgramOptions" />.</param>
		/// <exception cref="OperationException"> <idoc:token ref="T:Exception.cref"/> If something wrong happens</exception>
		public void StartProgram(StartProgramOptions options)
		{
			if (LeftInstrument == null && RightInstrument == null)
			{
				throw new ArgumentException(Resources.AtLeastOneHIMustBeConnected);
			}

			if (options == null)
			{
				throw new ArgumentNullException(nameof(options));
			}

			ThrowIfDisposed();

			// A sound-processing program needs a preset number, either per side or common, or an
			// explicit program for at least one side.
			if (options.ProgramType == ProgramType.SoundProcessing)
			{
				if (!options.LeftPresetNumber.HasValue && !options.RightPresetNumber.HasValue && !options.PresetNumber.HasValue &&
				    options.LeftHearingInstrumentProgram == null && options.RightHearingInstrumentProgram == null)
                    throw new ArgumentException("Must specify a preset number for sound processing programs, unless programs are explicitly given.");
			}

			try
			{
				// A settings-transfer refusal is mapped to StartStopProgramException with its own
				// code.
				VerifyIfSettingsTransferIsRequired();
			}
			catch (SettingsTransferRequiredException ste)
			{
				LogError(ste, "StartProgram error: " + ste.Message);
				throw new StartStopProgramException("Program cannot be started because settings transfer is required.", options.Side, StartStopProgramErrorCode.SettingsTransferRequiredException, ste);
			}

			WorkFlowItem[] items = CreateProgramSequence(options, WorkFlowItemType.StartProgram).ToArray();
			foreach (ProgramActionWorkFlowItem item in items.OfType<ProgramActionWorkFlowItem>())
			{
				item.ProgramOptions = options;
			}

			try
			{
				ExecuteCustomSequence(items, StartProgramMaxParallelExecutionTimeValue);
			}
			catch (Exception e)
			{
				LogError(e, "Failed to start program");
				if (e is AggregateException ae)
				{
					throw new StartStopProgramException(ae, options.Side);
				}
				throw new StartStopProgramException(e, options.Side);
			}
		}

		/// <summary>
		/// Stops the current program in <paramref name="side"/> Hearing instrument.
		/// </summary>
		/// <param name="side"> Left, Right or both sides</param>
		/// <exception cref="OperationException"> <idoc:token ref="T:Exception.cref"/> If something wrong happens</exception>
		public void StopProgram(Side side = Side.Both)
		{
			if (LeftInstrument == null && RightInstrument == null)
			{
				throw new ArgumentException(Resources.AtLeastOneHIMustBeConnected);
			}

			ThrowIfDisposed();

			WorkFlowItem[] items = WorkFlowItem.CreateWorkFlowItemSequence(this, WorkFlowItemType.StopProgram).ToArray();
			foreach (StopProgramWorkFlowItem item in items.OfType<StopProgramWorkFlowItem>())
			{
				item.Side = side;
			}

			try
			{
				// Stopping uses the start-program time limit.
				ExecuteCustomSequence(items, StartProgramMaxParallelExecutionTimeValue);
			}
			catch (Exception e)
			{
				LogError(e, "Failed to stop program");
				if (e is AggregateException ae)
				{
					throw new StartStopProgramException(ae, side);
				}
				throw new StartStopProgramException(e, side);
			}
		}

		/// <summary>
		/// Stops the <paramref name="options"/>.<see cref="StartProgramOptions.Side"/> instrument.
		/// </summary>
		/// <param name="options">The <see cref="StartProgramOptions" />.</param>
		/// <exception cref="OperationException"> <idoc:token ref="T:Exception.cref"/> If something wrong happens</exception>
		public void StopProgram(StartProgramOptions options)
		{
			if (LeftInstrument == null && RightInstrument == null)
			{
				throw new ArgumentException(Resources.AtLeastOneHIMustBeConnected);
			}

			if (options == null)
			{
				throw new ArgumentNullException(nameof(options));
			}

			ThrowIfDisposed();

			if (options.ProgramType == ProgramType.SoundProcessing)
			{
				if (!options.LeftPresetNumber.HasValue && !options.RightPresetNumber.HasValue && !options.PresetNumber.HasValue &&
				    options.LeftHearingInstrumentProgram == null && options.RightHearingInstrumentProgram == null)
					throw new ArgumentException("Must specify a preset number for sound processing programs, unless programs are explicitly given.");
			}

			WorkFlowItem[] items = CreateProgramSequence(options, WorkFlowItemType.StopProgram).ToArray();
			foreach (StopProgramWorkFlowItem item in items.OfType<StopProgramWorkFlowItem>())
			{
				item.ProgramOptions = options;
				item.Side = options.Side;
			}

			try
			{
				ExecuteCustomSequence(items, StartProgramMaxParallelExecutionTimeValue);
			}
			catch (Exception e)
			{
				LogError(e, "Failed to stop program");
				if (e is AggregateException ae)
				{
					throw new StartStopProgramException(ae, options.Side);
				}
				throw new StartStopProgramException("Failed to stop program", options.Side, StartStopProgramErrorCode.Unknown, e);
			}
		}

		#endregion StartProgram / StopProgram

		#region Accessories

		/// <summary>
		/// Gets the paired accessories from the fitting session instance, from the hearing instrument or
		/// consolidated paired accessories from both HIs if connected.
		/// </summary>
		/// <returns>An IEnumerable of the paired accessories.</returns>
		public IEnumerable<Accessory> GetAccessories()
		{
			return GetAccessories(false);
		}

		/// <summary>
		/// Gets the paired accessories (from the device or cache)
		/// </summary>
		/// <returns>An enumeration of Accessory</returns>
		public IEnumerable<Accessory> GetAccessories(bool readFromHI)
		{
			Side ActiveSide;

			if (Logger != null && Logger.IsTraceEnabled)
			{
				Logger.Trace($"{nameof(FittingSession)}.{nameof(GetAccessories)}:> {nameof(readFromHI)}: {readFromHI}");
			}

			if (LeftInstrument == null && RightInstrument == null)
			{
				throw new ArgumentException(Resources.AtLeastOneHIMustBeConnected);
			}

			// Both instruments must share a pairing table version, because one table format is
			// chosen for both.
			if (LeftInstrument != null && RightInstrument != null && LeftInstrument.PairingTableVersion != RightInstrument.PairingTableVersion)
			{
				throw new WorkFlowOperationException($"Pairing table versions do not match for left ({LeftInstrument.PairingTableVersion}) and right ({RightInstrument.PairingTableVersion})");
			}

			ThrowIfDisposed();

			if (LeftInstrument != null && RightInstrument == null)
			{
				ActiveSide = Side.Left;
			}
			else if (LeftInstrument == null && RightInstrument != null)
			{
				ActiveSide = Side.Right;
			}
			else
			{
				ActiveSide = Side.Both;
			}

			try
			{
				int pairingFormat;
				try // associate the communication device to both HI's
				{
					// The pairing table calls below are static, so the device and both instruments
					// are associated with HearingInstrument first.
					Product.HearingInstrument.Associate(CommunicationDevice, RightInstrument, LeftInstrument);
				}
				catch (Exception ex)
				{
					throw new Product.FittingSessionExceptions.AccessoryException(ex.Message, ActiveSide, Product.FittingSessionExceptions.AccessoryErrorCode.AssociateException, ex);
				}

				// get the maximum number of entries associated with the pairing table version
				pairingFormat = LeftInstrument?.PairingTableVersion ?? RightInstrument.PairingTableVersion;
				// Versions up to 3 read the pairing table directly; from 4 on the consolidated
				// table is used, and readFromHI applies only there. Example: version 3 reads the
				// table, and version 4 consolidates.
				if (pairingFormat <= 3) // reuse old pairing table + HI commonAccessories
				{
					try
					{
						var accessories = Product.HearingInstrument.ReadPairingTable().ToList();
						if (Logger != null && Logger.IsTraceEnabled)
						{
							Logger.Trace($"{nameof(FittingSession)}.{nameof(GetAccessories)}:< accessories.count={accessories.Count}");
						}
						return accessories;
					}
					catch (Exception ex)
					{
						throw new Product.FittingSessionExceptions.AccessoryException(ex.Message, ActiveSide, Product.FittingSessionExceptions.AccessoryErrorCode.ReadPairingTableException, ex);
					}
				}
				else
				{
					try
					{
						var accessories = Product.HearingInstrument.GetConsolidatedPairingTable(readFromHI).ToList();
						if (Logger != null && Logger.IsTraceEnabled)
						{
							Logger.Trace($"{nameof(FittingSession)}.{nameof(GetAccessories)}:< accessories.count={accessories.Count}");
						}
						return accessories;
					}
					catch (Exception ex)
					{
						throw new Product.FittingSessionExceptions.AccessoryException(ex.Message, ActiveSide, Product.FittingSessionExceptions.AccessoryErrorCode.GetConsolidatedPairingTableException, ex);
					}
				}
			}
			catch (Product.FittingSessionExceptions.AccessoryException ae)
			{
				LogError(ae, "AccessoryException : " + ae.Message);
				throw;
			}
			catch (Exception e)
			{
				var errorString = "Unknown error in GetAccessories : " + e.Message;
				Logger.Error(e, errorString);
				throw new Product.FittingSessionExceptions.AccessoryException(errorString, ActiveSide, Product.FittingSessionExceptions.AccessoryErrorCode.Unknown, e);
			}
		}

		/// <summary>
		/// Sets the accessories in the hearing instrument or fitting session instance
		/// </summary>
		/// <param name="accessories">
		/// An IEnumerable type containing either a single IEnumerable type containing an Accessory
		/// or two IEnumerable types each containing individual Accessory information.
		/// </param>
		public void SetAccessories(IEnumerable<Accessory> accessories)
		{
			if (Logger != null && Logger.IsTraceEnabled)
			{
				Logger.Trace($"{nameof(FittingSession)}.{nameof(SetAccessories)}");
			}

			if (LeftInstrument == null && RightInstrument == null)
			{
				throw new ArgumentException(Resources.AtLeastOneHIMustBeConnected);
			}

			if (LeftInstrument != null && RightInstrument != null && LeftInstrument.PairingTableVersion != RightInstrument.PairingTableVersion)
			{
				throw new WorkFlowOperationException($"Pairing table versions do not match for left ({LeftInstrument.PairingTableVersion}) and right ({RightInstrument.PairingTableVersion})");
			}

			ThrowIfDisposed();

			Side ActiveSide;
			if (LeftInstrument != null && RightInstrument == null)
			{
				ActiveSide = Side.Left;
			}
			else if (LeftInstrument == null && RightInstrument != null)
			{
				ActiveSide = Side.Right;
			}
			else
			{
				ActiveSide = Side.Both;
			}

			try
			{
				// Materialised once, before any device call. A null argument makes ToList throw
				// ArgumentNullException, which the last catch reports as AccessoryException with
				// UnexpectedError.
				var accessoriesList = accessories.ToList();
				try
				{
					Product.HearingInstrument.Associate(CommunicationDevice, RightInstrument, LeftInstrument);
				}
				catch (Exception ex)
				{
					throw new Product.FittingSessionExceptions.AccessoryException(ex.Message, ActiveSide, Product.FittingSessionExceptions.AccessoryErrorCode.AssociateException, ex);
				}

				// get the maximum number of entries associated with the pairing table version
				int pairingFormat = LeftInstrument?.PairingTableVersion ?? RightInstrument.PairingTableVersion;
				if (pairingFormat <= 3) // reuse old pairing table + HI commonAccessories
				{
					try
					{
						Product.HearingInstrument.WritePairingTable(accessoriesList);
					}
					catch (Exception ex)
					{
						throw new Product.FittingSessionExceptions.AccessoryException(ex.Message, ActiveSide, Product.FittingSessionExceptions.AccessoryErrorCode.WritePairingTableException, ex);
					}
				}
				else
				{
					// For newer formats this branch updates the PairingTable property of each
					// instrument, each with its own array. It also updates the static
					// commonAccessories, taken from the left instrument when present.
					if (RightInstrument != null)
					{
						RightInstrument.HearingInstrumentProperties["PairingTable"].Value = accessoriesList.ToArray();
					}
					if (LeftInstrument != null)
					{
						LeftInstrument.HearingInstrumentProperties["PairingTable"].Value = accessoriesList.ToArray();
					}
					HearingInstrument.commonAccessories = (LeftInstrument ?? RightInstrument).HearingInstrumentProperties["PairingTable"].Value as Accessory[];
				}
			}
			catch (Product.FittingSessionExceptions.AccessoryException ae)
			{
				LogError(ae, "AccessoryException : " + ae.Message);
				throw;
			}
			catch (Exception e)
			{
				var errorString = "Unknown error : " + e.Message;
				Logger.Error(e, errorString);
				throw new Product.FittingSessionExceptions.AccessoryException(errorString, ActiveSide, Product.FittingSessionExceptions.AccessoryErrorCode.Unknown, e);
			}
		}

		#endregion Accessories

		#region FittingBlockInfo

		/// <summary>
		/// Gets FittingBlockInfos from the <see cref="FittingSession"/>.
		/// </summary>
		/// <param name="side">The side (Left or Right or Both)</param>
		/// <param name="option">Represents the <see cref="FittingBlockOptions"/> in the hearing instrument.</param>
		/// <returns>Collection of <see cref="FittingBlockInfo"/> </returns>
		/// <exception cref="ArgumentException">If neither LeftInstrument nor RightInstrument was not assigned </exception>
		public IEnumerable<FittingBlockInfo> GetFittingBlockInfos(Side side = Side.Both,
			FittingBlockOptions option = FittingBlockOptions.AllPages)
		{
			// This method is an iterator, so these checks and the disposed check run on the first
			// MoveNext, not when the method is called. A caller that never enumerates gets no
			// exception, and each enumeration builds fresh buffers from the instruments.
			if (LeftInstrument == null && RightInstrument == null)
			{
				throw new ArgumentException(Resources.AtLeastOneHIMustBeConnected);
			}

			ThrowIfDisposed();

			if (LeftInstrument != null)
			{
				if (side == Side.Both || side == Side.Left)
				{
					yield return new FittingBlockInfo(LeftInstrument.CreateFittingBlockBuffer(option), option.HasFlag(FittingBlockOptions.ReadOnlyPageHandling))
					{
						ModelName = LeftInstrument.Name, Side = Side.Left
					};
				}
			}

			if (RightInstrument != null)
			{
				if (side == Side.Both || side == Side.Right)
				{
					yield return new FittingBlockInfo(RightInstrument.CreateFittingBlockBuffer(option), option.HasFlag(FittingBlockOptions.ReadOnlyPageHandling))
					{
						ModelName = RightInstrument.Name, Side = Side.Right
					};
				}
			}
		}

		/// <summary>
		/// Sets the FittingBlockInfos on the <see cref="FittingSession"/>.
		/// </summary>
		/// <param name="fbInfos">FittingBlockInfos to be set.</param>
		/// <exception cref="ArgumentException">If neither LeftInstrument nor RightInstrument was not assigned. </exception>
		/// <exception cref="ArgumentNullException">If fbInfos equals null </exception>
		/// <exception cref="FittingBlockInfoException">Something unexpected occurred, see inner exception for reason. </exception>
		public void SetFittingBlockInfos(params FittingBlockInfo[] fbInfos)
		{
			if (LeftInstrument == null && RightInstrument == null)
			{
				throw new ArgumentException(Resources.AtLeastOneHIMustBeConnected);
			}

			if (fbInfos == null)
			{
				throw new ArgumentNullException(nameof(fbInfos));
			}

			ThrowIfDisposed();

			Side side = Side.Both;
			try
			{
				// Only the first entry per side is used. Further entries for a side, and entries
				// for a side without an instrument, are ignored. side tracks the side being
				// loaded, so a failure is reported against it.
				if (LeftInstrument != null)
				{
					if (fbInfos.Any(f => f.Side == Side.Left))
					{
                        side = Side.Left;
                        FittingBlockInfo fbLeft = fbInfos.First(f => f.Side == Side.Left);
						LeftInstrument.LoadFromFittingBlock(fbLeft.RawData, true, fbLeft.HasReadOnlyPages);
					}
				}

				if (RightInstrument != null)
				{
					if (fbInfos.Any(f => f.Side == Side.Right))
					{
						side = Side.Right;
                        FittingBlockInfo fbRight = fbInfos.First(f => f.Side == Side.Right);
						RightInstrument.LoadFromFittingBlock(fbRight.RawData, true, fbRight.HasReadOnlyPages);
					}
				}
			}
			catch (ArgumentException ae)
			{
				// ArgumentException and FittingBlockInfoException are logged and rethrown;
				// anything else is wrapped with the side being loaded.
				LogError(ae, "FittingBlockInfo error: " + ae.Message);
				throw;
			}
			catch (FittingBlockInfoException fbe)
			{
				LogError(fbe, "FittingBlockInfo error: {0}", fbe.Message);
				throw;
			}
			catch (Exception e)
			{
				LogError(e, "SetFittingBlockInfos error: {0}", e.Message);
				throw new FittingBlockInfoException("FittingBlockInfo error", side, FittingBlockInfoErrorCode.Unknown, e);
			}
		}

		#endregion FittingBlockInfo

		#region CancelCurrentOperation

		/// <summary>
		/// Cancels the current ongoing operation.
		/// </summary>
		public void CancelCurrentOperation()
		{
			// Only raises the flag and does not wait; the overload with a timeout waits on
			// _operationIsCancelled.
			IsCancellationPending = true;
		}

		/// <summary>
		/// Cancels the current ongoing operation.
		/// </summary>
		/// <param name="timeOut">Wait time for cancellation to take place.</param>
		/// <exception cref="FittingSessionExceptions.CancelCurrentOperationException">Cancellation of current operation has timed out.</exception>
		public void CancelCurrentOperation(int timeOut)
		{
			CancelCurrentOperation();
			// Returns at once when no workflow is running, since the event is then set. The warn
			// period passed along is 1 s.
			if (!EventWaitHelpers.WaitOnEvent(Logger, _operationIsCancelled, TimeSpan.FromMilliseconds(timeOut), CancelCurrentOperationWarnPeriod, nameof(CancelCurrentOperation)))
			{
				LogWarn("Cancellation of current operation timed out");
				throw new FittingSessionExceptions.CancelCurrentOperationException("Cancellation of current operation timed out", CancelCurrentOperationErrorCode.CancelCurrentOperationFailure);
			}
		}

		internal void OperationIsCancelled()
		{
			// Lets workflow code release cancel waiters before ExecuteWorkflow's finally block
			// runs.
			_operationIsCancelled.SafeSet();
		}

		#endregion

		#region SettingsTransfer Checks

		/// <summary>
		/// Refuses program and synchronization operations while either node needs a settings
		/// transfer.
		/// </summary>
		internal void VerifyIfSettingsTransferIsRequired()
		{
			if (IsSettingsTransferRequired)
			{
				throw new SettingsTransferRequiredException("Performing a settings transfer is required on these devices before starting a program or synchronization.");
			}
		}

		#endregion

		#region Align Replace
		/// <summary>
		/// Aligns hearing instruments.
		/// </summary>
		/// <param name="targetLeftNode"></param>
		/// <param name="targetRightNode"></param>
		/// <param name="alialleRenInstrumentsOptions"></param>
		/// <exception cref="ArgumentNullException"><paramref name="alialleRenInstrumentsOptions"/> is null</exception>
		/// <exception cref="ArgumentException">All of <paramref name="targetLeftNode"/> and <paramref name="targetRightNode"/> are null</exception>
		public void AlignAndReplaceHearingInstruments(FittingNetworkNode targetLeftNode,
			FittingNetworkNode targetRightNode,
			IAlialleRenInstrumentsOptions alialleRenInstrumentsOptions)
		{
			if (alialleRenInstrumentsOptions == null)
			{
				throw new ArgumentNullException(nameof(alialleRenInstrumentsOptions));
			}

			// At least one target node is required, and each target side needs a source instrument
			// on the same side to copy programs from.
			if (targetLeftNode == null && targetRightNode == null)
			{
				throw new ArgumentException(
					$"Both {nameof(targetLeftNode)} and {nameof(targetRightNode)} are null. At least one target FittingNetworkNode needs to be supplied");
			}

			if (LeftInstrument == null && RightInstrument == null)
			{
				throw new ProductException(
					$"Both {nameof(LeftInstrument)} and {nameof(RightInstrument)} of this fitting session are null. At least one source HI needs to be attached");
			}

			if (LeftInstrument == null && targetLeftNode != null)
			{
				throw new ProductException(
					"Fitting sessions left HI is null, while target left FittingNetworkNode is not");
			}

			if (RightInstrument == null && targetRightNode != null)
			{
				throw new ProductException(
					"Fitting sessions right HI is null, while target right FittingNetworkNode is not");
			}

			if (alialleRenInstrumentsOptions.HearingInstrumentCreator == null)
			{
				alialleRenInstrumentsOptions.HearingInstrumentCreator = DefaultHearingInstrumentCreator;
			}

			ThrowIfDisposed();

			// For each side, the new instrument is created from the target node and programs are
			// copied from the current instrument; then the node and instrument are replaced.
			// Assigning the node removes the old side from the background monitor.
			if (targetLeftNode != null)
			{
				HearingInstrument newLeftHi =
					alialleRenInstrumentsOptions.HearingInstrumentCreator.Invoke(targetLeftNode);
				AlignProgramsFromFittingSessionHearingInstrument(LeftInstrument, newLeftHi,
					alialleRenInstrumentsOptions);
				LeftNode = targetLeftNode;
				LeftInstrument = newLeftHi;
				LeftInstrument.Mode = HearingInstrumentMode.Online;
			}

			if (targetRightNode != null)
			{
				HearingInstrument newRightHi =
					alialleRenInstrumentsOptions.HearingInstrumentCreator.Invoke(targetRightNode);
				AlignProgramsFromFittingSessionHearingInstrument(RightInstrument, newRightHi,
					alialleRenInstrumentsOptions);
				RightNode = targetRightNode;
				RightInstrument = newRightHi;
				RightInstrument.Mode = HearingInstrumentMode.Online;
			}
		}

		internal static HearingInstrument DefaultHearingInstrumentCreator(FittingNetworkNode targetNode)
		{
			return HearingInstrument.CreateHearingInstrument(targetNode);
		}

		internal void AlignProgramsFromFittingSessionHearingInstrument(HearingInstrument fittingSessionHearingInstrument,
			HearingInstrument targetHearingInstrument, IAlialleRenInstrumentsOptions alialleRenInstrumentsOptions)
		{
			AlignProgramsService alignProgramsService = new AlignProgramsService();
			alignProgramsService.PropertyIssueHandler = alialleRenInstrumentsOptions.AligningProgramsIssueOccured;
			// With no handler from the options, property issues are answered with
			// DoIgnoreMissingProperties. It is read at each call, so later changes to that flag
			// apply.
			if (alialleRenInstrumentsOptions.AligningProgramsIssueOccured == null)
			{
				alignProgramsService.PropertyIssueHandler += (sender, args) =>
					alialleRenInstrumentsOptions.DoIgnoreMissingProperties;
			}

			// ref refers to this method's own parameter, so a reassignment inside AlignPrograms
			// does not change the session's instrument.
			alignProgramsService.AlignPrograms(ref fittingSessionHearingInstrument, targetHearingInstrument);
		}

		internal HearingInstrument GetHearingInstrument(Side side)
		{
			// Both yields null; any side other than Both or Left, Side.None included, maps to the
			// right instrument.
			if (side == Side.Both)
			{
				return null;
			}
			else if (side == Side.Left)
			{
				return LeftInstrument;
			}
			else
			{
				return RightInstrument;
			}
		}

		/// <summary>
		/// Sets the node as the session's node of its side.
		/// </summary>
		internal void SetFittingNetworkNodeFromSide(FittingNetworkNode node)
		{
			if (node.Side == Side.Left)
			{
				LeftNode = node;
			}
			else
			{
				RightNode = node;
			}
		}

		internal FittingNetworkNode GetFittingNetworkNode(Side side)
		{
			// Both yields null; any side other than Both or Left, Side.None included, maps to the
			// right node.
			if (side == Side.Both)
			{
				return null;
			}
			else if (side == Side.Left)
			{
				return LeftNode;
			}
			else
			{
				return RightNode;
			}
		}
		#endregion

		#region Check for settings transfer
		/// <summary>
		/// Connecting to a node that needs a settings transfer is allowed only when ShouldCreateHi,
		/// ShouldEnableFittingMode, ShouldReceiveFittingBlock and ShouldLoadFittingBlockToRam are
		/// all false.
		/// </summary>
		internal void CheckIsSettingsTransferRequired()
		{
			if (IsSettingsTransferRequired && Options.ShouldCreateHi)
			{
				throw new InvalidOperationException($"Connecting to nodes requiring settings transfer while {nameof(FittingSession.Options)}.{nameof(FittingSessionOptions.ShouldCreateHi)} is true is not allowed");
			}
			if (IsSettingsTransferRequired && Options.ShouldEnableFittingMode)
			{
				throw new InvalidOperationException($"Connecting to nodes requiring settings transfer while {nameof(FittingSession.Options)}.{nameof(FittingSessionOptions.ShouldEnableFittingMode)} is true is not allowed");
			}
			if (IsSettingsTransferRequired && Options.ShouldReceiveFittingBlock)
			{
				throw new InvalidOperationException($"Connecting to nodes requiring settings transfer while {nameof(FittingSession.Options)}.{nameof(FittingSessionOptions.ShouldReceiveFittingBlock)} is true is not allowed");
			}
			if (IsSettingsTransferRequired && Options.ShouldLoadFittingBlockToRam)
			{
				throw new InvalidOperationException($"Connecting to nodes requiring settings transfer while {nameof(FittingSession.Options)}.{nameof(FittingSessionOptions.ShouldLoadFittingBlockToRam)} is true is not allowed");
			}
		}
		#endregion
		#region Private Methods

		private void ThrowIfDisposed()
		{
			// An instrument disposed elsewhere also blocks every operation that calls this.
			if (_disposed)
			{
				throw new ObjectDisposedException($"{nameof(FittingSession)} is disposed");
			}

			if (LeftInstrument != null && LeftInstrument.IsDisposed)
			{
				throw new ObjectDisposedException($"{nameof(LeftInstrument)} ({LeftInstrument}) is disposed");
			}

			if (RightInstrument != null && RightInstrument.IsDisposed)
			{
				throw new ObjectDisposedException($"{nameof(RightInstrument)} ({RightInstrument}) is disposed");
			}
		}

		private void ValidateConnectOptions()
		{
			if (CommunicationDevice == null)
			{
				throw new InvalidOperationException("Communication Device must be specified");
			}

			// CurrentProtocol falls back from the left node to the right node and then to the
			// device's SupportedProtocols. With no nodes assigned, a device that lists Proximity
			// among its protocols is rejected here too.
			if (CurrentProtocol.HasFlag(Protocols.Proximity))
			{
				throw new NotSupportedException("Proximity protocol no longer supported");
			}

			ThrowIfDisposed();

			// Lola is refused whenever the current protocol includes Zircon, even if BLE is also
			// set.
			if (Options.ShouldInitializeLola && CurrentProtocol.HasFlag(Protocols.Zircon))
			{
				throw new ArgumentException($"Lola cannot be enabled for {CurrentProtocol}, only for BLE devices");
			}
		}

		/// <summary>
		/// The smaller table wins when both instruments answer, and a side whose getter returns
		/// null is ignored. Example: left 8 and right 6 give 6; left null and right 6 give 6.
		/// </summary>
		internal int PairingTableLengthCalculator(Func<HearingInstrument, int?> lengthGetter)
		{
			int? leftSideMax = lengthGetter(LeftInstrument);
			int? rightSideMax = lengthGetter(RightInstrument);

			if (!leftSideMax.HasValue && !rightSideMax.HasValue)
			{
				throw new NullReferenceException("Both Left and Right instrument where null or unable to return information for pairing table length");
			}

			if (!leftSideMax.HasValue)
			{
				return rightSideMax.Value;
			}

			if (!rightSideMax.HasValue)
			{
				return leftSideMax.Value;
			}

			if (leftSideMax < rightSideMax)
			{
				return leftSideMax.Value;
			}

			return rightSideMax.Value;
		}

		private void DisconnectNode(FittingNetworkNode node, IBluetoothLowEnergyDevice ble)
		{
			if (node == null)
			{
				return;
			}

			// Do NOT Disconnect for Serial communication devices (EXP)
			if (node.NodeType != FittingNetworkNodeType.HearingInstrument)
			{
				return;
			}

			// Marked disconnected before the BLE link is dropped. The running program for the side
			// is cleared even when the device has no BLE interface.
			node.IsConnected = false;

			ble?.Disconnect(node);
			CurrentlyRunningProgram[node.Side] = null;

			LogTrace("Disconnected the node: {0}", node);
		}

		private void PreConnectCleanupStates()
		{
			PreConnectCleanupStateFromSide(Side.Right);
			PreConnectCleanupStateFromSide(Side.Left);
		}

		private void PreConnectCleanupStateFromSide(Side side)
		{
			var node = GetFittingNetworkNode(side);
			// Only nodes that are assigned but not connected are cleaned; connected ones keep
			// their state and running program.
			if (node != null && node.IsConnected == false)
			{
				IBluetoothLowEnergyDevice ble = CommunicationDevice as IBluetoothLowEnergyDevice;
				// call this to clear out old state, even though we are not connected.
				DisconnectNode(node, ble);
			}
		}

        /// <summary>
        /// Hooks up the sequence
        /// </summary>
        /// <param name="sequence">The sequence.</param>
        /// <param name="setCancel">Indicates whether we should actually set the Cancel property to false
        ///  for the communication device. If false we assume cancel has been activated before this function
        ///  is called.</param>
        private void HookupSequence(WorkFlowSequence sequence, bool setCancel = true)
		{
			// With setCancel false the cancellation flag is left as it is, so a cancel already
			// requested still stops the caller's loop.
			if (setCancel)
			{
				IsCancellationPending = false;
			}

			sequence.Session = this;
			// Removing before adding keeps each handler registered once, even if the same sequence
			// is hooked twice.
			sequence.OnProgressChanged -= RaiseProgressEvent;
			sequence.OnOperationCompleted -= RaiseCompletionEvent;
			sequence.OnProgressChanged += RaiseProgressEvent;
			sequence.OnOperationCompleted += RaiseCompletionEvent;
		}

		/// <summary>
		/// Un hook up the sequence
		/// </summary>
		/// <param name="sequence">The sequence.</param>
		/// <param name="setCancel">Indicates whether we should actually set to true
		///  for the communication device</param>
		private void UnHookSequence(WorkFlowSequence sequence, bool setCancel = true)
		{
			sequence.Session = null;
			if (setCancel)
			{
				// Leaves the flag set after a run, so it reads as cancelled until the next hookup
				// clears it.
				IsCancellationPending = true;
			}

			sequence.OnProgressChanged -= RaiseProgressEvent;
			sequence.OnOperationCompleted -= RaiseCompletionEvent;
		}

		private void ExecuteWorkflow(WorkFlowSequence sequence, TimeSpan timeout)
		{
			// Reset before executing so that CancelCurrentOperation(timeout) blocks until this
			// sequence returns. The finally sets it on success and on failure alike; without that,
			// a cancel wait after a failed run would sit until its own timeout.
			_operationIsCancelled.SafeReset();
			try
			{
				sequence.Execute(timeout);
			}
			finally
			{
				_operationIsCancelled.SafeSet();
			}
		}

		private void RaiseCompletionEvent(object sender, OperationCompletedEventArgs e)
		{
			EventHelpers.InvokeUserEvent(Logger, sender, "CompletionEvent", OnOperationCompleted, e);
		}

		private void RaiseProgressEvent(object sender, OperationProgressEventArgs e)
		{
			EventHelpers.InvokeUserEvent(Logger, sender, "ProgressEvent", OnProgressChanged, e);
		}

		internal (bool WasMonitoringActive, Side? CurrentActiveSide) PauseMonitoring()
		{
			// Uses the same lock as StartMonitoring and StopMonitoring, so the active side read
			// here matches the pause. Returns (false, null) when nothing is active, which makes
			// the matching ResumeMonitoring a no-op.
			lock (_monitorLock)
			{
				if (Monitor == null || !Monitor.IsActive)
				{
					return (false, null);
				}

				Side? currentActiveSide = Monitor.GetActiveSide();
				LogTrace("FittingSession is pausing the monitoring for the side {0}", currentActiveSide);
				Monitor.Pause();
				return (true, currentActiveSide);
			}
		}

		internal void ResumeMonitoring(bool resume, Side? currentActiveSide)
		{
			lock (_monitorLock)
			{
				// If the monitor was cleared in the meantime, for example by Disconnect with
				// clearSession, there is nothing to resume.
				if (Monitor == null)
				{
					return;
				}

				if (resume && currentActiveSide.HasValue)
				{
					Monitor.Resume(currentActiveSide.Value);
				}
			}
		}
		
		internal void RaiseMonitorResultValueChanged(Side side, FittingSessionMonitorResultValue newValue, FittingSessionMonitorResultValue oldValue)
		{
			// A change from connected to disconnected disconnects that side in the session too.
			// Errors are ignored so that reporting goes on.
			if (!newValue.IsConnected && (newValue.IsConnected != oldValue.IsConnected))
			{
				LogTrace($"Lost the connection for side: {side}");
				try
				{
					// both sides are actually also disconnected from the communication device
					Disconnect(side, false);
				}
				catch (Exception)
				{
					// ignore
				}
			}

			// Don't report if the new value is identical to the last reported value.
			if (newValue.Equals(oldValue) && newValue.IsReported)
			{
				LogTrace($"New MonitorResult is identical to the old MonitorResult - do not report: {side}");
				return;
			}

			LogTrace("FittingSession reports the monitoring result. New value:{0}, Old value:{1}", newValue, oldValue);

			// IsReported is set only when a subscriber exists, so with no subscriber the value
			// stays unreported.
			if (OnMonitorResultValueChanged != null)
			{
				try
				{
					MonitorResultValueChangedEventArgs e = new MonitorResultValueChangedEventArgs(side, oldValue, newValue);
					EventHelpers.InvokeUserEvent(Logger, this, "MonitorResultValueChanged", OnMonitorResultValueChanged, e);
				}
				finally
				{
					// even in the case of exceptions we must mark the value as reported
					// so the GC can collect this object.
					newValue.IsReported = true;
				}
			}
		}

		private void ThrowIfNoCommunicationDevice()
		{
			if (CommunicationDevice == null)
			{
				throw new CommunicationException($"{nameof(FittingSession)} has no {nameof(CommunicationDevice)}");
			}
		}

		private IEnumerable<WorkFlowItem> CreateProgramSequence(
			StartProgramOptions options,
			WorkFlowItemType type)
		{
			WorkFlowItem[] ret = WorkFlowItem.CreateWorkFlowItemSequence(this, type).ToArray();
			foreach (ProgramActionWorkFlowItem item in ret.OfType<ProgramActionWorkFlowItem>())
			{
				item.ProgramOptions = options;
			}

			return ret;
		}

		/// <summary>
		/// A setting is read as whole milliseconds. A missing section, a missing key or an
		/// unreadable value falls back to DefaultTimeOut, 150 s. Example: 30000 gives 30 s.
		/// </summary>
		private static TimeSpan GetSettingsTimeValue(RatatoskSettings settings, string name)
		{
			if (settings != null)
			{
				try
				{
					return TimeSpan.FromMilliseconds(settings.Value<int>(name));
				}
				catch
				{
				}
			}

			return DefaultTimeOut;
		}

		private static RatatoskSettings GetRatatoskSettings()
		{
			try
			{
				return RatatoskConfiguration.TryGetSettings("CyveZo.Ratatosk.Product");
			}
			catch (Exception ex)
			{
				LogError(ex, "Error reading CyveZo.Ratatosk.Product configuration: " + ex.Message);
				return null;
			}
		}

		#endregion Private Methods

		#region Logging

		internal static void LogDebug(string message)
		{
			// Debug messages are written at Trace level.
			Logger.Trace("I " + message);
		}

		internal static void LogTrace(string message, params object[] args)
		{
			Logger.Trace("I " + message, args);
		}

		internal static void LogTrace(Exception ex, string message)
		{
			Logger.Trace(ex, "I " + message);
		}

		internal static void LogError(Exception ex, string message, params object[] args)
		{
			Logger.Error(ex, "E " + message, args);
		}

		internal static void LogError(string message)
		{
			Logger.Error("E " + message);
		}

		internal static void LogWarn(string message)
		{
			Logger.Warn("W " + message);
		}

		internal static void LogWarn(Exception ex, string message)
		{
			Logger.Warn(ex, "W " + message);
		}

		#endregion Logging

		#region Dispose

		/// <summary>
		/// Releases unmanaged and - optionally - managed resources.
		/// </summary>
		/// <param name="disposing"><c>true</c> to release both managed and unmanaged resources; <c>false</c> to release only unmanaged resources.</param>
		protected virtual void Dispose(bool disposing)
		{
			// Dispose order is the monitor first, then the session, which also clears nodes and
			// instruments, then the device and finally the cancel event. _disposed is set
			// afterwards regardless of disposing.
			if (!_disposed)
			{
				if (disposing)
				{
					LogDebug("I FittingSession.Dispose");

					Monitor?.Dispose();

					Disconnect(Side.Both, true);
					CommunicationDevice?.Close();

					_operationIsCancelled.Dispose();
				}
			}

			_disposed = true;
		}

		/// <summary>
		/// Releases all resources used by the <see cref="FittingSession"/>.
		/// </summary>
		public void Dispose()
		{
			// Do not change this code. Put clean-up code in Dispose(bool disposing) above.
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Returns a <see cref="T:System.String" /> that represents this instance.
		/// </summary>
		/// <returns>
		/// A <see cref="T:System.String" /> that represents this instance.
		/// </returns>
		public override string ToString()
		{
			string device = CommunicationDevice != null ? CommunicationDevice.Name : "null";
			string left = LeftNode != null ? LeftNode.ToString() : "null";
			string right = RightNode != null ? RightNode.ToString() : "null";
			string leftInstrument = LeftInstrument != null ? LeftInstrument.Name : "null";
			string rightInstrument = RightInstrument != null ? RightInstrument.Name : "null";

			return $"CommunicationDevice={device}, LeftNode=[{left}], RightNode=[{right}], LeftInstrument={leftInstrument}, RightInstrument={rightInstrument}, IsSettingsTransferRequired={IsSettingsTransferRequired}, Options=[{Options}]";
		}

		#endregion

		#endregion Methods
	}
}

using System;
using System.Collections.Generic;
using System.Threading;
using NLog;
using CyveZo.Ratatosk.Communication;
using CyveZo.Ratatosk.Product;
using CyveZo.XPlatform.HardwareExtensions;

namespace CyveZo.Ratatosk.Fitting
{
	/// <summary>
	/// Creates the monitors that watch one node of a fitting session.
	/// </summary>
	public interface INodeMonitorFactory
	{
		IEnumerable<NodeMonitor> Create(FittingSession session, FittingNetworkNode node);
	}

	/// <summary>
	/// One reading of a node monitor; results with the same Id replace each other.
	/// </summary>
	public interface INodeMonitorResult
	{
		string Id { get; }

		FittingNetworkNode Node { get; }

		INodeMonitorResult Clone();
	}

	/// <summary>
	/// Watches one node while active and reports its results to the session's background monitor.
	/// </summary>
	public abstract class NodeMonitor : IDisposable
	{
		protected static readonly Logger Logger = LogManager.GetLogger("Ratatosk.Monitor");

		private static readonly TimeSpan TimerPeriod = TimeSpan.FromSeconds(1);
		private Timer _timer;

		protected NodeMonitor(FittingSession session, FittingNetworkNode node)
		{
			Session = session ?? throw new ArgumentNullException(nameof(session));
			Node = node ?? throw new ArgumentNullException(nameof(node));
		}

		protected FittingSession Session { get; }

		public FittingNetworkNode Node { get; }

		protected Side Side => Node.Side;

		public bool IsActive { get; private set; }

		/// <summary>
		/// Starts the monitor and returns its first result.
		/// </summary>
		public INodeMonitorResult Start()
		{
			IsActive = true;
			var result = InnerStart();
			_timer = new Timer(_ => OnTimerTick(), null, TimerPeriod, TimerPeriod);
			return result;
		}

		public void Stop()
		{
			if (!IsActive)
			{
				return;
			}

			IsActive = false;
			_timer?.Dispose();
			_timer = null;
			InnerStop();
		}

		protected abstract INodeMonitorResult InnerStart();

		protected virtual void InnerStop()
		{
		}

		protected virtual void InnerMonitorTimerTick()
		{
		}

		protected virtual void OnTimerTick()
		{
			if (IsActive)
			{
				InnerMonitorTimerTick();
			}
		}

		/// <summary>
		/// Hands a result to the session; nothing is reported while the monitor is stopped.
		/// </summary>
		protected virtual void ReportMonitorResult(INodeMonitorResult result)
		{
			if (IsActive)
			{
				Session.Monitor?.ReportNodeMonitorResult(result);
			}
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		protected virtual void Dispose(bool disposing)
		{
			if (disposing)
			{
				_timer?.Dispose();
				_timer = null;
				IsActive = false;
			}
		}
	}

	/// <summary>
	/// The readings Ratatosk itself takes of a node: connection, battery, signal, state and receiver.
	/// </summary>
	public class RatatoskNodeMonitorResult : INodeMonitorResult
	{
		public RatatoskNodeMonitorResult(FittingNetworkNode node)
		{
			Node = node;
		}

		public string Id => nameof(RatatoskNodeMonitorResult);

		public FittingNetworkNode Node { get; }

		public bool IsConnected { get; set; }

		public bool IsBatteryOK { get; set; }

		public int? BatteryLevel { get; set; }

		public SignalStrengthValue SignalStrength { get; set; }

		public ReceiverParseResult ReceiverParseResult { get; set; }

		public HearingInstrumentState HearingInstrumentState { get; set; }

		public INodeMonitorResult Clone()
		{
			return (RatatoskNodeMonitorResult)MemberwiseClone();
		}

		public override string ToString()
		{
			return $"Node={Node?.SerialNumber}, Connected={IsConnected}, BatteryOK={IsBatteryOK}, BatteryLevel={BatteryLevel}, State={HearingInstrumentState}";
		}
	}

	/// <summary>
	/// Base of the Ratatosk monitors: keeps the node's readings in State and reports them when
	/// they change.
	/// </summary>
	public abstract class RatatoskNodeMonitor : NodeMonitor
	{
		protected RatatoskNodeMonitor(FittingSession session, FittingNetworkNode node) : base(session, node)
		{
			State = new RatatoskNodeMonitorResult(node);
		}

		protected RatatoskNodeMonitorResult State { get; }

		/// <summary>
		/// Set when a reading changed and has not been reported yet.
		/// </summary>
		protected bool NeedToReport { get; set; }

		protected HearingInstrument HearingInstrument => Session.GetHearingInstrument(Side);

		protected override INodeMonitorResult InnerStart()
		{
			return State;
		}

		protected override void OnTimerTick()
		{
			base.OnTimerTick();
			if (NeedToReport)
			{
				ReportMonitorResult(State);
			}
		}

		protected override void ReportMonitorResult(INodeMonitorResult result)
		{
			NeedToReport = false;
			base.ReportMonitorResult(result);
		}

		protected void UpdateIsConnected(bool isConnected)
		{
			NeedToReport |= State.IsConnected != isConnected;
			State.IsConnected = isConnected;
		}

		protected void UpdateBatteryLevel(int? batteryLevel)
		{
			NeedToReport |= State.BatteryLevel != batteryLevel;
			State.BatteryLevel = batteryLevel;
		}

		protected void UpdateIsBatteryOk(bool isBatteryOk)
		{
			NeedToReport |= State.IsBatteryOK != isBatteryOk;
			State.IsBatteryOK = isBatteryOk;
		}

		protected void UpdateSignalStrength(SignalStrengthValue signalStrength)
		{
			NeedToReport |= State.SignalStrength?.NormalizedSignalStrength != signalStrength?.NormalizedSignalStrength;
			State.SignalStrength = signalStrength;
		}

		protected void UpdateHiState(HearingInstrumentState state)
		{
			NeedToReport |= State.HearingInstrumentState != state;
			State.HearingInstrumentState = state;
		}

		protected void UpdateReceiverStatus(ReceiverParseResult receiverParseResult)
		{
			NeedToReport |= !Equals(State.ReceiverParseResult, receiverParseResult);
			State.ReceiverParseResult = receiverParseResult;
		}
	}

	/// <summary>
	/// Gives a BLE node its Ratatosk monitor; other links have no Ratatosk monitor.
	/// </summary>
	internal class RatatoskNodeMonitorFactory : INodeMonitorFactory
	{
		public IEnumerable<NodeMonitor> Create(FittingSession session, FittingNetworkNode node)
		{
			if (node.Protocol.HasFlag(Protocols.Ble) && session.CommunicationDevice is IBluetoothLowEnergyDevice)
			{
				return new NodeMonitor[] { new BleNodeMonitor(session, node) };
			}

			throw new NotSupportedException($"Monitoring is not supported for protocol {node.Protocol}");
		}
	}
}

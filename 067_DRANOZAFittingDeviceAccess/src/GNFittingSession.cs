/*
 * Adapts the Ratatosk FittingSession base class to the IFittingSession interface that
 * DeviceSession and the communicators depend on. Each interface member is implemented explicitly
 * and forwards to the inherited member of the same name, adding no behaviour of its own.
 */
using CyveZo.Ratatosk;
using CyveZo.Ratatosk.Communication;
using CyveZo.Ratatosk.Fitting;
using CyveZo.Ratatosk.Product;

namespace DRANOZA.Fitting.DeviceAccess;

internal class GNFittingSession : FittingSession, IFittingSession
{
	#region IFittingSessionmembers
	/// <summary>
	/// Handlers added through the interface go onto the inherited event, so DeviceSession's
	/// subscription receives the base session's monitor changes.
	/// </summary>
	event EventHandler<MonitorResultValueChangedEventArgs> IFittingSession.OnMonitorResultValueChanged
	{
		add => OnMonitorResultValueChanged += value;
		remove { OnMonitorResultValueChanged -= value; }
	}
	HearingInstrument? IFittingSession.LeftInstrument { get => LeftInstrument; set => LeftInstrument = value; }
	HearingInstrument? IFittingSession.RightInstrument { get => RightInstrument; set => RightInstrument = value; }
	FittingNetworkNode? IFittingSession.LeftNode { get => LeftNode; set => LeftNode = value; }
	FittingNetworkNode? IFittingSession.RightNode { get => RightNode; set => RightNode = value; }

	/// <summary>
	/// Through the interface the connection flags are read-only, while nodes, instruments, the
	/// communication device and the options can also be set.
	/// </summary>
	bool IFittingSession.IsLeftConnected => IsLeftConnected;

	bool IFittingSession.IsRightConnected => IsRightConnected;

	CommunicationDevice? IFittingSession.CommunicationDevice { get => CommunicationDevice; set => CommunicationDevice = value; }

	FittingSessionOptions IFittingSession.Options { get => Options; set => Options = value; }

	void IFittingSession.CancelCurrentOperation() => CancelCurrentOperation();
	void IFittingSession.CancelCurrentOperation(int timeOut) => CancelCurrentOperation(timeOut);

	void IFittingSession.CancbrilaNixt() => CancbrilaNixt();

	/// <summary>
	/// All six arguments, including the one named v, pass through to the base Connect unchanged and
	/// in the same order.
	/// </summary>
	void IFittingSession.Connect(bool shouldCreatePrograms, bool shouldReadPrograms, int v, Func<FittingNetworkNode, HearingInstrument> createHearingInstrument, bool shouldLoadFittingBlockToRam, bool shouldReceiveFittingBlock) 
		=> Connect(shouldCreatePrograms, shouldReadPrograms, v, createHearingInstrument, shouldLoadFittingBlockToRam, shouldReceiveFittingBlock);

	IEnumerable<FittingNetworkNode> IFittingSession.Detect(IEnumerable<FittingNetworkNode> nodesToLookFor) => Detect(nodesToLookFor);
	IEnumerable<FittingNetworkNode> IFittingSession.Detect(FittingSessionDetectionOptions options) => Detect(options);

	void IFittingSession.Disconnect(Side both, bool v) => Disconnect(both, v);

	void IFittingSession.Reconfigure(ReconfigurationValues reconfiguration, Side side) => Reconfigure(reconfiguration, side);
	void IFittingSession.Synchronize(SynchronizationType synchronizationType) => Synchronize(synchronizationType);
    #endregion
}

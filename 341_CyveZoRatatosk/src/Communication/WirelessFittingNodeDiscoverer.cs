
/*
 * Runs a discovery pass on a worker thread against a wireless communication device. It starts
 * device discovery with options taken from the work item, then polls for discovered nodes every
 * 150 ms until cancellation or DoStop and reports each new BLE node once. Found nodes can be
 * merged into matching nodes from the work item's prime list. The finally block stops discovery,
 * reports nodes the polling loop missed, clears IsBusy, signals the wait handle and reports
 * completion with the collected nodes, any error and the cancellation flag.
 */
namespace CyveZo.Ratatosk.Communication
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Threading;
	using CyveZo.Ratatosk.Extensions;

	/// <summary>
	/// Communication Device discover implementation
	/// </summary>
	internal class WirelessCommunicationDeviceDiscoverer : FittingNodeDiscoverer
	{
		/// <summary>
		/// Set in the constructor; any device that does not implement IWireless is rejected with an
		/// ArgumentException.
		/// </summary>
		private readonly IWireless _device;
		private readonly List<FittingNetworkNode> _nodes;
		private readonly object _nodesLock;

		/// <summary>
		/// Creates a new instance of the <see cref="WirelessCommunicationDeviceDiscoverer"/> class.
		/// </summary>
		public WirelessCommunicationDeviceDiscoverer(CommunicationDevice comDev)
			: base(comDev)
		{
			_device = comDev as IWireless ?? throw new ArgumentException("Must be a FittingDongle.");
			_nodes = new List<FittingNetworkNode>();
			_nodesLock = new object();
		}

		/// <summary>
		/// Threaded method called that does the actual discovery
		/// </summary>
		/// <param name="workItem"></param>
		protected override void WorkerThreadStart(WorkItem workItem)
		{
			// On resume, nodes from the earlier run stay in _nodes, so they are not reported again
			// and appear in the completion result.
			if (!workItem.Resume)
			{
				_nodes.Clear();
			}
			Exception error = null;
			NoReporting = false;
			IsPaused = false;
			try
			{
				var startOptions = new DiscoverStartOptions(TimeSpan.FromSeconds(workItem.Duration))
					.WithDetectionProtocols(workItem.DetectionProtocols)
					.WithPrimedNodes(workItem.Prime)
					.WithExactDetect(workItem.ExactDetect)
					.WithNodePublishingMode(workItem.NodePublishingMode)
					.WithDetectionDeviceType(workItem.DetectionDeviceType)
					.WithNodePublishingRules(workItem.PublishingRules)
					.WithReadDeviceModel(workItem.ReadDeviceModel);
				_device.DiscoverStart(startOptions);

				// Each pass fetches the device's current list; the same node can come back on
				// later passes and is filtered out in DiscoverDevice.
				while (!CancellationPending && !DoStop)
				{
					var discoveredNodes = _device.GetDiscoveredFittingNetworkNodes();
					if (discoveredNodes != null)
					{
						foreach (var x in discoveredNodes)
						{
							// Cancellation is checked per node so a long batch ends promptly, and
							// again after the batch so the loop exits without another sleep.
							if (CancellationPending)
							{
								break;
							}

							DiscoverDevice(workItem, x);
						}
					}
					if (CancellationPending)
					{
						break;
					}
					Thread.Sleep(150);
				}
			}
			catch (Exception ex)
			{
				// The exception is kept and passed to the completion arguments instead of being
				// rethrown from the worker thread.
				Logger.Error("E error occurred during discovery:{0}, trace: {1}", ex.Message, ex.StackTrace);
				error = ex;
			}
			finally
			{
				// The inner try keeps a failure in stopping or in the final report from skipping
				// the busy flag, wait handle and completion below.
				try
				{
					_device.DiscoverStop();
					ReportRemainingBleNodes(workItem);
				}
				catch (Exception ex)
				{
					Logger.Trace("I Failed to stop the discovery: " + ex.Message);
				}
				IsBusy = false;
				EventWaitHandle?.SafeSet();
				var completedArgs = new NetworkDiscoveryCompletedEventArgs(_nodes.ToArray(), error, CancellationPending);
				ReportCompletion(completedArgs);
			}
		}

		private void DiscoverDevice(WorkItem workItem, FittingNetworkNode node)
		{
			// Any non-BLE node throws, which leaves the polling loop through the catch and ends
			// the pass with that error.
			if (!node.Protocol.IsBle())
			{
				throw new CommunicationException($"FittingNetworkNode reported with unsupported protocol={node.Protocol}");
			}

			// With a non-empty prime list, the node is replaced by its best matching known node,
			// merged with the new data.
			var matchedNode = workItem.Prime?.Any() == true ? SetupBleNode(node, workItem.Prime) : node;
			if (matchedNode == null)
			{
				return;
			}
			lock (_nodesLock)
			{
				if (_nodes.Contains(matchedNode))
				{
					// duplicate nodes from DC
					return;
				}
				_nodes.Add(matchedNode);
			}
			if (Logger.IsTraceEnabled)
			{
				Logger.Trace($"I Reporting BLE node: {matchedNode}");
			}
			// Reported after the lock is released, so callbacks do not run while holding
			// _nodesLock.
			ReportNode(matchedNode, new NetworkNode(matchedNode));
		}

		private void ReportRemainingBleNodes(WorkItem workItem)
		{
			var remainingNodes = GetRemainingNodes(workItem.Resume);
			foreach (var node in remainingNodes)
			{
				// Matching is skipped only when exact detection is off and no primes are given.
				var matchedNode = !workItem.ExactDetect && workItem.Prime?.Any() != true ? node : SetupBleNode(node, workItem.Prime);

				_nodes.Add(matchedNode);
				Logger.Trace("I Reporting a remaining node: " + matchedNode);
				ReportNode(matchedNode, new NetworkNode(matchedNode));
			}
		}

		private IEnumerable<FittingNetworkNode> GetRemainingNodes(bool resume)
		{
			// The query is deferred, so each candidate is checked against _nodes as it stands when
			// reached, including nodes added earlier in the same loop.
			var remainingNodes = from n in _device.GetDiscoveredFittingNetworkNodes()
								 where n.Protocol.IsBle() && !n.ExistsIn(_nodes, resume == false)
								 select n;
			return remainingNodes;
		}

		private static FittingNetworkNode SetupBleNode(FittingNetworkNode node, IEnumerable<FittingNetworkNode> knownList)
		{
			// If no known node matches, the new node itself is returned; otherwise the known node
			// object takes the new node's data and is the one reported.
			var matchingNode = node.FindBestMatchedNode(knownList);
			if (matchingNode == null)
			{
				return node;
			}

			Logger.Trace("Detected a known node (serial number ={0}) and update it", matchingNode.SerialNumber);

			matchingNode.MergeWith(node);
			
			return matchingNode;
		}
	}

	/// <summary>
	/// Arguments for percentage completed events
	/// </summary>
	[Serializable]
	public class ConnectChannelProgressEventArgs : EventArgs
	{
		/// <summary>
		/// Gets progress committed in percents
		/// </summary>
		public int Percentage { get; private set; }

		/// <summary>
		/// Gets the progress message
		/// </summary>
		public string ProgressMessage { get; private set; }

		/// <summary>
		/// Constructs a new instance of <see cref="ConnectChannelProgressEventArgs"/> with the given percentage and progress message.
		/// </summary>
		public ConnectChannelProgressEventArgs(int percentage, string progressMessage)
		{
			this.Percentage = percentage;
			this.ProgressMessage = progressMessage;
		}

		/// <summary>
		/// Builds a string that contains all properties of <see cref="ConnectChannelProgressEventArgs"/>.
		/// </summary>
		/// <returns> A string containing all properties of a particular instance of <see cref="ConnectChannelProgressEventArgs"/>.</returns>
		public override string ToString()
		{
			// For example, Percentage 40 with message "Connecting" gives "Percentage: 40,
			// ProgressMessage: Connecting".
			return $"{nameof(Percentage)}: {Percentage}, {nameof(ProgressMessage)}: {ProgressMessage}";
		}
	}
}

using CyveZo.Ratatosk.Core;
using CyveZo.Ratatosk.Product;
using CyveZo.Ratatosk.Helpers;
using NLog;

namespace CyveZo.Ratatosk.Fitting.Workflows
{
	public class WorkFlowSchedulerProgressEventArgs : OperationProgressEventArgs
	{
		public int NumberOfCurrentlyRunningItems { get; private set; }

		public int NumberOfCurrentlyQueuedItems { get; private set; }

		public int WorkFlowItemId { get; private set; }

		public WorkFlowSchedulerProgressEventArgs(int percentage, string description, int numberOfCurrentlyRunningItems, int numberOfCurrentlyQueuedItems, int workFlowItemId)
			: base(percentage, description)
		{
			NumberOfCurrentlyRunningItems = numberOfCurrentlyRunningItems;
			NumberOfCurrentlyQueuedItems = numberOfCurrentlyQueuedItems;
			WorkFlowItemId = workFlowItemId;
		}

		/// <summary>
		/// Sets only percentage, description and queue count; running-item count and item id stay
		/// 0.
		/// </summary>
		public WorkFlowSchedulerProgressEventArgs(OperationProgressEventArgs copyFrom, int numberOfCurrentlyQueuedItems) : base(copyFrom.Percentage, copyFrom.Description)
		{
			NumberOfCurrentlyQueuedItems = numberOfCurrentlyQueuedItems;
		}

	}

	internal class WorkFlowItemProgressEventArgs : OperationProgressEventArgs
	{
		internal int ItemId { get; private set; }

		public WorkFlowItemProgressEventArgs(int itemId, int percentage, string description)
			: base(percentage, description)
		{
			ItemId = itemId;
		}
	}
}

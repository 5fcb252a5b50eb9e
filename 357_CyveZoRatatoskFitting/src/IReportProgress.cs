using System;

namespace CyveZo.Ratatosk.Fitting
{
	/// <summary>
	/// Reports the progress of an operation.
	/// </summary>
	public interface IReportProgress
	{
		event EventHandler<OperationProgressEventArgs> OnProgressChanged;
	}

	/// <summary>
	/// Reports the completion of an operation, with its error if it failed.
	/// </summary>
	public interface IReportCompletion
	{
		event EventHandler<OperationCompletedEventArgs> OnOperationCompleted;
	}
}

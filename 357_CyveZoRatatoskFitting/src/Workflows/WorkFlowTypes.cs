using System;

namespace CyveZo.Ratatosk.Fitting.Workflows
{
	/// <summary>
	/// The kinds of workflow a <see cref="WorkFlowItem"/> sequence is created for.
	/// </summary>
	public enum WorkFlowItemType
	{
		Unknown,
		Detection,
		DirectConnection,
		Connection,
		Synchronization,
		FinalProgramming,
		WriteImage,
		WriteImageAccessory,
		AccessoryPairing,
		Reconfigure,
		StartProgram,
		StopProgram,
		SettingsTransfer
	}

	/// <summary>
	/// How a workflow item runs: alone or together with the parallel items after it, and for one
	/// or both sides.
	/// </summary>
	[Flags]
	public enum WorkFlowExecutionTypes
	{
		None = 0,
		Sequential = 1,
		Parallel = 2,
		Synchronous = 4,
		Asynchronous = 8,
		Monaural = 16,
		Binaural = 32
	}
}

namespace CyveZo.Nibelung.Communication.Base
{
	/// <summary>
	/// Used indicate how to invoked registered delegates
	/// </summary>
	internal enum InvokeMethod
	{
		/// <summary>
		/// OnCallerThread is zero, so it is the default value.
		/// </summary>
		OnCallerThread, InParallelBlocking, InParallelAsync 
	}
}

namespace Nibelung.CPD
{
	/// <summary>
	/// The reason a scan ended.
	/// </summary>
	public enum ScanStopReason
	{
		/// <summary>
		/// The scan has not stopped.
		/// </summary>
		None,
		/// <summary>
		/// Stopped by a call.
		/// </summary>
		UserStopped,
		/// <summary>
		/// The scan period ran out.
		/// </summary>
		Timeout,
		/// <summary>
		/// Stopped because of an error.
		/// </summary>
		Error,
		/// <summary>
		/// The USB device went away.
		/// </summary>
		NoahLinkDisconnected,

		/// <summary>
		/// For internal use only
		/// </summary>
		Paused,
	}
}

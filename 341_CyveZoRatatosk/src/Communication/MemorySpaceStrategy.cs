namespace CyveZo.Ratatosk.Communication
{
	/// <summary>
	/// This is the base class for a memory strategy
	/// </summary>
	/// <remarks>
	/// Note that Data is always divided into bytes and LSB is the first byte.
	/// </remarks>
	public abstract class MemorySpaceStrategy : CommunicationStrategy
	{
		/// <summary>
		/// Called by <see cref="Channel.BootPlatform"/>. Informs this strategy that the device has been rebooted
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		public virtual void DeviceHasBeenRebooted(object sender, BootEventArgs e)
		{
		}
	}
}

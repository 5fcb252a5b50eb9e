namespace CyveZo.Ratatosk.Communication
{
	/// <summary>
	/// This is the base class for a strategy detecting platforms
	/// </summary>
	public abstract class DetectPlatformStrategy : CommunicationStrategy
	{
		/// <summary>
		/// This method will detect the platform on the communication device
		/// </summary>
		/// <param name="side"></param>
		/// <returns>the detection result</returns>
		public abstract DetectPlatformResult DetectPlatform(Side side);
	}
}

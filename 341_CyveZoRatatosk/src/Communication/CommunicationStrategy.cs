namespace CyveZo.Ratatosk.Communication
{
	/// <summary>
	/// Defines the communication interface to platforms
	/// </summary>
	/// <remarks>
	/// Does not support reentrance.
	/// </remarks>
	public abstract class CommunicationStrategy
	{
		/// <summary>
		/// Gets the platform to which this communication strategy should be used for
		/// </summary>
		protected virtual IPlatform Platform { get; set; }

		/// <summary>
		/// Gets the communication device
		/// </summary>
		protected virtual CommunicationDevice Device { get; set; }

		/// <summary>
		/// Gets a value determining whether this strategy requests more information than "normally" required,
		/// <see langword="true" /> if requiring more information otherwise <see langword="false" />
		/// </summary>
		/// <remarks>Value is set to false by default, unless changed this strategy does not request more information then required.</remarks>
		public virtual bool SuperDebug { get; protected set; }

		/// <summary>
		/// Gets a value determining whether this strategy needs to fast write, <see langword="true"/> if the strategy writes with 
		/// <see cref="CommunicationSpeed.Fast"/> communication speed, otherwise <see langword="false" />
		/// </summary>
		/// <remarks>Value is set to false by default, unless changed this strategy writes using <see cref="CommunicationSpeed.Normal"/> speeds.</remarks>
		public virtual bool CanFastWrite { get; protected set; }

		/// <summary>
		/// Gets a value determining whether this strategy needs to fast read, <see langword="true"/> if the strategy reads with 
		/// <see cref="CommunicationSpeed.Fast"/> communication speed, otherwise <see langword="false" />
		/// </summary>
		/// <remarks>Value is set to false by default, unless changed this strategy reads using <see cref="CommunicationSpeed.Normal"/> speeds.</remarks>
		public virtual bool CanFastRead { get; protected set; }
	}
}

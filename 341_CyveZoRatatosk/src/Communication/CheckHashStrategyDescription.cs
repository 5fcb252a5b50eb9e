namespace CyveZo.Ratatosk.Communication
{
	using System;
	using CyveZo.Ratatosk.Communication.Properties;

	/// <summary>
	/// Describes a hash checking strategy
	/// </summary>
	internal class CheckHashStrategyDescription : CommunicationStrategyDescription<CheckHashStrategy>
	{
		/// <summary>
		/// The name space.
		/// </summary>
		internal string MemorySpace { get; private set; }

		/// <summary>
		/// Initializes a new instance of the <see cref="CheckHashStrategyDescription"/> class.
		/// </summary>
		/// <param name="type">The type of the implementing strategy.</param>
		/// <param name="attribute">The attribute for this strategy</param>
		public CheckHashStrategyDescription(Type type, ImplementsCommunicationStrategyAttribute attribute)
			: base(type, attribute)
		{
			// The attribute setter turns null into empty, so this catches an omitted SpaceName.
			// The class then fails when its description is built, not on first use.
			if (string.IsNullOrEmpty(attribute.SpaceName))
			{
				throw new CommunicationTypeException(Resources.ImplementsStrategyAttributeIsMissingSpaceName, type);
			}
			// Name of the memory space this hash check is bound to.
			MemorySpace = attribute.SpaceName;
		}
	}
}

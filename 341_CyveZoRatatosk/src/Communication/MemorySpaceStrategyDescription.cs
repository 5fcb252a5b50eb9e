namespace CyveZo.Ratatosk.Communication
{
	using System;
	using CyveZo.Ratatosk.Communication.Properties;

	/// <summary>
	/// Describes a memory strategy descriptions
	/// </summary>
	internal class MemorySpaceStrategyDescription : CommunicationStrategyDescription<MemorySpaceStrategy>
	{
		/// <summary>
		/// Gets the name of the MemorySpace
		/// </summary>
		internal string MemorySpace { get; private set; }

		/// <summary>
		/// Initializes a new instance of the <see cref="MemorySpaceStrategyDescription" /> class.
		/// </summary>
		/// <param name="type">The type.</param>
		/// <param name="attribute">The attribute.</param>
		/// <exception cref="CommunicationTypeException">when the attribute contains empty SpaceName</exception>
		public MemorySpaceStrategyDescription(Type type, ImplementsCommunicationStrategyAttribute attribute)
			: base(type, attribute)
		{
			// The attribute setter already turned null into empty, so this rejects an omitted
			// SpaceName when the description is built, before any strategy is created.
			if (string.IsNullOrEmpty(attribute.SpaceName))
			{
				throw new CommunicationTypeException(Resources.ImplementsStrategyAttributeIsMissingSpaceName, type);
			}
			// The space name this memory strategy is described under.
			MemorySpace = attribute.SpaceName;
		}
	}
}

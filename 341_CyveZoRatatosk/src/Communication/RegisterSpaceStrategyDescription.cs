namespace CyveZo.Ratatosk.Communication
{
	using System;
	using CyveZo.Ratatosk.Communication.Properties;

	/// <summary>
	/// Describes a register space strategy
	/// </summary>
	internal class RegisterSpaceStrategyDescription : CommunicationStrategyDescription<RegisterSpaceStrategy>
	{
		/// <summary>
		/// Gets the name of the RegisterSpace
		/// </summary>
		internal string RegisterSpace { get; private set; }

		/// <summary>
		/// Initializes a new instance of the <see cref="RegisterSpaceStrategyDescription"/> class.
		/// </summary>
		/// <param name="type">The type.</param>
		/// <param name="attribute">The attribute.</param>
		/// <exception cref="CommunicationTypeException">when the attribute contains empty SpaceName</exception>
		public RegisterSpaceStrategyDescription(Type type, ImplementsCommunicationStrategyAttribute attribute)
			: base(type, attribute)
		{
			// The attribute setter already turned null into empty, so this rejects an omitted
			// SpaceName when the description is built, before any strategy is created.
			if (string.IsNullOrEmpty(attribute.SpaceName))
			{
				throw new CommunicationTypeException(Resources.ImplementsStrategyAttributeIsMissingSpaceName, type);
			}
			// The space name this register strategy is described under.
			RegisterSpace = attribute.SpaceName;
		}
	}
}

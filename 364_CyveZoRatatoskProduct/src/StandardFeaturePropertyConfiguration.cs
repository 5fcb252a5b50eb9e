/*
 * Carries three configuration-bound values: an entry id, a standard feature property id, and
 * default value text.
 */
using System;

namespace CyveZo.Ratatosk.Product
{
	public class StandardFeaturePropertyConfiguration
	{
		[ConfigurationProperty]
		public Guid Id { get; internal set; }

		[ConfigurationProperty]
		public Guid StandardFeaturePropertyId { get; internal set; }

		[ConfigurationProperty]
		public string DefaultValue { get; internal set; }
	}
}

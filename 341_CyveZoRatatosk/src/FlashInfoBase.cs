using System.Collections.Generic;
using System.Linq;

namespace CyveZo.Ratatosk
{
	internal abstract class FlashInfoBase : IFlashInfo
	{
		public virtual IReadOnlyDictionary<string, string> GetDisplayProperties()
		{
			// Lists every public property by name; a property whose value is null shows as empty.
			return GetType().
						GetProperties().ToDictionary(
						p => p.Name,
						p => p.GetValue(this)?.ToString() ?? string.Empty);
		}

		public override string ToString()
		{
			return string.Join(", ",
						   GetDisplayProperties().Select(p => p.Key + ": " + p.Value));
		}
	}
}

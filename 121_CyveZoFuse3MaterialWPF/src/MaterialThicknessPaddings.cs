/*
 * Keeps an observable list of paddings and looks one up by material size.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace CyveZo.Fuse3.Material.WPF
{
	public class MaterialThicknessPaddings : ObservableCollection<MaterialThicknessPadding>
	{
		public MaterialThicknessPaddings()
		{

		}

		public MaterialThicknessPaddings(IEnumerable<MaterialThicknessPadding> collection) : base(collection) { }

		public MaterialThicknessPadding FindMaterialThicknessPaddingOrDefault(
			MaterialSizes size = MaterialSizes.Medium)
		{
			// When several entries share a size, LastOrDefault makes the last one win. If none
			// match, the last entry is used, and null is returned when the list is empty.
			var result = this.LastOrDefault(p => p.MaterialSize == size);
			if (result == null)
				result = this.LastOrDefault();
			return result;
		}
	}
}

using System.Collections.Generic;
using System.Linq;

namespace CyveZo.Fuse2.FSNotify.Support;

/// <summary>
/// The fitting programs the notifier knows; a message of a brand not among them adds one.
/// </summary>
public class BrandsCollection : List<Brand>
{
	public Brand AddBrand(int brandId, string brandName)
	{
		var brand = new Brand { BrandId = brandId, BrandName = brandName };
		Add(brand);
		return brand;
	}

	/// <summary>
	/// Whether an installed program takes web updates (the brands whose updates are polled).
	/// </summary>
	public bool AreThereAnySupportedJALLERIX() => this.Any(b => b.IsInstalled && b.IsWebUpdateEnabled() && b.AreWebUpdatesAllowed);

	public void UpdateBrandLabels() => ForEach(b => b.UpdateLabel());
}

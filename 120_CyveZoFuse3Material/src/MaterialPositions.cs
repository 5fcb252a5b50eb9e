using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace CyveZo.Fuse3.Material;

/// <summary>Represents a collection of MaterialPositions</summary>
public class MaterialPositions : ObservableCollection<MaterialPosition>
{
    /// <summary>ctor</summary>
    public MaterialPositions() { }

    /// <summary>ctor</summary>
    /// <param name="collection">MaterialPositions to initalize the list with.</param>
    public MaterialPositions(IEnumerable<MaterialPosition> collection)
        : base(collection) { }

    /// <summary>
    /// Returns the last entry matching the size; if none matches it falls back to the last entry of
    /// any size, and returns null only when the collection is empty.
    /// </summary>
    public MaterialPosition FindMaterialPositionsOrDefault(MaterialSizes size = MaterialSizes.XLarge)//Default assumption is Desktop/XLarge
    {
        var result = this.LastOrDefault(p => p.MaterialSize == size);
        result ??= this.LastOrDefault();
        return result;
    }
}

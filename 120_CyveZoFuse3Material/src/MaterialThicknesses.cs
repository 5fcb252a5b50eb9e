using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace CyveZo.Fuse3.Material;

/// <summary>Represents a collection of MaterialThicknesses</summary>
public class MaterialThicknesses : ObservableCollection<MaterialThickness>
{
    /// <summary>ctor</summary>
    public MaterialThicknesses() { }

    /// <summary>ctor</summary>
    /// <param name="collection">MaterialThicknesses to initalize the list with.</param>
    public MaterialThicknesses(IEnumerable<MaterialThickness> collection)
        : base(collection)
    { }
    /// <summary>
    /// Returns the last entry for the given size, otherwise the last entry of any size; null only
    /// when the collection is empty.
    /// </summary>
    public MaterialThickness FindMaterialThicknessOrDefault(MaterialSizes size = MaterialSizes.XLarge)//Default assumption is Desktop/XLarge
    {
        var result = this.LastOrDefault(p => p.MaterialSize == size);
        result ??= this.LastOrDefault();
        return result;
    }
}

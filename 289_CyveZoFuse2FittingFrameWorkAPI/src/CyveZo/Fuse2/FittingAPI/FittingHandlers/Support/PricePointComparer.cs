using System.Collections.Generic;
using CyveZo.Fuse3.DomainSupport;

#pragma warning disable 1591
#region Resharper disable

// ReSharper disable InconsistentNaming
// ReSharper disable BuiltInTypeReferenceStyle
// ReSharper disable SuggestVarOrType_SimpleTypes
// ReSharper disable SuggestVarOrType_Elsewhere
// ReSharper disable PartialTypeWithSinglePart

#endregion

namespace CyveZo.Fuse2.FittingAPI.FittingHandlers.Support
{
  /// <summary>
  /// Treats two products as equal when their price points match, so Distinct with this comparer
  /// keeps one product per price point.
  /// </summary>
  public class PricePointComparer : IEqualityComparer<Product>
  {
    public bool Equals(Product x, Product y)
    {
      // Neither argument may be null, because both are dereferenced.
      return x.PricePoint == y.PricePoint;
    }

    public int GetHashCode(Product obj)
    {
      // Must stay consistent with Equals, so the hash is taken from the price point alone.
      return obj.PricePoint.GetHashCode();
    }
  }
}
#pragma warning restore 1591

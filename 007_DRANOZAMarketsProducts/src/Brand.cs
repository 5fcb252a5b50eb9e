using System;
using System.Diagnostics;
using System.Collections.Generic;

namespace DRANOZA.Markets.Products;

[DebuggerDisplay("{BrandName,nq}")]
/// <summary>
/// Description of a manufacturer brand
/// </summary>
public class Brand : BaseEntity, IEquatable<Brand>
{
    #region Properties

    /// <summary>
    /// The name of the brand
    /// </summary>
    public string BrandName { get; set; } = String.Empty;

    /// <summary>
    /// The market list of this brand
    /// </summary>
    public List<Market> Markets { get; set; } = new List<Market>();

    #endregion

    #region Methods

    /// <summary>
    /// Determine if object is equal to some other object
    /// </summary>
    /// <param name="obj">The other object</param>
    /// <returns>True if we are equal</returns>
    public override bool Equals(object? obj)
    {
        return Equals(obj as Brand);
    }

    /// <summary>
    /// Brands are equal when BrandName matches exactly and case-sensitively; Markets and Id are
    /// ignored.
    /// </summary>
    public bool Equals(Brand? other)
    {
        return other is not null &&
               BrandName == other.BrandName;
    }

    /// <summary>
    /// Hashes BrandName only, to match Equals. Renaming a brand that is a set or dictionary key
    /// leaves it under its old hash.
    /// </summary>
    public override int GetHashCode()
    {
        return HashCode.Combine(BrandName);
    }

    public static bool operator ==(Brand? left, Brand? right)
    {
        return Equals(left, right);
    }

    public static bool operator !=(Brand? left, Brand? right)
    {
        return !(left == right);
    }

    #endregion
}

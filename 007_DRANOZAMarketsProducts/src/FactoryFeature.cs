/*
 * Models a device feature value within a category, with value equality over FeatureId,
 * ValueOnDevice and Category only, so Id and linked programs never affect comparison or hashing.
 */
using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace DRANOZA.Markets.Products;

[System.Diagnostics.DebuggerDisplay("{FeatureId,nq} - {ValueOnDevice,nq}")]
public class FactoryFeature : BaseEntity, IEquatable<FactoryFeature>, ICloneable
{
    public FactoryFeature()
    {
    }

    public FactoryFeatureCategory Category { get; set; }

    public string FeatureId { get; set; } = string.Empty;

    public string ValueOnDevice { get; set; } = string.Empty;

    /// <summary>
    /// Left out of JSON, so a deserialized feature starts with an empty list.
    /// </summary>
    [JsonIgnore]
    public List<FactoryProgram> FactoryPrograms { get; set; } = new(0);

    public object Clone()
    {
        // The clone keeps Id but starts with an empty FactoryPrograms list, so it still equals its
        // source.
        return new FactoryFeature
        {
            Id = Id,
            FeatureId = FeatureId,
            ValueOnDevice = ValueOnDevice,
            Category = Category
        };
    }

    public override bool Equals(object? obj) => Equals(obj as FactoryFeature);

    public bool Equals(FactoryFeature? other)
    {
        return other is not null &&
               FeatureId == other.FeatureId &&
               ValueOnDevice == other.ValueOnDevice &&
               Category == other.Category;
    }

    public override int GetHashCode() => HashCode.Combine(FeatureId, ValueOnDevice, Category);

    /// <summary>
    /// The default comparer treats two nulls as equal and one null as unequal before calling
    /// Equals.
    /// </summary>
    public static bool operator ==(FactoryFeature? left, FactoryFeature? right) => EqualityComparer<FactoryFeature>.Default.Equals(left, right);

    public static bool operator !=(FactoryFeature? left, FactoryFeature? right) => !(left == right);
}

/*
 * Holds one immutable snackbar entry with content, type, urgency, clear flag and optional tag,
 * plus a random id. Equality and hashing use only that id, so entries built from identical
 * arguments differ, while copies of one value compare equal.
 */
using System;

namespace CyveZo.Fuse3.Material;

public struct MaterialSnackbarItem : IEquatable<MaterialSnackbarItem>
{
    private readonly string _Id; //to make it an immutable list of an immutable struct. This way no two entries will have the same id
    public object SnackbarItem { get; }
    public object? Tag { get; }
    public SnackbarTypes SnackbarType { get; }
    public bool IsUrgent { get; }
    public bool IsClear { get; }

    public MaterialSnackbarItem(
        object snackbarItem,
        SnackbarTypes snackbarType,
        bool isUrgent = false,
        bool isClear = false,
        object? tag = null
    )
    {
        // A new GUID string per call; no other field affects equality.
        _Id = Guid.NewGuid().ToString();

        SnackbarItem = snackbarItem;
        SnackbarType = snackbarType;
        IsUrgent = isUrgent;
        IsClear = isClear;
        Tag = tag;
    }

    public static MaterialSnackbarItem ClearMaterialSnackbarItems()
    {
        // Null content, urgent and clear; each call gives a distinct item.
        return new MaterialSnackbarItem(null!, SnackbarTypes.KeepOpen, true, true, null);
    }

    public static MaterialSnackbarItem CloseMaterialSnackbarItems()
    {
        // Differs from the clear item only in IsClear being false.
        return new MaterialSnackbarItem(null!, SnackbarTypes.KeepOpen, true, false, null);
    }

    #region Implementation of IEquatable<MaterialSnackbarItem>

    public bool Equals(MaterialSnackbarItem other)
    {
        return other._Id == _Id;
    }

    public override bool Equals(object? obj)
    {
        if (obj is MaterialSnackbarItem item)
        {
            return Equals(item);
        }

        return false;
    }

    public override int GetHashCode()
    {
        unchecked
        {
            var hashCode = 13;
            // Seed 13, times 7, plus the id hash; unchecked lets overflow wrap rather than throw.
            hashCode = hashCode * 7 + _Id.GetHashCode();
            return hashCode;
        }
    }

    public static bool operator ==(MaterialSnackbarItem left, MaterialSnackbarItem right)
    {
        return left.Equals(right);
    }

    public static bool operator !=(MaterialSnackbarItem left, MaterialSnackbarItem right)
    {
        return !(left == right);
    }

    #endregion
}

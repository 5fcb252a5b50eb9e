/*
 * Pairs a value of T with a display ObjectName; neither can change after construction. Two items
 * are equal when both parts are equal, so a fresh item can match one already in a list.
 */
using System.Collections.Generic;

using CyveZo.XPlatform.Common;

namespace CyveZo.Fuse2.Pediatrics.Support
{
    public class NamedTypeItem<T>
    {
        #region Properties

        public T Type { get; }

        public ObjectName Name { get; }

        #endregion

        #region Constructors

        public NamedTypeItem(T type, ObjectName name)
        {
            Type = type;
            Name = name;
        }

        #endregion

        #region System.object base overrides

        public override bool Equals(object obj)
        {
            bool isEqual = false;

            if (obj is NamedTypeItem<T>)
            {
                NamedTypeItem<T> item = (NamedTypeItem<T>)obj;
                isEqual = EqualityComparer<ObjectName>.Default.Equals(item.Name, Name) && item.Type.Equals(Type);
            }

            return isEqual;
        }

        public override int GetHashCode()
        {
            // The hash is built from the same two parts that Equals compares, so equal items get
            // equal hashes.
            int hashCode = 1068883890;
            hashCode = hashCode * -1521134295 + Type.GetHashCode();
            hashCode = hashCode * -1521134295 + EqualityComparer<ObjectName>.Default.GetHashCode(Name);
            return hashCode;
        }

        public override string ToString()
        {
            // A null Name falls back to the text of the type value.
            return (Name?.ToString()) ?? Type.ToString();
        }
        #endregion
    }
}

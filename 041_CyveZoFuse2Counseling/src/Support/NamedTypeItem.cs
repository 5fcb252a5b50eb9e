using System.Collections.Generic;

using CyveZo.XPlatform.Common;

namespace CyveZo.Fuse2.Counseling.Support
{
	///<summary>
	///This generic class encapuslates some type and adds a name tag to it.
	///</summary>
	///<remarks>
    /// This class can be useful for encapsulating enumerations.
	///</remarks>
	public class NamedTypeItem<T>
	{
		public T Type { get; }
		public ObjectName Name { get; }

		public NamedTypeItem(T type, ObjectName name)
		{
			Type = type;
			Name = name;
		}

		/// <summary>
		/// Equal when both the names, compared with ObjectName's default comparer, and the Types
		/// are equal.
		/// </summary>
		public override bool Equals(object obj)
		{
			var result = false;

			if (obj is NamedTypeItem<T>)
			{
				var o = (NamedTypeItem<T>)obj;
				result = EqualityComparer<ObjectName>.Default.Equals(o.Name, Name) && o.Type.Equals(Type);
			}

			return result;
		}

		/// <summary>
		/// Combines the same two fields that Equals compares, so equal items hash alike.
		/// </summary>
		public override int GetHashCode()
		{
			var hashCode = 1068883890;
			hashCode = hashCode * -1521134295 + Type.GetHashCode();
			hashCode = hashCode * -1521134295 + EqualityComparer<ObjectName>.Default.GetHashCode(Name);
			return hashCode;
		}

		public override string ToString()
		{
			// Falls back to the Type's text when Name is null.
			return Name?.ToString() ?? Type.ToString();
		}
	}
}

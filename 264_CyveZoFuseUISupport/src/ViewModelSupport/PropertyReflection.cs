/*
 * Sets or reads a named public property by reflection on each item's runtime type;
 * UpdateProperties applies UpdateProperty to every item of a non-null sequence.
 */
namespace CyveZo.Fuse.UI.Support.ViewModelSupport
{
	using System.Collections.Generic;
	using System.Reflection;

	public static class PropertyReflection
	{
		public static void UpdateProperties<T, U>(IEnumerable<T> items, string property, U value)
		{
			if (items != null)
			{
				foreach (var item in items)
				{
					UpdateProperty(item, property, value);
				}
			}
		}

		public static void UpdateProperty<T, U>(T item, string property, U value)
		{
			var propInfo = GetPropertyInfo(item, property);
			// The property type must equal U exactly, so an int property given a long, or a
			// base-typed property given a derived-typed U, is skipped without error.
			if (propInfo != null && propInfo.PropertyType == typeof(U))
			{
				propInfo.SetValue(item, value, null);
			}
		}

		public static PropertyInfo GetPropertyInfo<T>(T item, string property)
		{
			if (item == null || string.IsNullOrWhiteSpace(property))
			{
				return null;
			}

			return item.GetType().GetProperty(property);
		}

		public static object GetPropertyValue<T>(T item, string property)
		{
			var propInfo = GetPropertyInfo(item, property);
			return propInfo != null ? propInfo.GetValue(item, null) : null;
		}
	}
}

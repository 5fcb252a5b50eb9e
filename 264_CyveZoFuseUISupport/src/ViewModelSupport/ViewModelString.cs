/*
 * Fills a bindable hash of ObjectName strings from the public fields of a constants class, looking
 * up each field value as a string id through the string service and keying the result by field
 * name. Fields that already hold a key/ObjectName tuple are added under the tuple's own key.
 * GetString fetches single ids on demand, and GetPhysicalString turns a missing or empty result
 * into an empty string.
 */
namespace CyveZo.Fuse.UI.Support.ViewModelSupport
{
	using System;
	using CyveZo.Fuse3.Collections;
	using System.Collections.Generic;
	using System.Linq;
	using CyveZo.Fuse.Common;
	using CyveZo.Fuse.Library.StringService;

	public class ViewModelString
	{
		public IStringServiceManager StringService { get; set; }

		public BindableHash<ObjectName> Strings { get; private set; }

		public ViewModelString()
			: this(null)
		{
		}

		public ViewModelString(IStringServiceManager stringService)
		{
			StringService = stringService;
			Strings = new BindableHash<ObjectName>();
		}

		public void AddStrings(Type constantClass)
		{
			// Without a string service, loading goes on only in design mode, where each id-based
			// entry is stored with a null value.
			if (constantClass == null || (!DesignerUtility.IsInDesignMode && StringService == null))
			{
				return;
			}

			var fieldInfos = constantClass.GetFields().Where(fi => fi != null);
			foreach (var fieldInfo in fieldInfos)
			{
				var value = fieldInfo.GetValue(null);
				if (value != null)
				{
					if (value is Tuple<string, ObjectName>)
					{
						Strings.AddTuple((Tuple<string, ObjectName>)value);
					}
					else
					{
						Strings.Add(fieldInfo.Name, StringService != null ? StringService.GetString(value as string) : null);
					}
				}
			}
		}

		public void RemoveStrings(Type constantClass)
		{
			if (constantClass == null || (!DesignerUtility.IsInDesignMode && StringService == null))
			{
				return;
			}

			var fieldInfos = constantClass.GetFields().Where(fi => fi != null);
			foreach (var fieldInfo in fieldInfos)
			{
				var value = fieldInfo.GetValue(null);
				// Tuple entries stay, since only field-name keys are removed here.
				if (value != null && !(value is Tuple<string, ObjectName>))
				{
					Strings.Remove(fieldInfo.Name);
				}
			}
		}

		public void ClearStrings()
		{
			if (Strings != null)
			{
				Strings.Clear();
			}
		}

		public ObjectName GetString(string stringId)
		{
			if (!string.IsNullOrEmpty(stringId) && StringService != null)
			{
				return StringService.GetString(stringId);
			}

			return null;
		}

		public string GetPhysicalString(string stringId)
		{
			var objectName = GetString(stringId);
			return objectName != null && !string.IsNullOrEmpty(objectName.StringValue)
				? objectName.StringValue
				: string.Empty;
		}
	}
}

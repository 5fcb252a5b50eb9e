/*
 * Turns enum values into text taken from their EnumMember attribute, and looks up an enum member
 * by comparing those attribute values against the value's name, using reflection over the enum's
 * public fields in both directions.
 */
using System;
using System.Linq;
using System.Runtime.Serialization;

namespace DRANOZA.Web.Automation;

public static class EnumMemberExtensions
{
	public static string ToEnumMemberAttributeString<T>(this T value) where T : Enum
	{
		// GetField finds a field only when ToString gives a single member name, so an undefined
		// number yields null here and the name fallback is used.
		var attribute = value.GetType()
            .GetField(value.ToString())
            ?.GetCustomAttributes(typeof(EnumMemberAttribute), true)
            ?.SingleOrDefault() as EnumMemberAttribute;
		
		var result = attribute == null ? value.ToString() : attribute.Value;
        
		// A null or whitespace-only attribute Value becomes an empty string.
		if (string.IsNullOrWhiteSpace(result)) result = string.Empty;
		
		return result;
	}
	
	public static T ToEnum<T>(this T value) where T : Enum
	{
		var type = typeof(T);
		
		foreach (var name in Enum.GetNames(type))
		{
			var attribute = value.GetType()
	            .GetField(name)
	            ?.GetCustomAttributes(typeof(EnumMemberAttribute), true)
	            ?.SingleOrDefault() as EnumMemberAttribute;
			
			if (attribute?.Value == value.ToString())
			{
				return (T)Enum.Parse(type, name);
			}
		}
		
		// With no matching attribute, the enum's zero value is returned.
		return default(T);
	}
}

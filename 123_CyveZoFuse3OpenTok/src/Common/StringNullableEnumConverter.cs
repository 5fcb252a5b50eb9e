/*
 * JSON.NET converter that reads enums from strings or numbers and writes them as strings, for both
 * plain and nullable enum types. Reading accepts a case-insensitive member name or a defined
 * integer. Anything else gives null for nullable targets, and an Undefined-style or lowest-valued
 * member otherwise. Writing prefers the EnumMember attribute text found by GetEnumMemberAttrValue,
 * then the member name, with its first letter optionally lowercased.
 */
#nullable enable
using Newtonsoft.Json;
using System;
using System.Linq;
using System.Runtime.Serialization;

namespace CyveZo.Fuse3.OpenTok.Common
{
    public class StringNullableEnumConverter : JsonConverter
    {
        /// <summary>
        /// Only used when writing a value that has no EnumMember text; reading ignores it.
        /// </summary>
        public bool IsCamelCaseText { get; set; }

        /// <summary>
        /// The parameterless form, which a JsonConverter attribute without arguments creates, turns
        /// camel casing on.
        /// </summary>
        public StringNullableEnumConverter() : this(true)
        {
        }

        public StringNullableEnumConverter(bool isCamelCaseText)
        {
            IsCamelCaseText = isCamelCaseText;
        }

        public override bool CanConvert(Type objectType)
        {
            if (IsNullableType(objectType))
            {
                return Nullable.GetUnderlyingType(objectType).IsEnum;
            }
            return objectType?.IsEnum == true;
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            object? enumValue = null;

            var isNullable = IsNullableType(objectType);
            var enumType = isNullable ? Nullable.GetUnderlyingType(objectType) : objectType;
            if (enumType != null)
            {
                var enumVals = Enum.GetNames(enumType);
                if (enumVals != null && enumVals.Length > 0)
                {
                    if (reader != null)
                    {
                        // Compares against member names, not EnumMember values: "auto" finds Auto
                        // by ignoring case, but "Undefined" finds no name in these enums.
                        if (reader.TokenType == JsonToken.String)
                        {
                            var enumText = reader.Value?.ToString();

                            if (!string.IsNullOrEmpty(enumText))
                            {
                                var val = enumVals.Where(p => string.Equals(p, enumText, StringComparison.OrdinalIgnoreCase)).FirstOrDefault();
                                if (val != null)
                                    enumValue = Enum.Parse(enumType, val);
                            }
                        }
                        else if (reader.TokenType == JsonToken.Integer)
                        {
                            // The (int[]) cast holds for int-backed enums. Example with
                            // OpenTokFitMode: 1 is among {0,1,2} and parses to Contain; 7 is not,
                            // so enumValue stays null.
                            var enumIntVal = Convert.ToInt32(reader.Value);
                            var intVals = (int[])Enum.GetValues(enumType);
                            if (intVals.Contains(enumIntVal))
                                enumValue = Enum.Parse(enumType, enumIntVal.ToString());
                        }
                    }

                    if (enumValue == null && !isNullable)
                    {
                        // The enums here spell their member "Undefinded", so that spelling is
                        // matched as well before falling back to the first declared member.
                        var undefinedText = enumVals.Where(p => string.Equals(p, "Undefined", StringComparison.OrdinalIgnoreCase) || string.Equals(p, "Undefinded", StringComparison.OrdinalIgnoreCase)).FirstOrDefault();
                        // Enum.GetNames orders names by value, so an enum with no Undefined-style
                        // member falls back to its lowest-valued member.
                        if (undefinedText == null)
                            undefinedText = enumVals.First();
                        enumValue = Enum.Parse(enumType, undefinedText);
                    }
                }
            }

            // Null comes back for a nullable target without a match, a null objectType, or an enum
            // with no members.
            return enumValue!;
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            if (writer != null)
            {
                if (value == null)
                {
                    writer.WriteNull();
                    return;
                }

                // A boxed nullable enum arrives as its underlying enum, so GetType already gives
                // the enum type here.
                var enumType = value.GetType();
                var isNullable = IsNullableType(enumType);
                var actualEnumType = isNullable ? Nullable.GetUnderlyingType(enumType) : enumType;
                var strVal = GetEnumMemberAttrValue(actualEnumType, value);
                if (!string.IsNullOrWhiteSpace(strVal))
                {
                    writer.WriteValue(strVal);
                    return;
                }

                // The fallback text is the member name, or the number as text for an undefined
                // value; with camel casing, a name like Contain would become contain.
                strVal = value.ToString();
                if (IsCamelCaseText && !string.IsNullOrWhiteSpace(strVal))
                {
                    var arr = strVal.ToCharArray();
                    arr[0] = char.ToLower(arr[0]);
                    strVal = new string(arr);
                }
                writer.WriteValue(strVal);
            }
        }

        public string? GetEnumMemberAttrValue(Type? enumType, object? enumVal)
        {
            string? resultVal = default;
            if (enumType != null && enumVal != null)
            {
                // Looks the member up by the value's ToString name: an undefined value such as
                // (OpenTokFitMode)7 gives "7", finds no member and yields null.
                var memInfo = enumType.GetMember(enumVal.ToString());
                if (memInfo != null && memInfo.Length > 0)
                {
                    var enumValueMemberAttr = memInfo[0]?.GetCustomAttributes(false)?.OfType<EnumMemberAttribute>()?.FirstOrDefault();
                    if (enumValueMemberAttr != null)
                        resultVal = enumValueMemberAttr.Value;
                }
            }
            return resultVal;
        }

        private bool IsNullableType(Type? t)
        {
            return t != null && t.IsGenericType && t.GetGenericTypeDefinition() == typeof(Nullable<>);
        }
    }

}

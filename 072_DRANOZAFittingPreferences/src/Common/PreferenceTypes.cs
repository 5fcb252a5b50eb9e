/*
 * String tags naming preference value types; the integer tag's text is "Int", not "Integer".
 */
namespace DRANOZA.Fitting.Preferences.Common
{
    public class PreferenceTypes
    {
        public const string Boolean = "Boolean";
        public const string Integer = "Int";
        public const string String = "String";
        public const string Enum = "Enum";
    }
}

/*
 * Shared constants: file extensions used to find assembly .config files, the XML element and
 * attribute names read from settings files, and the separator that joins string-array values into
 * one string.
 */
namespace CyveZo.XPlatform.Configuration.Common;

/// <summary>
/// Common Config File Group
/// </summary>
public static class ConfigurationCommon
{
    public const string DLL_EXTENTION = ".dll";
    public const string EXE_EXTENTION = ".exe";
    public const string CONFIG_EXTENTION = ".config";
    public const string SEPARATOR = "§!§";
    public const string XML_ELEMENT_SETTINGS = "setting";
    public const string XML_ATTRIBUTE_NAME = "name";
    public const string XML_ELEMENT_VALUE = "value";
    public const string XML_ELEMENT_ARRAY_OF_STRINGS = "ArrayOfString";
    public const string XML_ELEMENT_STRING = "string";
}

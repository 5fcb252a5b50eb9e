using CyveZo.XPlatform.Configuration.Common;

using System.Collections.Concurrent;
using System.Reflection;
using System.Xml.Linq;


namespace CyveZo.XPlatform.Configuration;
/// <summary>
/// Dictionary of settings read from a legacy settings XML file; array values are stored as one
/// string joined by SEPARATOR.
/// </summary>
public class XPlatformSettings :Dictionary<string, string>
{
    internal XPlatformSettings(string path)
    {
        // Every "setting" element must carry a name attribute and a value child; otherwise the
        // constructor throws.
        var xDoc= XElement.Load(path);
        foreach(var element in xDoc.Descendants(ConfigurationCommon.XML_ELEMENT_SETTINGS))
        {
            var key = element.Attribute(ConfigurationCommon.XML_ATTRIBUTE_NAME).Value;
            var firstValue = element.Descendants(ConfigurationCommon.XML_ELEMENT_VALUE).ElementAt(0);
            string value;
            //the element is a list of strings
            if(firstValue.Descendants(ConfigurationCommon.XML_ELEMENT_ARRAY_OF_STRINGS).Count() != 0)
            {
                var list = firstValue.Descendants(ConfigurationCommon.XML_ELEMENT_STRING).Select(x2 => x2.Value.Trim()).ToArray();
                // With SEPARATOR, the items "a" and "b" are stored as "a§!§b" and split back by
                // Value<T>.
                value= string.Join(ConfigurationCommon.SEPARATOR, list);
            }
            //the element is single string
            else { value = element.Descendants(ConfigurationCommon.XML_ELEMENT_VALUE).ElementAt(0).Value.Trim(); }

            // A duplicate setting name throws ArgumentException from Dictionary.Add.
            Add(key, value);
        }
    }

    /// <summary>
    /// Checks if a key exists in the dictionary and the value is not null or empty.
    /// </summary>
    /// <param name="key">The key to check.</param>
    /// <returns></returns>
    public bool SafeContainsKey(string key) => ContainsKey(key) && !string.IsNullOrWhiteSpace(this[key]);

    /// <summary>
    /// Reads the setting associated with the key.
    /// </summary>
    /// <typeparam name="T">Type of the returned value. The strings from the config file are converted.</typeparam>
    /// <param name="key">The key to find.</param>
    /// <returns>The converted value.</returns>
    public T Value<T>(string key)
    {
        T returnvalue = default;
        if (typeof(T) == typeof(byte))//b
            returnvalue= Cast<T>(Convert.ToByte(this[key]));
        else if (typeof(T) == typeof(sbyte))//sb
            returnvalue = Cast<T>(Convert.ToSByte(this[key]));
        else if (typeof(T) == typeof(short))//16
            returnvalue = Cast<T>(Convert.ToInt16(this[key]));
        else if (typeof(T) == typeof(ushort))//u16
            returnvalue = Cast<T>(Convert.ToUInt16(this[key]));
        else if (typeof(T) == typeof(int))//32
            returnvalue = Cast<T>(Convert.ToInt32(this[key]));
        else if (typeof(T) == typeof(uint))//u32
            returnvalue = Cast<T>(Convert.ToUInt32(this[key]));
        else if (typeof(T) == typeof(long))//64
            returnvalue = Cast<T>(Convert.ToInt64(this[key]));
        else if (typeof(T) == typeof(ulong))//u64
            returnvalue = Cast<T>(Convert.ToUInt64(this[key]));
        else if (typeof(T) == typeof(double))//d
            returnvalue = Cast<T>(Convert.ToDouble(this[key]));
        else if (typeof(T) == typeof(float))//s
            returnvalue = Cast<T>(Convert.ToSingle(this[key]));
        else if (typeof(T) == typeof(bool))//b
            returnvalue = Cast<T>(Convert.ToBoolean(this[key]));
        else if (typeof(T) == typeof(string))//s
            returnvalue = Cast<T>(this[key]);
        else if (typeof(T).IsEnum)
            returnvalue = (T)Enum.Parse(typeof(T), this[key]);
        else if (typeof(T) == typeof(System.Collections.Specialized.StringCollection))
        {
            var list = new System.Collections.Specialized.StringCollection();
            // SEPARATOR is used as a regex pattern; it holds no regex metacharacters, so it
            // matches literally.
            var listV = System.Text.RegularExpressions.Regex.Split(this[key] , ConfigurationCommon.SEPARATOR);
            list.AddRange(listV);
            returnvalue = Cast<T>(list);
        }
        else if (typeof(T) == typeof(string[]))
            returnvalue = Cast<T>(System.Text.RegularExpressions.Regex.Split(this[key] , ConfigurationCommon.SEPARATOR));
        else
            throw new ArgumentOutOfRangeException(typeof(T).Name);
        return returnvalue;
    }

    /// <summary>
    /// Reads the setting associated with the key and returns the defaultvalue when it does not exist or
    /// an exception occurs.
    /// </summary>
    /// <typeparam name="T">Type of the returned value. The strings from the config file are converted.</typeparam>
    /// <param name="key">The key to find.</param>
    /// <param name="defaultValue">The value returned when the setting does not exist.</param>
    /// <returns>The converted value or the default value.</returns>
    public T ValueOrDefault<T>(string key, T defaultValue)
    {
        T temp = defaultValue;
        if (SafeContainsKey(key))
        {
            try
            {
                temp = Value<T>(key);
            }
            catch { }
        }
        return temp;
    }
    private void Add(string key, string value)=>base.Add(key,value);
    private T Cast<T>(object o)=>(T)o;
}
/// <summary>
/// Provides access to the settings inside a config file.
/// </summary>
public static class XPlatformConfiguration
{
    /// <summary>
    /// The Calling Assembly's Settings (.config)
    /// </summary>
    /// <returns></returns>
    public static XPlatformSettings GetSettings()
    {
        // GetCallingAssembly means the caller's own .config is loaded; if this call is inlined
        // into another method, the assembly can differ.
        string path = $"{Assembly.GetCallingAssembly().Location}{ConfigurationCommon.CONFIG_EXTENTION}";
        // Check-then-set is not atomic, so two threads may each parse the file; the last write
        // wins.
        if (!Sets.ContainsKey(path))
        {
            Sets[path] =new XPlatformSettings(path);
        }
        return Sets[path];
    }
    /// <summary>
    /// Try to Get the config for a specified Assembly Name, searching the directory and its subfolders.
    /// </summary>
    /// <param name="assemblyName">The assembly name</param>
    /// <param name="path">The directory to search, or null for base directory</param>
    /// <returns></returns>
    public static XPlatformSettings TryGetSettings(string assemblyName,string path = null)
    {
        XPlatformSettings ret = null;
        if(!string.IsNullOrWhiteSpace(assemblyName))
        {
            var fileName = System.IO.Path.GetFileName(assemblyName);
            // Strips known extensions in this order, so "App.dll", "App.exe.config" and "App" all
            // reduce to "App".
            fileName = NewName(fileName, ConfigurationCommon.DLL_EXTENTION );
            fileName = NewName(fileName, ConfigurationCommon.EXE_EXTENTION);
            fileName = NewName(fileName, $"{ConfigurationCommon.DLL_EXTENTION}{ConfigurationCommon.CONFIG_EXTENTION}" );
            fileName = NewName(fileName, $"{ConfigurationCommon.EXE_EXTENTION}{ConfigurationCommon.CONFIG_EXTENTION}");

            var fileNameDll = fileName + $"{ConfigurationCommon.DLL_EXTENTION}{ConfigurationCommon.CONFIG_EXTENTION}" ;
            var fileNameExe = fileName + $"{ConfigurationCommon.EXE_EXTENTION}{ConfigurationCommon.CONFIG_EXTENTION}" ;
            if(string.IsNullOrWhiteSpace(path))
            {
                path = System.AppDomain.CurrentDomain.BaseDirectory;
            }
            // Searches all subfolders and takes the first name match, so with copies in several
            // folders the one returned depends on enumeration order.
            var files = System.IO.Directory.GetFiles(path, $"*{ConfigurationCommon.CONFIG_EXTENTION}",System.IO.SearchOption.AllDirectories);
            string match = files.FirstOrDefault(f => 
            {
                var fn = System.IO.Path.GetFileName(f); 
                return fn == fileNameExe || fn == fileNameDll; 
            }
            );

            if(!string.IsNullOrWhiteSpace(match))
            {
                if(!Sets.ContainsKey(match))
                {
                    ret = Sets[match]= new XPlatformSettings(match);
                }
                else { ret = Sets[match]; }
            }
            
        }
        return ret;
    }
    private static string NewName(string assemblyName, string endsWith)
    {
        string ret = assemblyName;
        if (endsWith != null)
        {
            if (ret?.EndsWith(endsWith)==true)
            {
                ret = ret.Substring(0,ret.Length-endsWith.Length);
            }
        }
        return ret;
    }
    private static readonly ConcurrentDictionary<string, XPlatformSettings> Sets = new ConcurrentDictionary<string, XPlatformSettings>();
}

/// <summary>
/// Common Config File Group
/// </summary>
public static class ConfigurationCommon
{
    public const string DLL_EXTENTION = ".dll";
    public const string EXE_EXTENTION = ".exe";
    public const string CONFIG_EXTENTION = ".config";
    /// <summary>
    /// Must match the value in Common.ConfigurationCommon, since files are written and read through
    /// either class.
    /// </summary>
    public const string SEPARATOR = "§!§";
    public const string XML_ELEMENT_SETTINGS = "setting";
    public const string XML_ATTRIBUTE_NAME = "name";
    public const string XML_ELEMENT_VALUE = "value";
    public const string XML_ELEMENT_ARRAY_OF_STRINGS = "ArrayOfString";
    public const string XML_ELEMENT_STRING = "string";
}

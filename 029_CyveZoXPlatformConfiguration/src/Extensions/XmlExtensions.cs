using CyveZo.XPlatform.Configuration.Models;

using System.Xml.Serialization;

namespace CyveZo.XPlatform.Configuration.Extensions; 

public static class XmlExtensions
{
    /// <summary>
    /// Writes the configuration to XML format.
    /// <br/>
    /// if stringWriter is null, uses Encoding.UTF8
    /// </summary>
    /// <param name="configuration"></param>
    /// <param name="stringWriter"></param>
    ///     <returns>The XML representation of the configuration</returns>
    public static string ToXmlString(this AppConfigConfiguration configuration, StringWriter stringWriter = null)
    {
        string ret = string.Empty;
        if (stringWriter == null)
        {

            using(StringWriter sw = new Utf8StringWriter())
            {
                ret = ToXmlString<AppConfigConfiguration>(configuration, sw);
            }
        }
        else
        {
            ret = ToXmlString<AppConfigConfiguration>(configuration, stringWriter);
        }
        return ret;

    }



    /// <summary>
    /// Writes the given object instance to an XML string.
    /// <para>Object type must have a parameterless constructor.</para>
    /// 
    /// <para>Only Public properties and variables will be written to the XML. These can be any
    /// type though, even other classes. If there are public properties/variables that you do not
    /// want written, decorate them with the [XmlIgnore] attribute.</para>
    /// 
    /// <para>Object type must have a parameterless constructor.</para>
    /// </summary>
    /// <typeparam name="T">The type of object being written to XML.</typeparam>
    /// <param name="value">The object instance being written to XML.</param>
    /// <param name="stringWriter">the result is empty if this is null.</param>
    /// <returns></returns>
    public static string ToXmlString<T>(T value, StringWriter stringWriter = null)
    {
        string ret = string.Empty;
        if (stringWriter != null)
        {
            XmlSerializerNamespaces ns = new XmlSerializerNamespaces();
            // An empty prefix and namespace stop XmlSerializer from emitting the xsi and xsd
            // declarations on the root.
            ns.Add(string.Empty, string.Empty);
            XmlSerializer serializer = new XmlSerializer(typeof(T));
            serializer.Serialize(stringWriter, value, ns);
            // Returns the whole writer contents, including anything written before this call.
            ret = stringWriter.ToString();
        }
        return ret;
    }
}

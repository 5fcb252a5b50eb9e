/*
 * StringWriter that reports UTF-8 instead of its default UTF-16, so serialized XML declares UTF-8.
 */
using System.Text;

namespace CyveZo.XPlatform.Configuration.Extensions; 

public class Utf8StringWriter : StringWriter
{
    public override Encoding Encoding => Encoding.UTF8;
}

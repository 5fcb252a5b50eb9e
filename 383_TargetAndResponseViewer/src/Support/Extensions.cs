/*
 * Extension methods that turn an XML or JSON string into an object of type T, using XmlSerializer
 * or Json.NET. Any exception raised along the way is rethrown as an InvalidOperationException,
 * with the original kept as the inner exception.
 */
using Newtonsoft.Json;
using System;
using System.IO;
using System.Xml.Serialization;

namespace TargetAndResponseViewer.Support
{
    public static class Extensions
    {
        #region *** Public Methods ***

        // Extension method to Deserialize xml string into any object
        public static T DeserializeXmlAs<T>(this string xmlString) where T : class, new()
        {
            T result = default(T);
            try
            {
                // The serializer is created inside the try, so a type that XmlSerializer cannot
                // handle also surfaces as the invalid-xml error.
                var serializer = new XmlSerializer(typeof(T));
                using (var reader = new StringReader(xmlString))
                {
                    result = (T)serializer.Deserialize(reader);
                }
            }
            catch (Exception ex)
            {
                throw new InvalidOperationException("The provided string is not a valid xml string", ex);
            }

            return result;
        }

        // Extension method to Deserialize json string into any object
        public static T DeserializeJsonAs<T>(this string jsonString) where T : class, new()
        {
            var result = default(T);
            try
            {
                // JsonConvert returns null for input such as the literal null, and that null is
                // passed back without an error.
                result = JsonConvert.DeserializeObject<T>(jsonString);
            }
            catch (Exception ex)
            {
                throw new InvalidOperationException("The provided string is not a valid json string", ex);
            }

            return result;
        }

        #endregion
    }
}

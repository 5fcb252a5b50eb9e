/*
 * Converts a Certificate to and from text. Its ToBytes output goes through ArrayStringSerializer,
 * and on the way back the recovered bytes are parsed with Certificate.Parse over a MemoryStream.
 * Serialize and Deserialize offer the same conversion through the untyped ValueSerializer API.
 */
using System;
using System.IO;
using System.Linq;
using CyveZo.Ratatosk.Properties;

namespace CyveZo.Ratatosk.NvramLayout
{
    public class CertificateSerializer : ValueSerializer, IStringSerializer<Certificate>
    {
        public override string Serialize(object value)
        {
            // A non-Certificate value makes the cast throw InvalidCastException. Null passes the
            // cast and is then rejected in ToString with an ArgumentException.
            return ToString((Certificate)value);
        }

        public override object Deserialize(string text)
        {
            return FromString(text);
        }

        /// <summary>
        ///     Converts the instance to it's string form
        /// </summary>
        /// <param name="instance"></param>
        /// <returns></returns>
        public string ToString(Certificate instance)
        {
            if (instance == null)
            {
                throw new ArgumentException(Resources.NullIsNotValid, nameof(instance));
            }

            return ArrayStringSerializer.ToString(instance.ToBytes());
        }

        public Certificate FromString(string text)
        {
            // Null and empty text both raise ArgumentException, with different messages, before
            // any bytes are parsed.
            if (text == null)
            {
                throw new ArgumentException(Resources.NullIsNotValid, nameof(text));
            }
            if (text.Equals(string.Empty))
            {
                throw new ArgumentException(Resources.NonEmptyStringRequired, nameof(text));
            }

            var bytes = ((byte[])ArrayStringSerializer.FromString(text, typeof(byte))).ToArray();

            using (var stream = new MemoryStream(bytes))
            {
                var certificate = Certificate.Parse(stream);

                return certificate;
            }
        }

    }
}

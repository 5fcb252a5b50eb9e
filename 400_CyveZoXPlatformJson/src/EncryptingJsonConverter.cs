using System;
using System.Text;
using CyveZo.XPlatform.Encryption;
using Newtonsoft.Json;

namespace CyveZo.XPlatform.Json
{
    /// <summary>
    /// Writes a string property as its AES cipher (base64) and reads it back, with the password
    /// and salt that <see cref="EncryptedStringPropertyResolver"/> hands in.
    /// </summary>
    public class EncryptingJsonConverter : JsonConverter
    {
        private readonly byte[] _Password;
        private readonly byte[] _Salt;

        public EncryptingJsonConverter(string name)
            : this(name, null, null)
        {
        }

        public EncryptingJsonConverter(string name, byte[] password, byte[] salt)
        {
            Name = name;
            _Password = password;
            _Salt = salt;
        }

        /// <summary>
        /// The name of the property the converter stands on.
        /// </summary>
        public string Name { get; }

        public override bool CanConvert(Type objectType) => objectType == typeof(string);

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            var cipher = reader.Value as string;
            if (cipher == null)
                return null;

            var plain = new CyveZoAesEncryption().DecryptAsync(Convert.FromBase64String(cipher), _Password, _Salt).GetAwaiter().GetResult();
            return Encoding.UTF8.GetString(plain);
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            if (value == null)
            {
                writer.WriteNull();
                return;
            }

            var cipher = new CyveZoAesEncryption().EncryptAsync(Encoding.UTF8.GetBytes((string)value), _Password, _Salt).GetAwaiter().GetResult();
            writer.WriteValue(Convert.ToBase64String(cipher));
        }
    }
}

using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace CyveZo.XPlatform.Json
{
    /// <summary>
    /// Gives every property marked with <see cref="EncryptingJsonConverter"/> a converter that
    /// encrypts with this resolver's password and salt.
    /// </summary>
    public class EncryptedStringPropertyResolver : DefaultContractResolver
    {
        private readonly byte[] _Password;
        private readonly byte[] _Salt;

        public EncryptedStringPropertyResolver(byte[] password, byte[] salt)
        {
            _Password = password;
            _Salt = salt;
        }

        protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
        {
            var property = base.CreateProperty(member, memberSerialization);
            if (property.Converter is EncryptingJsonConverter converter)
            {
                property.Converter = new EncryptingJsonConverter(converter.Name, _Password, _Salt);
            }

            return property;
        }
    }
}

/*
 * Holds an access token and a refresh token as SecureString values, and lets Json.NET serialize
 * them through char-array properties written under the names AccessToken and RefreshToken. When a
 * JSON value is read, the setter disposes the previous SecureString, stores a new one built from
 * the array, and zeroes the array. Clone builds its copy through a JSON round trip. Dispose
 * releases both strings.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using CyveZo.XPlatform.Helpers;
using CyveZo.XPlatform.Helpers.Extensions;
using System;
using System.Security;

namespace CyveZo.XPlatform.CloudCommonData;

public class SecureToken : BaseToken, IDisposable
{

    [JsonIgnore]
    public SecureString AccessToken { get; private set; }

    [JsonIgnore]
    public SecureString RefreshToken { get; private set; }

    [JsonProperty(nameof(AccessToken))]
    [JsonConverter(typeof(CharArrayJsonConverter))]
    public char[] AccessTokenChars
    {
        get { return AccessToken.ToUnsecureCharArray(false); }
        set
        {
            // The token owns its SecureString, so the old one is disposed before it is replaced.
            AccessToken?.Dispose();
            AccessToken = value.ToSecureString(false);
            // Zeroes the caller's array once it has been copied, so that array holds no plain-text
            // characters afterwards.
            Array.Clear(value, 0, value.Length);
        }
    }

    [JsonProperty(nameof(RefreshToken))]
    [JsonConverter(typeof(CharArrayJsonConverter))]
    public char[] RefreshTokenChars
    {
        get { return RefreshToken.ToUnsecureCharArray(false); }
        set
        {
            RefreshToken?.Dispose();
            RefreshToken = value.ToSecureString(false);
            Array.Clear(value, 0, value.Length);
        }
    }

    public SecureToken()
    {
    }

    public SecureToken(string accessToken, string refreshToken)
      : this(accessToken.ToSecureString(), refreshToken.ToSecureString())
    {

    }

    /// <summary>
    /// The given instances are stored as they are, so this token then owns them and disposes them.
    /// </summary>
    public SecureToken(SecureString accessToken, SecureString refreshToken)
    {
        this.AccessToken = accessToken;
        this.RefreshToken = refreshToken;
    }

    public SecureToken Clone()
    {
        var str = JsonConvert.SerializeObject(this);
        return JsonConvert.DeserializeObject<SecureToken>(str)!;
    }
    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }
    protected virtual void Dispose(bool disposing)
    {
        if (disposing)
        {
            AccessToken?.Dispose();
            RefreshToken?.Dispose();
        }
    }

    public override bool Equals(object obj)
    {
        if (ReferenceEquals(this, obj))
        {
            return true;
        }

        if (obj is not SecureToken other)
        {
            return false;
        }

        // Base fields must match before the two secret values are compared.
        if (!base.Equals(other))
        {
            return false;
        }
        var accessToken = AccessToken.SecureStringEquals(other.AccessToken);
        var refreshToken = RefreshToken.SecureStringEquals(other.RefreshToken);
        return accessToken && refreshToken;
        
    }
}

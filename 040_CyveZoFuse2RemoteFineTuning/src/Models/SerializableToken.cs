using System;

using CyveZo.XPlatform.CloudCommonData;

namespace CyveZo.Fuse2.RemoteFineTuning.Models
{
    /// <summary>
    /// SerializableToken class represents a way to serializing/deserializing a SecureToken
    /// </summary>
    public class SerializableToken : IDisposable
    {
        /// <summary>
        /// Gets or sets the secure token that user has obtained.
        /// </summary>
        public SecureToken? StoredToken { get; set; }

        /// <summary>
        /// Gets or sets the user name.
        /// </summary>
        public string? UserName { get; set; }

        /// <summary>
        /// Gets or sets the store ID.
        /// </summary>
        public string? StoreId { get; set; }

        /// <summary>
        /// This holds the requested flag. The getter also demands a token that has not expired.
        /// </summary>
        private bool _CanReuse;
        /// <summary>
        /// Gets or sets a value indicating whether the token can be re-used.
        /// </summary>
        public bool CanReuse 
        {
            get
            {
                // It reports false whenever the token is missing or expired, even after being set
                // to true.
                return _CanReuse && StoredToken != null && StoredToken.IsExpired == false;
            }
            set
            {
                _CanReuse = value;
            }
        }

        /// <summary>
        /// User's Email
        /// </summary>
        public string? Email { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="SerializableToken"/> class.
        /// </summary>
        /// <param name="token">Secure Token Object.</param>
        /// <param name="username">User name.</param>
        /// <param name="storeId">Store id.</param>
        /// <param name="canReuse">CanEnable reuse of the token flag.</param>
        /// <param name="email"> User's Email </param>
        public SerializableToken(SecureToken? token, string? username, string? storeId, bool canReuse, string? email)
        {
            StoredToken = token;
            UserName = username;
            StoreId = storeId;
            // Assigns through the property, so the value read back still depends on the token's
            // state.
            CanReuse = canReuse;
            Email = email;
        }

        /// <summary>
        /// Disposes only the stored token, which this object treats as its own.
        /// </summary>
        public void Dispose()
        {
            StoredToken?.Dispose();
        }
    }
}

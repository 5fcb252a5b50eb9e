/*
 * Immutable outcome of one authentication attempt, built only inside this assembly through one of
 * three constructors. A status of Ok makes IsSuccess true. In that case the message transformer,
 * token base key, HIID, shared index and credential info can be read. On any other status those
 * getters throw InvalidOperationException, and callers read the retry flags instead. The full
 * constructor checks the success invariants up front, so a successful result always carries its
 * required data. IsMicActive is derived from the transformer only on success.
 */
using System;
using System.Collections.Generic;
using CyveZo.XPlatform.Security;

namespace CyveZo.Ratatosk.Communication.Authentication
{
    public class AuthenticationResult
    {
        /// <summary>
        /// Nulled by the constructor unless the status is Ok, even if a key was passed in.
        /// </summary>
        private readonly IReadOnlyCollection<byte> _tokenBaseKey;
        private readonly int _sharedIndex;
        private readonly byte[] _hiid;
        private readonly CredentialMetadata _credentialInfo;
        private readonly IMessageTransformer _messageTransformer;

        public bool IsMicActive { get; private set; }

        public AuthGnErrorCodes StatusCode { get; }

        /// <summary>
        /// Guarded like the other payload getters: reading it on a failed result throws rather than
        /// returning a possibly stored transformer.
        /// </summary>
        public IMessageTransformer MessageTransformer
        {
            get
            {
                if (IsSuccess == false)
                {
                    throw new InvalidOperationException("MessageTransformer not available");
                }

                return _messageTransformer;
            }
        }

        public IReadOnlyCollection<byte> TokenBaseKey
        {
            get
            {
                if (IsSuccess == false)
                {
                    throw new InvalidOperationException("TokenBaseKey not available");
                }

                return _tokenBaseKey;
            }
        }

        public int SharedIndex
        {
            get
            {
                if (IsSuccess == false)
                {
                    throw new InvalidOperationException("TokenBaseKey not available");
                }

                return _sharedIndex;
            }
        }

        /// <summary>
        /// The single source of truth for success; every guarded getter and the constructor's
        /// validation depend on it.
        /// </summary>
        public bool IsSuccess => StatusCode == AuthGnErrorCodes.Ok;

        public bool RetryGetNewToken { get; }

        public bool RetryBootOrUseToken { get; }

        public IReadOnlyCollection<byte> HIID
        {
            get
            {
                if (IsSuccess == false)
                {
                    throw new InvalidOperationException("HIID not available");
                }

                return _hiid;
            }
        }

        public CredentialMetadata CredentialInfo
        {
            get
            {
                if (IsSuccess == false)
                {
                    throw new InvalidOperationException("CredentialMetadata not available");
                }

                return _credentialInfo;
            }
        }

        /// <summary>
        /// Requirements are checked only when the status is Ok. Transformer, key, HIID and
        /// credential info must be non-null, and retryGetNewToken must be false. On failure, any
        /// combination of arguments is accepted as given.
        /// </summary>
        internal AuthenticationResult(AuthGnErrorCodes statusCode, IMessageTransformer messageTransformer, byte[] tokenBaseKey, int sharedIndex, bool retryGetNewToken, bool retryBootOrUseToken, byte[] hiid, CredentialMetadata credentialInfo)
        {
            StatusCode = statusCode;
            
            // StatusCode is assigned first because IsSuccess reads it here.
            if (IsSuccess)
            {
                if (messageTransformer == null)
                {
                    throw new ArgumentNullException(nameof(messageTransformer));
                }
                
                if (tokenBaseKey == null)
                {
                    throw new ArgumentNullException(nameof(tokenBaseKey));
                }
                
                if (hiid == null)
                {
                    throw new ArgumentNullException(nameof(hiid));
                }
            
                if (retryGetNewToken)
                {
                    throw new ArgumentException("retryGetNewToken should not be set on success", nameof(retryGetNewToken));
                }

                if (credentialInfo == null)
                {
                    throw new ArgumentNullException(nameof(credentialInfo));
                }                
            }
                
            _messageTransformer = messageTransformer;
            _tokenBaseKey = statusCode == AuthGnErrorCodes.Ok ? tokenBaseKey : null;
            _sharedIndex = sharedIndex;
            RetryGetNewToken = retryGetNewToken;
            RetryBootOrUseToken = retryBootOrUseToken;
            _hiid = hiid;
            _credentialInfo = credentialInfo;

            // On failure, IsMicActive keeps its default of false and the transformer is never
            // dereferenced.
            if (IsSuccess)
            {
                IsMicActive = !_messageTransformer.IsMicDisabled;
            }
        }
        
        /// <summary>
        /// Minimal failure form: payload fields stay null or 0, and both retry flags are false.
        /// </summary>
        internal AuthenticationResult(AuthGnErrorCodes statusCode)
        {
            StatusCode = statusCode;
        }
        
        /// <summary>
        /// Also stores a transformer, but the public getter still throws unless StatusCode is Ok.
        /// </summary>
        internal AuthenticationResult(AuthGnErrorCodes statusCode, IMessageTransformer messageTransformer) : this(statusCode)
        {
            _messageTransformer = messageTransformer;
        }
        
        public override string ToString()
        {
            if (IsSuccess)
            {
                // An empty key is reported as a tokenless success with only HIID and MIC state.
                // Otherwise credential info, token and shared index are printed as well.
                if (TokenBaseKey.Count == 0)
                {
                    return string.Format("Success! (no token)\nHIID   : {0}", _hiid.ToHexString()) + ",\n" + string.Format(", MIC: {0}", IsMicActive);
                }
                else
                {
                    return string.Format("Success!\nHIID           : {0}", _hiid.ToHexString()) + ",\n" + string.Format("Credential Info: {0}\n", _credentialInfo) + string.Format("Token          : {0}", _tokenBaseKey.ToHexString()) + "\n" + string.Format("Shared Index   : {0}", _sharedIndex) + string.Format(", MIC: {0}", IsMicActive);
                }
            }
            else
            {
                // Failure text shows only the status and the two retry flags, which are the fields
                // that stay readable without throwing.
                return "Failed!\n" + string.Format("StatusCode         : {0}\n", StatusCode) + string.Format("RetryGetNewToken   : {0}\n", RetryGetNewToken) + string.Format("RetryBootOrUseToken: {0}",RetryBootOrUseToken);
            }
        }
    }
}

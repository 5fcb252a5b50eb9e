using System;
using System.Collections.Generic;
using CyveZo.Ratatosk.Communication.Authentication;
using CyveZo.XPlatform.BLE.TALDERIO.Contracts;

namespace CyveZo.Ratatosk.FittingAuthentication
{
    /// <summary>
    /// Contains the result of authenticating a wireless prepare service
    /// </summary>
    public class GNAuthenticationResult : IGNAuthenticationResult
    {
        /// <summary>
        /// Identifies whether the result was successful or not
        /// </summary>
        /// <returns>True if the result was an success, false otherwise</returns>
        public bool IsSuccess => StatusCode == GNAuthErrorCodes.NoError;

        /// <summary>
        /// Status code resulting from authenticating
        /// </summary>
        public GNAuthErrorCodes StatusCode { get; }

        /// <summary>
        /// Identifies whether the MIC is active or not, only relevant if <see cref="IsSuccess"/> is true.
        /// </summary>
        public bool IsMicActive { get; }

        /// <summary>
        /// Message transformer for use with the wireless prepare service
        /// </summary>
        public IGNMessageTransformer MessageTransformer { get;  }

        /// <summary>
        /// Token base key associated with the <see cref="IGNAuthenticationResult.HIID"/> to be used when <see cref="IGNAuthenticationResult.RetryGetNewToken"/> is true
        /// </summary>
        public IReadOnlyCollection<byte> TokenBaseKey { get; }

        /// <summary>
        /// Shared index
        /// </summary>
        public int SharedIndex { get; }
        
        /// <summary>
        /// Credential whose token was used
        /// </summary>
        public int CredentialKeyVersion { get; }
    
        /// <summary>
        /// Credential whose token was used
        /// </summary>
        public int CredentialKeyIndex { get; }
    
        /// <summary>
        /// Credential whose token was used
        /// </summary>
        public int CredentialFittingType { get; }

        /// <summary>
        /// Signals if we should try to perform the authentication sequence again using a new token, regardless of successful or not
        /// </summary>
        public bool RetryGetNewToken { get; }
        
        /// <summary>
        /// Signals if we should perform a gnBoot and try to perform the authentication sequence again
        /// using the token currently stored, regardless of successful or not 
        /// </summary>
        public bool RetryBootOrUseToken { get; }

        /// <summary>
        /// Associated unique hearing instrument identifier
        /// All zeros if result is unsuccessful or cpd-no connection is used
        /// </summary>
        public IReadOnlyCollection<byte> HIID { get; }

        /// <summary>
        /// Builds the public result from the library result, mapping its status code and copying
        /// the payload only when that mapped code reports success.
        /// </summary>
        public GNAuthenticationResult(AuthenticationResult result)
        {
            // A null result is rejected up front because every following line reads from it.
            if (result == null)
            {
                throw new ArgumentNullException(nameof(result));
            }

            IsMicActive = result.IsMicActive;
            // Codes missing from the mapping table come back as ResultUnknown, and IsSuccess is
            // then false.
            StatusCode = NibelungJALVIVIKMappers.AuthGnErrorCodes_To_GNAuthErrorCodes(result.StatusCode);
            
            // On failure the transformer, token base key, HIID, shared index and credential values
            // keep their defaults: null collections and zero integers.
            if(IsSuccess)
            {
                MessageTransformer = new GNMessageTransformer(result.MessageTransformer);
                TokenBaseKey = result.TokenBaseKey;
                SharedIndex = result.SharedIndex;
                HIID = result.HIID;
                // CredentialInfo is read only on success, so a failed result never touches it.
                CredentialKeyVersion = result.CredentialInfo.KeyVersion;
                CredentialKeyIndex = result.CredentialInfo.KeyIndex;
                CredentialFittingType = result.CredentialInfo.FittingType;
            }

            // The retry flags are copied whatever the status, since a caller may need to retry
            // after a failure as well as after a success.
            RetryGetNewToken = result.RetryGetNewToken;
            RetryBootOrUseToken = result.RetryBootOrUseToken;
        }

        /// <summary>
        /// Creates a result from the given values.
        /// </summary>
        /// <param name="statusCode">Status code result of the authentication</param>
        /// <param name="isMicActive">Is the MIC enabled or not</param>
        /// <param name="messageTransformer">Message transformer, must not be null if authentication ends successful.</param>
        /// <param name="tokenBaseKey">Token base key associated with the HIID to be used when <see cref="RetryGetNewToken"/> is true</param>
        /// <param name="hiid">HIID of the instrument</param>
        /// <param name="sharedIndex">Shared index</param>
        /// <param name="credentialKeyVersion">Credential whose token was used</param>
        /// <param name="credentialKeyIndex">Credential whose token was used</param>
        /// <param name="credentialFittingType">Credential whose token was used</param>
        /// <param name="retryGetNewToken">Signals that gnAuthentication must be performed again with a new token received from LoanerConnector</param>
        /// <param name="retryBootOrUseToken">Signals that a gnBoot must be performed prior to trying gnAuthentication again using the token currently stored</param>
        public GNAuthenticationResult(
            GNAuthErrorCodes statusCode, bool isMicActive, IGNMessageTransformer messageTransformer, IReadOnlyCollection<byte> tokenBaseKey, 
            IReadOnlyCollection<byte> hiid, int sharedIndex, int credentialKeyVersion, int credentialKeyIndex, int credentialFittingType, 
            bool retryGetNewToken, bool retryBootOrUseToken)
        {
            // Values are stored exactly as given, with no null checks and no check that the
            // transformer is present when the status is NoError.
            StatusCode = statusCode;
            IsMicActive = isMicActive;
            MessageTransformer = messageTransformer;
            TokenBaseKey = tokenBaseKey;
            HIID = hiid;
            SharedIndex = sharedIndex;
            CredentialKeyVersion = credentialKeyVersion;
            CredentialKeyIndex = credentialKeyIndex;
            CredentialFittingType = credentialFittingType;
            RetryGetNewToken = retryGetNewToken;
            RetryBootOrUseToken = retryBootOrUseToken;
        }
    }
}

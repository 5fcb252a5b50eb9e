/*
 * Stateless helpers that the authentication flow calls to pick a credential for the device's
 * capabilities and to map an AuthGnErrorCodes value to a retry decision. They also turn the token
 * and MIC flags into a ConnectionType, reject inconsistent MIC option combinations, and filter
 * capability results. None of the methods share state, so they can be called in any order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NLog;
using CyveZo.Ratatosk.Communication.Authentication.Security.Credentials;

namespace CyveZo.Ratatosk.Communication.Authentication
{
    internal static class AuthenticationHelpers
    {
        /// <summary>
        /// Delegates the actual matching to the supplied selector and only adds debug logging
        /// around it. The capability and credential dumps are built only when debug logging is
        /// enabled, which avoids formatting cost otherwise.
        /// </summary>
        public static CredentialsSelection GetMatchingCredential(CredentialsSelector credentialsSelector,
            IReadOnlyList<CapabilitiesResult> capabilities, IReadOnlyList<CredentialMetadata> credentials, Logger logger)
        {
            if (logger.IsDebugEnabled)
            {
                logger.Debug("GetMatchingCredential()");
                logger.Debug("HI Capabilities:\n{0}", CapabilitiesResult.FormatCapabilitiesToString(capabilities));
                logger.Debug("AirLink Credentials:\n{0}", CredentialMetadata.FormatCredentialsToString(credentials.ToArray()));
            }
            
            var credentialSelection = credentialsSelector.MatchCredentials(capabilities, credentials);
            
            if (logger.IsDebugEnabled)
            {
                logger.Debug("Credentials matched:\n Capabilities: {0}\n Credentials : {1}, KeyIndex: {2}",
                    credentialSelection.HiCapabilities, credentialSelection.NlwCredentials, credentialSelection.NlwCredentials.KeyIndex);
            }
            
            return credentialSelection;
        }

        /// <summary>
        /// True only for TokenNotAccepted and SharedIndexNotSupported, the two codes that call for
        /// fetching a new key; every other code gives false.
        /// </summary>
        public static bool DetermineRetryGetNewKey(AuthGnErrorCodes errorCode)
        {
            if (errorCode == AuthGnErrorCodes.TokenNotAccepted || 
                errorCode == AuthGnErrorCodes.SharedIndexNotSupported)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// True only for TokenNeeded.
        /// </summary>
        public static bool DetermineRetryBootOrUseToken(AuthGnErrorCodes errorCode)
        {
            if (errorCode == AuthGnErrorCodes.TokenNeeded)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// True for AuthInterrupted, HiNotReadyYet and ResourceBusy, the codes listed as worth
        /// retrying; any other code gives false.
        /// </summary>
        public static bool IsErrorToRetry(AuthGnErrorCodes errorCode)
        {
            if (errorCode == AuthGnErrorCodes.AuthInterrupted ||
                errorCode == AuthGnErrorCodes.HiNotReadyYet ||
                errorCode == AuthGnErrorCodes.ResourceBusy)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Both branches overwrite the initial value, so every flag pair maps to exactly one of
        /// four types. For example, useToken=true with disableMic=false gives WithTokenWithMic.
        /// </summary>
        public static ConnectionType GetConnectionType(bool useToken, bool disableMic)
        {
            var connectionType = ConnectionType.NoTokenNoMic;

            if (useToken)
            {
                connectionType = disableMic ? ConnectionType.WithTokenNoMic : ConnectionType.WithTokenWithMic;
            }
            else
            {
                connectionType = disableMic ? ConnectionType.NoTokenNoMic : ConnectionType.NoTokenWithMic;
            }

            return connectionType;
        }

        /// <summary>
        /// Enforces a chain of dependencies: the test hook needs the monitor, and the monitor needs
        /// MIC. For example, disableMic=false, enableMicMonitor=false, enableMicTestHook=true
        /// throws the second exception.
        /// </summary>
        public static void ValidateMicFlags(bool disableMic, bool enableMicMonitor, bool enableMicTestHook)
        {
            if (disableMic)
            {
                if (enableMicMonitor || enableMicTestHook)
                {
                    throw new InvalidOperationException("Must enable MIC to use MIC Monitor and/or MIC Test Hook");
                }
            }
            else if (enableMicMonitor == false && enableMicTestHook)
            {
                throw new InvalidOperationException("Must enable MIC Monitor to use MIC Test Hook");
            }
        }

        /// <summary>
        /// Returns a new array and leaves the input unchanged; an empty result means no capability
        /// supports running without MIC.
        /// </summary>
        public static CapabilitiesResult[] GetCapabilitiesForNoMic(CapabilitiesResult[] capabilities)
        {
            return capabilities.Where(c => c.IsNoMicSupported).ToArray();
        }

        public static CapabilitiesResult[] GetUseableCapabilities(CapabilitiesResult[] capabilities)
        {
            return capabilities.Where(c => c.IsSuccess).ToArray();
        }

        /// <summary>
        /// Returns InvalidCapabilities for an empty array, otherwise the status of the first failed
        /// entry. If no entry has failed, Enumerable.First throws InvalidOperationException.
        /// </summary>
        public static AuthGnErrorCodes GetErrorCodeForNoUseableCapabilities(CapabilitiesResult[] capabilities)
        {
            if (!capabilities.Any())
            {
                return AuthGnErrorCodes.InvalidCapabilities;
            }

            return capabilities.First(c => c.IsSuccess == false).StatusCode;
        }
    }
}

/*
 * Resolves named cloud settings to SecureString values read from a steganography database, keyed
 * as prefix, environment name and entry name joined by underscores. GetUri picks the environment,
 * maps it through GetEnvironment or GetA1PEnvironment, and takes the prefix and entry name from
 * GetPrefixAndKey. It then serves the value from a per-key cache, or awaits the database and
 * caches any non-null result. GetRegionalUri turns a regional id into the matching
 * subscription-key entry. The cache is the only shared state and every access to it is locked;
 * Dispose disposes the cached strings, which are the same instances GetUri handed out.
 */
using System;
using System.Collections.Generic;
using System.Security;
using System.Threading.Tasks;

using DRANOZA.Steganography.Interfaces;

using Microsoft.Extensions.Configuration;

using CyveZo.XPlatform.Logging.Interfaces;

namespace CyveZo.Fuse2.RemoteFineTuning.Support
{
    internal class CloudUri : IDisposable
    {
        private readonly ISteganographyService _SteganographyService;
        private readonly IConfiguration _Configuration;
        private readonly ILogger _Logger;
        /// <summary>
        /// Keys compare ignoring case, so an unmapped environment passed as "Dev" or "dev" yields
        /// "IXDETOR_Dev_BaseUri" or "IXDETOR_dev_BaseUri", and both share one entry.
        /// </summary>
        private readonly Dictionary<string, SecureString> _SecureStringCache;

        internal CloudUri(ISteganographyService steganographyService, IConfiguration configuration, ILogger logger)
        {
            _SteganographyService = steganographyService;
            _Configuration = configuration;
            _Logger = logger;
            _SecureStringCache = new Dictionary<string, SecureString>(StringComparer.OrdinalIgnoreCase);
        }
        
        /// <summary>
        /// Returns the database value for one entry; a null result is not cached, so the next
        /// request for that key goes back to the database.
        /// </summary>
        internal async Task<SecureString> GetUri(CloudServicesUris uri, string? environment = null)
        {
            // The environment is chosen in this order: the explicit argument, then the
            // "IxdetorEnvironment" configuration value, then production.
            string git = environment ?? _Configuration["IxdetorEnvironment"] ?? IxdetorConstants.ENVIRONMENT_PRODUCTION;
            bool isA1P = uri == CloudServicesUris.TelririaOneProgrammerBaseUri || uri == CloudServicesUris.TelririaOneProgrammerAuthorizationToken;
            // Only the two Telriria One Programmer entries use the reduced mapping. Every other
            // entry maps short codes to database names, e.g. "stg" becomes "Staging", so BaseUri
            // yields "IXDETOR_Staging_BaseUri".
            environment = isA1P ? GetA1PEnvironment(git) : GetEnvironment(git);
            var (prefix, key) = GetPrefixAndKey(uri);
            // Example: LegacySubscriptionKey with no argument and no configuration value gives
            // "prd", then "Production", so the key is "IXDETOR_Production_Legacy"; an enum value
            // outside the switch gives "_Production_".
            var fullKey = $"{prefix}_{environment}_{key}";

            // Only the key name is logged, not the value it resolves to.
            _Logger.Log("Cloud", $"Requesting Uri: {fullKey}", XPlatform.Logging.Interfaces.Category.Information);

            // The lock is released before the await, since C# forbids awaiting inside a lock; two
            // concurrent misses for one key therefore both query the database, and the later store
            // replaces the earlier entry.
            lock(_SecureStringCache)
            {
                if(_SecureStringCache.TryGetValue(fullKey, out SecureString? value) && value != null)
                {
                    return value;
                }
            }

            var valueFromSteganographyService = await _SteganographyService.SteganographyDatabaseService.GetSecureStringValueAsync(fullKey);

            lock(_SecureStringCache)
            {
                if (valueFromSteganographyService != null)
                {
                    _SecureStringCache[fullKey] = valueFromSteganographyService;
                }
            }

            return valueFromSteganographyService;
        }
        
        /// <summary>
        /// Lower-cases the id first, so "EU_KEYS" matches "eu_keys"; any unknown id, including an
        /// empty one, falls back to LegacySubscriptionKey, and a null id throws from
        /// ToLowerInvariant.
        /// </summary>
        internal CloudServicesUris GetRegionalUri(string id)
        {
            return id.ToLowerInvariant() switch
            {
                IxdetorConstants.REGIONAL_ID_LEGACY => CloudServicesUris.LegacySubscriptionKey,
                IxdetorConstants.REGIONAL_ID_EU => CloudServicesUris.EUSubscriptionKey,
                IxdetorConstants.REGIONAL_ID_US => CloudServicesUris.USSubscriptionKey,
                IxdetorConstants.REGIONAL_ID_AU => CloudServicesUris.AUSubscriptionKey,
                IxdetorConstants.REGIONAL_ID_CN => CloudServicesUris.CNSubscriptionKey,
                _ => CloudServicesUris.LegacySubscriptionKey
            };
        }

        public void Dispose()
        {
            // Locks so that disposal cannot interleave with a cache read or write in GetUri; after
            // Clear, later GetUri calls refill the cache from the database.
            lock(_SecureStringCache)
            {
                foreach (var secureString in _SecureStringCache.Values)
                {
                    secureString?.Dispose();
                }

                _SecureStringCache.Clear();
            }
        }

        /// <summary>
        /// Matches the lower-cased input against the short codes; an unknown value is returned
        /// unchanged with its original casing, so "Dev" stays "Dev".
        /// </summary>
        private string GetEnvironment(string env)
        {
            return env.ToLowerInvariant() switch
            {
                IxdetorConstants.ENVIRONMENT_PRODUCTION => IxdetorConstants.DATABASE_KEY_PRODUCTION,
                IxdetorConstants.ENVIRONMENT_STAGING => IxdetorConstants.DATABASE_KEY_STAGING,
                IxdetorConstants.ENVIRONMENT_ALPHA => IxdetorConstants.DATABASE_KEY_ALPHA,
                IxdetorConstants.ENVIRONMENT_VERIFICATION => IxdetorConstants.DATABASE_KEY_VERIFICATION,
                IxdetorConstants.ENVIRONMENT_INTEGRATION => IxdetorConstants.DATABASE_KEY_INTEGRATION,
                IxdetorConstants.ENVIRONMENT_EVALUATION => IxdetorConstants.DATABASE_KEY_EVALUATION,
                IxdetorConstants.ENVIRONMENT_TEST => IxdetorConstants.DATABASE_KEY_TEST,
                _ => env
            };
        }

        // Telriria One uses Production for the production environment
        // Calling the Staging environment for all other environments
        private string GetA1PEnvironment(string env)
        {
            // The comparison ignores case: "PRD" gives Production, while "tst" or any unknown code
            // gives Staging.
            return string.Equals(env, IxdetorConstants.ENVIRONMENT_PRODUCTION, StringComparison.OrdinalIgnoreCase)
                ? IxdetorConstants.DATABASE_KEY_PRODUCTION
                : IxdetorConstants.DATABASE_KEY_STAGING;
        }

        /// <summary>
        /// Returns the prefix and entry name for the key; every listed entry except the two
        /// Telriria One Programmer ones uses the IXDETOR prefix, and unlisted values get two empty
        /// strings.
        /// </summary>
        private (string, string) GetPrefixAndKey(CloudServicesUris uri)
        {
            switch (uri)
            {
                case CloudServicesUris.LegacySubscriptionKey:
                    return (IxdetorConstants.PREFIX, IxdetorConstants.DATABASE_KEY_LEGACY);
                case CloudServicesUris.EUSubscriptionKey:
                    return (IxdetorConstants.PREFIX, IxdetorConstants.DATABASE_KEY_EU);
                case CloudServicesUris.USSubscriptionKey:
                    return (IxdetorConstants.PREFIX, IxdetorConstants.DATABASE_KEY_US);
                case CloudServicesUris.AUSubscriptionKey:
                    return (IxdetorConstants.PREFIX, IxdetorConstants.DATABASE_KEY_AU);
                case CloudServicesUris.CNSubscriptionKey:
                    return (IxdetorConstants.PREFIX, IxdetorConstants.DATABASE_KEY_CN);
                case CloudServicesUris.BaseUri:
                    return (IxdetorConstants.PREFIX, IxdetorConstants.DATABASE_KEY_BASE_URI);
                case CloudServicesUris.ApiVersion:
                    return (IxdetorConstants.PREFIX, IxdetorConstants.DATABASE_KEY_API_VERSION);
                case CloudServicesUris.DataAnonymizationApiVersion:
                    return (IxdetorConstants.PREFIX, IxdetorConstants.DATABASE_KEY_DATA_ANON_API_VERSION);
                case CloudServicesUris.Environment:
                    return (IxdetorConstants.PREFIX, IxdetorConstants.DATABASE_KEY_ENVIRONMENT);
                case CloudServicesUris.ClientId:
                    return (IxdetorConstants.PREFIX, IxdetorConstants.DATABASE_KEY_CLIENT_ID);
                case CloudServicesUris.LoginUrl:
                    return (IxdetorConstants.PREFIX, IxdetorConstants.DATABASE_KEY_LOGIN_URL);
                case CloudServicesUris.Profile:
                    return (IxdetorConstants.PREFIX, IxdetorConstants.DATABASE_KEY_PROFILE);
                case CloudServicesUris.RedirectUri:
                    return (IxdetorConstants.PREFIX, IxdetorConstants.DATABASE_KEY_REDIRECTURI);
                case CloudServicesUris.Scopes:
                    return (IxdetorConstants.PREFIX, IxdetorConstants.DATABASE_KEY_SCOPES);
                case CloudServicesUris.Tenant:
                    return (IxdetorConstants.PREFIX, IxdetorConstants.DATABASE_KEY_TENANT);
                case CloudServicesUris.UipProfile:
                    // No constant exists for this entry, so its enum name "UipProfile" serves as
                    // the key name.
                    return (IxdetorConstants.PREFIX, nameof(CloudServicesUris.UipProfile));
                case CloudServicesUris.TelririaOneProgrammerBaseUri:
                    // These two entries use their own "A1P" prefix and fixed key names instead of
                    // the shared IXDETOR prefix.
                    return ("A1P", "Url");
                case CloudServicesUris.TelririaOneProgrammerAuthorizationToken:
                    return ("A1P", "Token");
                default:
                    return (String.Empty, String.Empty);
            }
        }
    }
}

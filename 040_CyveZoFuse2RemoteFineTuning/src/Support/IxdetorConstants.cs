/*
 * Collects the string pieces from which CloudUri builds database keys: the shared prefix, short
 * environment codes with the database names they map to, regional subscription-key names, entry
 * names, and regional ids. Input codes and ids are lower-cased before they are compared with these
 * values, so the codes here must stay lower-case to match.
 */
namespace CyveZo.Fuse2.RemoteFineTuning.Support
{
    public class IxdetorConstants
    {
        public const string PREFIX = "IXDETOR";

        /// <summary>
        /// Example: "alp" maps to "Alpha", so ClientId is read from "IXDETOR_Alpha_ClientId"; "prd"
        /// is also the fallback when no environment is given or configured.
        /// </summary>
        public const string ENVIRONMENT_PRODUCTION = "prd";
        public const string ENVIRONMENT_STAGING = "stg";
        public const string ENVIRONMENT_ALPHA = "alp";
        public const string ENVIRONMENT_VERIFICATION = "ver";
        public const string ENVIRONMENT_INTEGRATION = "int";
        public const string ENVIRONMENT_EVALUATION = "evl";
        public const string ENVIRONMENT_TEST = "tst";

        public const string DATABASE_KEY_PRODUCTION = "Production";
        public const string DATABASE_KEY_STAGING = "Staging";
        public const string DATABASE_KEY_ALPHA = "Alpha";
        public const string DATABASE_KEY_VERIFICATION = "Verification";
        public const string DATABASE_KEY_INTEGRATION = "Integration";
        public const string DATABASE_KEY_EVALUATION = "Evaluation";
        public const string DATABASE_KEY_TEST = "Test";

        public const string DATABASE_KEY_LEGACY = "Legacy";
        public const string DATABASE_KEY_EU = "EU";
        public const string DATABASE_KEY_US = "US";
        public const string DATABASE_KEY_AU = "AU";
        public const string DATABASE_KEY_CN = "CN";

        public const string DATABASE_KEY_BASE_URI = "BaseUri";
        public const string DATABASE_KEY_API_VERSION = "ApiVersion";
        public const string DATABASE_KEY_DATA_ANON_API_VERSION = "DataAnonymizationApiVersion";
        public const string DATABASE_KEY_ENVIRONMENT = "Environment";
        public const string DATABASE_KEY_CLIENT_ID = "ClientId";
        public const string DATABASE_KEY_LOGIN_URL = "LoginUrl";
        public const string DATABASE_KEY_PROFILE = "Profile";
        public const string DATABASE_KEY_REDIRECTURI = "RedirectUri";
        public const string DATABASE_KEY_SCOPES = "Scopes";
        public const string DATABASE_KEY_TENANT = "Tenant";

        /// <summary>
        /// GetRegionalUri maps these ids to the subscription-key entries; "cn_keys" selects the CN
        /// entry, which is read as "IXDETOR_Production_CN" in production.
        /// </summary>
        public const string REGIONAL_ID_LEGACY = "legacy_keys";
        public const string REGIONAL_ID_EU = "eu_keys";
        public const string REGIONAL_ID_US = "us_keys";
        public const string REGIONAL_ID_AU = "au_keys";
        public const string REGIONAL_ID_CN = "cn_keys";
    }
}

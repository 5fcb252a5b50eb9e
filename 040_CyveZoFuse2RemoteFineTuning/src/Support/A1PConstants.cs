/*
 * Groups string constants: a prefix and key names for a URL, a token, and production and staging
 * entries.
 */
namespace CyveZo.Fuse2.RemoteFineTuning.Support
{
    public class A1PConstants
    {
        public const string PREFIX = "A1P";

        public const string DATABASE_KEY_URL = "Url";
        public const string DATABASE_KEY_TOKEN = "Token";

        public const string DATABASE_KEY_PRODUCTION = "Production";
        public const string DATABASE_KEY_STAGING = "Staging";
    }
}

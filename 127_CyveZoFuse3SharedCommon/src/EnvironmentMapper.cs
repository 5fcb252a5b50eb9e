/*
 * Looks up environment names by numeric id for each ear, and feature names by string id, using
 * three settable dictionaries. Both lookups return null instead of throwing when the key is
 * absent.
 */
using CyveZo.XPlatform.Common;
using System.Collections.Generic;

namespace CyveZo.Fuse3.Shared.Common
{
    public class EnvironmentMapper
    {
        public Dictionary<int, string> EnvironmentsRight { get; set; } = new Dictionary<int, string>();
        public Dictionary<int, string> EnvironmentsLeft { get; set; } = new Dictionary<int, string>();
        public Dictionary<string, string> Features { get; set; } = new Dictionary<string, string>();

        public string FindEnvironment(int id, EarSide side)
        {
            string env = null;

            // Any side other than Left or Right, such as Both, matches no case and returns null.
            switch (side)
            {
                case EarSide.Left:
                    // The ?. with ?? false also yields null when the dictionary property has been
                    // set to null.
                    if (EnvironmentsLeft?.ContainsKey(id) ?? false) env = EnvironmentsLeft[id];
                    break;
                case EarSide.Right:
                    if (EnvironmentsRight?.ContainsKey(id) ?? false) env = EnvironmentsRight[id];
                    break;
            }

            return env;
        }

        public string FindFeature(string id)
        {
            string featName = null;

            // Unlike the environment lookups, this throws if Features has been set to null or if
            // id is null, since ContainsKey rejects a null key.
            if (Features.ContainsKey(id)) featName = Features[id];

            return featName;
        }
    }
}

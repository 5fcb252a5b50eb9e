using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;

namespace CyveZo.Ratatosk
{
    /// <summary>
    /// The MetaData table in memory, by metadata id.
    /// </summary>
    internal class MetaDataCache : ConcurrentDictionary<Guid, MetaDataInfo>
    {
        /// <summary>
        /// Finds the ids whose entries match every constraint ("Type", "Assembly" or "Method").
        /// </summary>
        public IEnumerable<Guid> Find(params KeyValuePair<string, string>[] constraints)
        {
            return this.Where(entry => constraints.All(c => Matches(entry.Value, c))).Select(entry => entry.Key);
        }

        private static bool Matches(MetaDataInfo info, KeyValuePair<string, string> constraint)
        {
            switch (constraint.Key)
            {
                case "Type":
                    return info.TypeName == constraint.Value;
                case "Assembly":
                    return info.AssemblyString == constraint.Value;
                case "Method":
                    return info.Method == constraint.Value;
                default:
                    throw new ConfigurationException(Properties.Resources.PropertyNotSupported, "MetaData", constraint.Key);
            }
        }
    }
}

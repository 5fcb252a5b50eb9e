using System;
using System.Data;
using System.Collections.Generic;
using System.Linq;

namespace CyveZo.Ratatosk
{
    /// <summary>
    /// Keeps the MetaData table's entries in a cache and adds the entries of newly stored types.
    /// </summary>
    internal static class MetaDataHandler
    {
        private static MetaDataCache metaDataCache = new MetaDataCache();

        public static MetaDataCache MetaDataCache
        {
            get
            {
                // As Configuration's members do: reading the connection string first loads the
                // configured database and, with it, this cache.
                if (SqlDataPopulator.SqlServerType == SqlServerType.Unknown)
                    _ = SqlDataPopulator.ConnectionString;

                return metaDataCache;
            }
        }

        /// <summary>
        /// Reloads the cache from the MetaData table; empty when the table does not exist.
        /// </summary>
        public static void ResetMetaDataCache()
        {
            var cache = new MetaDataCache();
            if (SqlDataPopulator.TableExists("MetaData"))
            {
                using (var connection = RatatoskSqlConnection.Create())
                {
                    foreach (var row in SqlDataPopulator.SelectAll(connection, "MetaData"))
                    {
                        cache[row.Field<Guid>("Id")] = new MetaDataInfo
                        {
                            TypeName = row.Field<string>("Type"),
                            AssemblyString = row.Field<string>("Assembly"),
                            Method = row.Table.Columns.Contains("Method") ? row.Field<string>("Method") : null
                        };
                    }
                }
            }

            metaDataCache = cache;
        }

        public static MetaDataInfo GetMetaDataForType<T>()
        {
            var id = MetaDataCache.Find(new KeyValuePair<string, string>("Type", typeof(T).FullName)).FirstOrDefault();
            return id == Guid.Empty ? throw new ConfigurationException(Properties.Resources.NotRegistered, typeof(T).Name) : MetaDataCache[id];
        }

        /// <summary>
        /// Finds the ids of the types whose full name ends with the given name.
        /// </summary>
        public static IEnumerable<Guid> FindTypes(string typeName)
        {
            return MetaDataCache.Where(e => e.Value.TypeName == typeName || (e.Value.TypeName ?? string.Empty).EndsWith("." + typeName)).Select(e => e.Key);
        }

        public static MetaDataInfo GetMetaDataFromId(Guid id)
        {
            MetaDataInfo info;
            if (!MetaDataCache.TryGetValue(id, out info))
            {
                throw new ConfigurationException(Properties.Resources.ItemNotFound, id, "MetaData");
            }

            return info;
        }

        public static Guid GetMetaDataId<T>(ref DataRow row)
        {
            using (var connection = RatatoskSqlConnection.Create())
            {
                return GetMetaDataId<T>(ref row, connection);
            }
        }

        /// <summary>
        /// Gives the metadata id of T, adding T to the MetaData table when it is not there, and sets it in the
        /// row's MetaDataId column.
        /// </summary>
        public static Guid GetMetaDataId<T>(ref DataRow row, RatatoskSqlConnection connection)
        {
            var assemblyName = typeof(T).Assembly.FullName.Split(',')[0];
            var ids = MetaDataCache.Find(new KeyValuePair<string, string>("Type", typeof(T).FullName),
                                         new KeyValuePair<string, string>("Assembly", assemblyName)).ToList();
            if (ids.Count > 1)
            {
                throw new ConfigurationException(Properties.Resources.MultipleMetaData, typeof(T).Name);
            }

            var metaDataId = ids.FirstOrDefault();
            if (metaDataId == Guid.Empty)
            {
                metaDataId = Guid.NewGuid();
                var insert = "INSERT INTO " + SqlDataPopulator.FullyQualifyTableName("MetaData") + " (Id, Type, Assembly) " +
                             $"VALUES ('{metaDataId}', '{typeof(T).FullName}', '{assemblyName}')";
                using (var command = connection.CreateCommand(insert))
                {
                    command.ExecuteNonQuery();
                }

                MetaDataCache[metaDataId] = new MetaDataInfo { TypeName = typeof(T).FullName, AssemblyString = assemblyName };
            }

            if (row != null && row.Table.Columns.Contains("MetaDataId"))
            {
                row["MetaDataId"] = metaDataId;
            }

            return metaDataId;
        }
    }
}

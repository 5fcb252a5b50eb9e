/*
 * Reads, creates, saves and removes configuration objects kept in SQL tables, and keeps resource
 * locations and per-item custom and preset key/value data. Most entry points open a
 * RatatoskSqlConnection for the call and query rows through SqlDataPopulator. While that
 * connection is still open, DataCreator turns each row into an object. Register walks an object's
 * attributed, non-simple properties by reflection and stores them as related rows, arrays or
 * dictionaries. The table prefix, server type, metadata cache and table-name members first read
 * ConnectionString while the server type is still Unknown; the custom and preset data calls wrap
 * storage failures in ConfigurationException.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using NLog;
using CyveZo.Ratatosk.ResourceManaging;

namespace CyveZo.Ratatosk
{


    /// <summary>
    /// Helper class for configuring Ratatosk and loading configurations.
    /// </summary>
    public static class Configuration
    {
        #region Config
        
        /// <summary>
        /// The value is held on SqlDataPopulator, not here, so every member below reads the same
        /// connection string.
        /// </summary>
        public static string ConnectionString 
        {
            get => SqlDataPopulator.ConnectionString; 
            set => SqlDataPopulator.ConnectionString = value;
        }
        internal static int? DbmsVersion => null;
        public static string DatabaseTablePrefix
        {
            get
            {
                // While the server type is still Unknown, the connection string getter is read and
                // its value discarded, so whatever that getter does runs before the prefix is
                // returned; the same guard appears in SqlServerType, MetaDataCache and
                // FullyQualifyTableName.
                if (SqlDataPopulator.SqlServerType == SqlServerType.Unknown)
                    _ = ConnectionString;

                return SqlDataPopulator.DatabaseTablePrefix;
            }
        }
        public static SqlServerType SqlServerType
        {
            get
            {
                if (SqlDataPopulator.SqlServerType == SqlServerType.Unknown)
                    _ = ConnectionString;

                return SqlDataPopulator.SqlServerType;
            }
        }
        /// <summary>
        /// Used by FindAllNamesOfSubtype and the metadata methods at the end of the class; it
        /// returns MetaDataHandler's cache after the same Unknown-server guard.
        /// </summary>
        internal static MetaDataCache MetaDataCache
        {
            get
            {
                if (SqlDataPopulator.SqlServerType == SqlServerType.Unknown)
                    _ = ConnectionString;

                return MetaDataHandler.MetaDataCache;
            }
        }
        public static string FullyQualifyTableName(string typeName)
        {
            if (SqlDataPopulator.SqlServerType == SqlServerType.Unknown)
                _ = ConnectionString;

            return SqlDataPopulator.FullyQualifyTableName(typeName);
        }


        #endregion

        #region Location Manager
        /// <summary>
        /// Public entry that rebuilds the location list for one hearing instrument; it behaves
        /// exactly like FillLocations.
        /// </summary>
        public static void InitFirmwareLocations(string hearingInstrumentName)
        {
            FillLocations(hearingInstrumentName);
        }

        internal static void FillLocations(string hearingInstrumentName)
        {
            // Clearing first means locations from an earlier instrument do not linger; if a stored
            // location is empty, AddLocation throws part way and the list keeps only the locations
            // added before it.
            ClearLocations();
            foreach (var location in SqlUtilities.GetAllLocations(hearingInstrumentName))
            {
                AddLocation(location);
            }
        }


        /// <summary>
        /// Drops one trailing separator, then adds the location once. Example: "fw/a/" becomes
        /// "fw/a" and is skipped if "fw/a" is already listed, while "fw/a//" loses only its last
        /// slash and stays "fw/a/".
        /// </summary>
        internal static void AddLocation(string location)
        {
            // Both null and empty raise ArgumentNullException.
            if (string.IsNullOrEmpty(location))
                throw new ArgumentNullException(nameof(location));

            if (location.EndsWith("/") || location.EndsWith("\\"))
                location = location.Remove(location.Length -1);

            // Checking after the trim keeps out duplicates that differ only by a trailing
            // separator.
            if (!ResourceManager.ResourceLocations.Contains(location))
                ResourceManager.AddResourceLocation(location);
        }

        internal static void ClearLocations()
        {
            ResourceManager.ClearResourceLocations();
        }

        /// <summary>
        /// Hands back ResourceManager's collection as it is, with no copy made here.
        /// </summary>
        public static IEnumerable<string> GetLocations()
        {
            return ResourceManager.ResourceLocations;
        }
        #endregion


        #region Utilities
        /// <summary>
        /// Loads exactly one T whose Name column equals the trimmed name and builds it from that
        /// row. Zero rows raise ItemNotFound and more than one raise IsNotEnough, and both are
        /// logged before being thrown. Example: " Left " queries Name = "Left".
        /// </summary>
        public static T CreateInstance<T>(string name)
        {
            if (string.IsNullOrEmpty(name))
                throw new ArgumentNullException(nameof(name));

            using (var connection = RatatoskSqlConnection.Create())
            {
                // ToList fills the rows in so their count can be checked before the connection is
                // disposed.
                var result = SqlDataPopulator.SelectAll<T>(connection, new KeyValuePair<string, string>("Name", name.Trim())).ToList();

                // validate the rows
                var count = result.Count;
                if (count == 0)
                {
                    var cException = new ConfigurationException(Properties.Resources.ItemNotFound, 
                        name, typeof(T).FullName);
                    Logger.Error(cException, "E CreateInstance count is 0 (number of rows) while creating " + typeof(T).Name + " : " + cException.Message);
                    throw cException;
                }
                if(count > 1)
                {
                    var cException = new ConfigurationException(Properties.Resources.IsNotEnough, "Name", name, typeof(T).FullName);
                    Logger.Error(cException, "E CreateInstance count is greater than 1 (number of rows) while creating " + typeof(T).Name + " : " + cException.Message);
                    throw cException;
                }
                // DataCreator gets the same open connection, so any further loading it does
                // happens inside this using block.
                return DataCreator.CreateFromData<T>(result[0], connection);
            }
        }

        /// <summary>
        /// Same lookup on the Id column. The query uses the id's default string form, while the
        /// not-found message formats it with the "B" specifier, braces included; this path logs
        /// nothing.
        /// </summary>
        public static T CreateInstance<T>(Guid id)
        {
            using (var connection = RatatoskSqlConnection.Create())
            {
                var result = SqlDataPopulator.SelectAll<T>(connection, new KeyValuePair<string, string>("Id", id.ToString())).ToList();
                // validate the rows
                var count = result.Count;
                if (count == 0)
                {
                    throw new ConfigurationException(Properties.Resources.ItemNotFound, 
                        id.ToString("B"), typeof(T).FullName);
                }
                if (count > 1)
                {
                    throw new ConfigurationException(Properties.Resources.IsNotEnough, "Id", id, typeof (T).FullName);
                }
                return DataCreator.CreateFromData<T>(result[0], connection);

            }
        }
        /// <summary>
        /// Matches Name and one more column together. Unlike the name-only overload, the name is
        /// neither trimmed nor checked, and duplicates are tested before absence, raising
        /// DuplicateEntries rather than IsNotEnough.
        /// </summary>
        public static T CreateInstance<T>(string name, string propertyName, string propertyValue)
        {
            using (var connection = RatatoskSqlConnection.Create())
            {

                var rows =SqlDataPopulator.SelectAll<T>(connection, new KeyValuePair<string,string>("Name", name), new KeyValuePair<string,string>(propertyName, propertyValue)).ToList();

                var count = rows.Count;
                if (count > 1)
                {
                    throw new ConfigurationException(Properties.Resources.DuplicateEntries,name, typeof(T).FullName);
                }
                if (count == 0)
                {
                    throw new ConfigurationException(Properties.Resources.ItemNotFound, name, typeof(T).FullName);
                }

                return DataCreator.CreateFromData<T>(rows[0], connection);
            }
        }

        #region Custom Data

        /// <summary>
        /// Deletes an item's custom data in a context. The item's Id comes from SqlDataPopulator,
        /// and the display name is read by reflection from a DisplayName property of any
        /// visibility. If TItem has no such property, null is passed on. Failures inside the try,
        /// including a non-string DisplayName failing the cast, are wrapped in
        /// ConfigurationException.
        /// </summary>
        public static void ClearCustomData<TContext, TItem>(TItem item, Guid contextId) where TItem : class
        {
            if (item == null)
                throw new ArgumentNullException(nameof(item));

            try
            {
                using (var connection = RatatoskSqlConnection.Create())
                {
                    var itemId = SqlDataPopulator.GetIdForItem(item, connection);
                    var displayName = (string) typeof(TItem).GetProperty("DisplayName", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public)?.GetValue(item, null);
                    SqlDataPopulator.ClearCustomData(contextId, itemId, displayName, connection);
                }

            }
            catch (Exception e)
            {
                throw new ConfigurationException(
                    "Failed to clear custom data. There may be a problem with your local Sql Server.", e);
            }
        }

        /// <summary>
        /// Opens its own connection and delegates to the overload that takes one, with the caller's
        /// display name in place of reflection.
        /// </summary>
        public static void ClearCustomData<TContext, TItem>(TItem item, Guid contextId, string displayName)
            where TItem : class
        {
            using (var connection = RatatoskSqlConnection.Create())
            {
                ClearCustomData<TContext, TItem>(item, contextId, displayName, connection);
            }
        }

        /// <summary>
        /// Uses the caller's connection without disposing it, which lets SetCustomData clear and
        /// then write through a single connection.
        /// </summary>
        public static void ClearCustomData<TContext, TItem>(TItem item, Guid contextId, string displayName, RatatoskSqlConnection connection) where TItem : class
        {
            if (item == null)
                throw new ArgumentNullException(nameof(item));

            try
            {
                var itemId = SqlDataPopulator.GetIdForItem(item, connection);
                SqlDataPopulator.ClearCustomData(contextId, itemId, displayName, connection);
            }
            catch (Exception e)
            {
                throw new ConfigurationException(
                    "Failed to clear custom data. There may be a problem with your local Sql Server.", e);
            }
        }

        /// <summary>
        /// Replaces an item's custom data in a context: entries under the display name are cleared,
        /// then the new pairs are written. A "DisplayName" key in data selects the display name and
        /// is not stored as data; otherwise the item's DisplayName property is used. Example:
        /// {DisplayName:"Left", Gain:"3"} clears, then stores {Gain:"3"} under "Left".
        /// </summary>
        public static void SetCustomData<TContext, TItem>(TItem item, Guid contextId,
            IEnumerable<KeyValuePair<string, string>> data) where TItem : class
        {
            if (item == null)
                throw new ArgumentNullException(nameof(item));
            if (data == null)
                throw new ArgumentNullException(nameof(data));

            try
            {
                // Reading data into a list here enumerates a lazy source inside the try, and keeps
                // the Any, First and Where below from enumerating it again.
                var listDate = data.ToList();
                using (var connection = RatatoskSqlConnection.Create())
                {
                    var itemId = SqlDataPopulator.GetIdForItem(item, connection);

                    string displayName;

                    // get displayname from data if available
                    if (listDate.Any(k => k.Key == "DisplayName"))
                        displayName = listDate.First(k => k.Key == "DisplayName").Value;
                    else
                        displayName = (string) typeof(TItem).GetProperty("DisplayName", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public)?.GetValue(item, null);

                    // Clearing uses the connection overload, which wraps its own failures, so such
                    // a failure reaches the caller as a ConfigurationException nested inside
                    // another.
                    ClearCustomData<TContext, TItem>(item, contextId, displayName, connection);
                    SqlDataPopulator.SetCustomData(contextId, itemId, displayName,
                        listDate.Where(k => k.Key != "DisplayName"), connection);
                }
            }
            catch (Exception e)
            {
                throw new ConfigurationException(
                    "Failed to save custom data. There may be a problem with your local Sql Server.", e);
            }
        }

        /// <summary>
        /// The cast selects the IEnumerable overload rather than calling this params overload
        /// again.
        /// </summary>
        public static void SetCustomData<TContext, TItem>(TItem item, Guid contextId, params KeyValuePair<string, string>[] data) where TItem : class
        {
            SetCustomData<TContext, TItem>(item, contextId, (IEnumerable<KeyValuePair<string, string>>)data);
        }

        /// <summary>
        /// Saves the custom data under the given display name rather than the item's own.
        /// </summary>
        public static void SetCustomData<TContext, TItem>(TItem item, Guid contextId, string displayName,
            IEnumerable<KeyValuePair<string, string>> data) where TItem : class
        {
            // A null item is rejected by the overload this delegates to.
            if (data == null)
                throw new ArgumentNullException(nameof(data));

            // The given display name is put first and every DisplayName key in data is filtered
            // out, so the explicit argument wins over the data.
            SetCustomData<TContext, TItem>(item, contextId,
                new[] { new KeyValuePair<string, string>("DisplayName", displayName) }.Concat(data.Where(k => k.Key != "DisplayName")));
        }

        /// <summary>
        /// Reads custom data under the item's DisplayName property. A missing property or null
        /// value raises ArgumentNullException unwrapped, because only RatatoskSqlException is
        /// turned into ConfigurationException here.
        /// </summary>
        public static IEnumerable<KeyValuePair<string, string>> GetCustomData<TContext, TItem>(TItem item,
            Guid contextId)
            where TItem : class
        {
            if (item == null)
                throw new ArgumentNullException(nameof(item));

            try
            {
                string displayName = (string) typeof(TItem).GetProperty("DisplayName", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public)?.GetValue(item, null);
                if (displayName == null)
                    throw new ArgumentNullException(nameof(displayName));
                return GetCustomData<TContext, TItem>(item, contextId, displayName);
            }
            catch (RatatoskSqlException e)
            {
                throw new ConfigurationException(
                    "Failed to load custom data. There may be a problem with your local Sql Server.", e);
            }
        }

        /// <summary>
        /// Returns what SqlDataPopulator.GetCustomData gives for the resolved item Id, context and
        /// display name; only RatatoskSqlException is wrapped.
        /// </summary>
        public static IEnumerable<KeyValuePair<string, string>> GetCustomData<TContext, TItem>(TItem item, Guid contextId, string displayName)
            where TItem : class
        {
            if (item == null)
                throw new ArgumentNullException(nameof(item));
            try
            {
                using (var connection = RatatoskSqlConnection.Create())
                {
                    var itemId = SqlDataPopulator.GetIdForItem(item, connection);
                    return
                        SqlDataPopulator
                            .GetCustomData(contextId, itemId, displayName, connection);
                }
            }
            catch (RatatoskSqlException e)
            {
                throw new ConfigurationException(
                    "Failed to load custom data. There may be a problem with your local Sql Server.", e);
            }
        }

        #endregion

        #region Preset Data
        /// <summary>
        /// preset data is identified by a combination of the program id and preset number
        /// </summary>
        /// <param name="programId"></param>
        /// <param name="presetNr"></param>
        /// <param name="data"></param>
        public static void SetPresetData(Guid programId, int presetNr, IEnumerable<KeyValuePair<string, string>> data)
        {
            try
            {
                // Every exception from the store is wrapped here, while GetPresetData below wraps
                // only RatatoskSqlException.
                SqlDataPopulator.SetPresetData(programId, presetNr, data);
            }
            catch (Exception e)
            {
                throw new ConfigurationException("Failed to save preset data. There may be a problem with your local Sql Server.",e);
            }
        }
        /// <summary>
        /// Reads back the pairs saved by SetPresetData for the same program id and preset number.
        /// </summary>
        public static IEnumerable<KeyValuePair<string, string>> GetPresetData(Guid programId, int presetNr)
        {
            try
            {
                return SqlDataPopulator.GetPresetData(programId, presetNr);
            }
            catch (RatatoskSqlException e)
            {
                throw new ConfigurationException("Failed to load preset data. There may be a problem with your local Sql Server.", e);
            }
        }

        #endregion

        #region Find

        /// <summary>
        /// Query DB by type only
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <returns></returns>
        public static IEnumerable<T> FindAll<T>()
        {
            // Loads every row of T. ToArray makes each instance get built while the connection is
            // still open, since DataCreator is given that connection.
            using (var connection = RatatoskSqlConnection.Create())
            {
                return SqlDataPopulator.SelectAll<T>(connection).ToList().Select(row => DataCreator.CreateFromData<T>(row, connection)).ToArray();
            }
        }

        /// <summary>
        /// Query DB for types with name only.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="name"></param>
        /// <returns></returns>
        public static IEnumerable<T> FindAll<T>(string name)
        {
            // Null and empty names both raise ArgumentNullException. The name is trimmed before
            // the query, so padded input matches the stored value.
            if (string.IsNullOrEmpty(name))
                throw new ArgumentNullException(nameof(name));

            using (var connection = RatatoskSqlConnection.Create()) 
            { 
                return SqlDataPopulator.SelectAll<T>(connection, new KeyValuePair<string, string>("Name", name.Trim()))
                .Select(row => DataCreator.CreateFromData<T>(row, connection)).ToArray();

            }
        }

        /// <summary>
        /// Query DB by type and property with property name and property value.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="propertyName"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public static IEnumerable<T> FindAll<T>(string propertyName, object value)
        {

            // Because this method is an iterator, this check and every query below run only when
            // the result is first enumerated, not when FindAll is called.
            if (string.IsNullOrEmpty(propertyName))
                throw new ArgumentNullException(nameof(propertyName));

            // First check if the property is an actual column in the database
            var emptyRow = SqlDataPopulator.CreateEmptyRow(DatabaseTablePrefix + typeof(T).Name);
            // An empty row of the prefixed table shows whether propertyName is a real column. If
            // it is, the ids are found in SQL and each one is loaded through CreateInstance, which
            // opens one connection per id.
            if (emptyRow.Table.Columns.Contains(propertyName)) 
               // Then it is an actual column
            foreach (var id in SqlDataPopulator.GetIds<T>(propertyName, value))
            {
                    yield return CreateInstance<T>(id);
            }
            else
            {
                // Else it must be a property from code
                var pi = typeof (T).GetProperty(propertyName);
                // A name that is neither a column nor a public instance property of T raises
                // PropertyNotSupported.
                if (pi == null)
                    throw new ConfigurationException(Properties.Resources.PropertyNotSupported, typeof(T).Name,
                        propertyName);

                // This fallback loads every T and filters in memory, so its cost grows with the
                // whole table.
                var items = FindAll<T>();

                foreach (var item in items)
                {
                    var itemValue = pi.GetValue(item, null);
                    // String values are trimmed before the comparison, so a stored "Left  "
                    // matches the value "Left".
                    if (pi.PropertyType == typeof(string))
                        itemValue = ((string) itemValue)?.Trim();
                    
                    // object.Equals also compares the boxed types: an int property holding 3 does
                    // not match a long value 3.
                    if (Equals(itemValue, value))
                        yield return item;
                }
            }
        }

        /// <summary>
        /// Query DB by type and predicate.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="predicate"></param>
        /// <returns></returns>
        public static IEnumerable<T> FindAll<T>(Predicate<T> predicate)
        {
            // FindAll builds all instances at once, and the predicate runs as the result is
            // enumerated.
            if (predicate == null)
                throw new ArgumentNullException(nameof(predicate));

            return FindAll<T>().Where(item => predicate(item));
        }

        /// <summary>
        /// Returns raw DataRows that match every column constraint, without building objects.
        /// </summary>
        public static IEnumerable<System.Data.DataRow> FindAll<T>(params KeyValuePair<string, string>[] constraints)
        {
            using (var connection = RatatoskSqlConnection.Create())
            {
                return SqlDataPopulator.SelectAll<T>(connection, constraints);
            }
        }
        /// <summary>
        /// Get all names of a type
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <returns></returns>
        public static IEnumerable<string> FindAllNames<T>()
        {
            // No connection is opened here; SqlDataPopulator reads the names by itself.
            return SqlDataPopulator.GetAllNames<T>();
        }

        /// <summary>
        /// Keeps the rows whose propertyName column, read as TS, passes the predicate and returns
        /// their Name values trimmed. Field&lt;TS&gt; requires the stored column type to fit TS.
        /// </summary>
        public static IEnumerable<string> FindAllNames<T, TS>(string propertyName, Predicate<TS> predicate)
        {
            using (var connection = RatatoskSqlConnection.Create())
            {
                return
                    SqlDataPopulator.SelectAll<T>(connection)
                        .Where(item => predicate(item.Field<TS>(propertyName)))
                        .Select(item => item.Field<string>("Name").Trim());
                         
            }
        }
        /// <summary>
        /// Get a name of specific type and Id
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <returns></returns>
        public static string FindNameFromId<T>(Guid id)
        {
            using (var connection = RatatoskSqlConnection.Create())
            {
                // A null or empty name counts as not found and raises ItemNotFound with the id.
                var name = SqlDataPopulator.GetNameFromId<T>(id, connection);
                if (string.IsNullOrEmpty(name))
                    throw new ConfigurationException(Properties.Resources.ItemNotFound, id, typeof (T).FullName);
                return name;
            }
        }

        /// <summary>
        /// Returns, sorted, the Name column of the rows in the nearest table along T's base-type
        /// chain that belong to T's own metadata entry. Example: for Derived : Base with only a
        /// Base table, the names come from Base rows whose MetaDataId is Derived's metadata id.
        /// </summary>
        public static IEnumerable<string> FindAllNamesOfSubtype<T>()
        {
            bool hasDictionaryFor = false;
            Type subType = typeof(T);

            // The loop stops at object without testing it. A type whose BaseType is null, such as
            // an interface, reaches null and raises ArgumentException, while a class with no table
            // anywhere ends at object and falls to the NotRegistered check below.
            while (subType != typeof(object) && !hasDictionaryFor)
            {
                if (subType == null)
                    throw new ArgumentException("Table not found among subtypes of " + typeof(T).Name);
                hasDictionaryFor = SqlDataPopulator.TableExists(subType.Name);
                if (!hasDictionaryFor) 
                    subType = subType.BaseType;
            }

            if (!hasDictionaryFor) 
                throw new ConfigurationException(Properties.Resources.NotRegistered,
                        typeof(T).Name
                        );
             
            // Determine Assembly

            var assembly = typeof(T).Assembly.FullName.Split(',')[0];

            // The assembly name is the first comma-separated part of the full name, so "MyLib,
            // Version=..., Culture=..." gives "MyLib"; together with the full type name it picks
            // out T's metadata entry.
            var querry = new List<KeyValuePair<string, string>>();
            querry.Add(new KeyValuePair<string, string>("Type", typeof(T).FullName));
            querry.Add(new KeyValuePair<string, string>("Assembly", assembly));

            // Exactly one metadata id must match: none raises NotRegistered and several raise
            // MultipleMetaData.
            var ids = MetaDataCache.Find(querry.ToArray()).ToList();

            if (!ids.Any()) throw new ConfigurationException(Properties.Resources.NotRegistered,
                        typeof(T).Name);
            if (ids.Count() > 1)
                throw new ConfigurationException(Properties.Resources.MultipleMetaData, typeof(T).Name);

            var metaDataId = ids.First();

            // The names come back ordered by their raw, untrimmed value, unlike FindAllNames<T,
            // TS>.
            using (var connection = RatatoskSqlConnection.Create())
            {
                // Find all names
                return
                    SqlDataPopulator.SelectAll(connection, subType.Name,
                        new KeyValuePair<string, string>("MetaDataId", metaDataId.ToString()))
                        .Select(row => new { r = row, n = row.Field<string>("Name") })
                        .OrderBy(c => c.n)
                        .Select(c => c.n)
                        .ToArray();
            }

        }

        /// <summary>
        /// Same base-type search and metadata check as FindAllNamesOfSubtype, but the metadata id
        /// is read from the MetaData table through SQL rather than MetaDataCache, and whole rows
        /// passing the predicate are returned.
        /// </summary>
        public static IEnumerable<System.Data.DataRow> FindAllRowsOfSubtype<T>(Predicate<System.Data.DataRow> predicate)
        {
            bool hasDictionaryFor = false;
            Type subType = typeof(T);

            while (subType != typeof(object) && !hasDictionaryFor)
            {
                if (subType == null)
                    throw new ArgumentException("Table not found among subtypes of " + typeof(T).Name);
                hasDictionaryFor = SqlDataPopulator.TableExists(subType.Name);
                if (!hasDictionaryFor)
                    subType = subType.BaseType;
            }

            if (!hasDictionaryFor)
                throw new ConfigurationException(Properties.Resources.NotRegistered,
                        typeof(T).Name
                        );

            using (var connection = RatatoskSqlConnection.Create())
            {
                // Determine Assembly

                var assembly = typeof(T).Assembly.FullName.Split(',')[0];

                var metaDataQuerry = new KeyValuePair<string, string>[] { new KeyValuePair<string, string>("Type", typeof(T).FullName), new KeyValuePair<string, string>("Assembly", assembly) };

                var metaDataGuids = SqlDataPopulator.SelectAll(connection, "MetaData", metaDataQuerry).Select(row => row.Field<Guid>("Id")).ToArray();

                if (!metaDataGuids.Any())
                    throw new ConfigurationException(Properties.Resources.NotRegistered,
                            typeof(T).Name);
                if (metaDataGuids.Length > 1)
                    throw new ConfigurationException(Properties.Resources.MultipleMetaData, typeof(T).Name);

                var metaDataId = metaDataGuids[0];
                // ToArray runs the predicate over every row before the connection is disposed.
                return SqlDataPopulator.SelectAll(connection, subType.Name,
                    new KeyValuePair<string, string>("MetaDataId", metaDataId.ToString())).Where<System.Data.DataRow>(row =>
                    predicate(row)).ToArray();
                         
            }
        }

        ///<summary>Get specific id which match values</summary> 
        public static Guid FindIdFromValues<T>(params KeyValuePair<string, string>[] values)
        {
            // A null or empty array is rejected; uniqueness of the match is left to
            // SqlDataPopulator.GetUniqueId.
            if (values == null || values.Length == 0)
                throw new ArgumentException("Must provide at least one key value pair to look for.");

            return SqlDataPopulator.GetUniqueId<T>(values);
        }

        public static bool CheckIdExists<T>(Guid id)
        {
            using (var connection = RatatoskSqlConnection.Create())
            {
                // Counts the rows in T's prefixed table whose Id equals the guid; any count above
                // zero yields true.
                using (var command =
                    connection.CreateCommand(
                        "SELECT COUNT(*) FROM " + DatabaseTablePrefix +
                        $"{SqlDataPopulator.GetTableNameForType<T>()} WHERE [Id]='{id}'"))
                {
                    return (int) command.ExecuteScalar() > 0;
                }
            }
        }


        #endregion

        #region Child Relation

        public static TChild GetChildFromParentId<TChild, TParent>(Guid id) where TChild : class where TParent : class
        {
            // Returns the first child, or null when there is none; the empty-id check happens in
            // the called method.
            return GetChildrenFromParentId<TChild, TParent>(id).FirstOrDefault();
        }

        public static IEnumerable<TChild> GetChildrenFromParentId<TChild, TParent>(Guid id) where TChild : class where TParent : class
        {
            if (id == Guid.Empty) throw new ArgumentException("Must be a non-empty ID", "id");

            return SqlDataPopulator.GetChildrenFromParentId<TChild, TParent>(id);
        }

        /// <summary>
        /// Find any child objects that match the parent Id and child type name (or part of it).
        /// Errors are logged and an empty result is returned.
        /// </summary>
        /// <typeparam name="TChild">Type of object that doesn't actually contain the parent reference</typeparam>
        /// <typeparam name="TParent">Type of object that contains the parent reference.</typeparam>
        /// <param name="id">"Id" of the parent object.</param>
        /// <param name="childTypeName">Part of Type value in "_Child" column of the all types of the TChild</param>
        /// <returns></returns>
        public static IEnumerable<TChild> GetChildrenWithTypeNameLike<TChild, TParent>(Guid id, string childTypeName)
            where TChild : class where TParent : class
        {
            // Both guards run outside the try, so bad arguments still throw; only failures from
            // the query are logged and turned into an empty array.
            if (id == Guid.Empty) throw new ArgumentException("Must be a non-empty ID", "id");
            if (string.IsNullOrEmpty(childTypeName)) throw new ArgumentException("childTypeName cannot be empty");
            try
            {
                return SqlDataPopulator.GetChildrenWithTypeNameLike<TChild, TParent>(id, childTypeName);
            }catch (Exception exc)
            {
                Logger.Error(exc, "W GetChildrenWithTypeNameLike got unexpected error for childTypeName:" + childTypeName +
                    " : " + exc.Message + " / " + exc.InnerException?.Message);
                return new TChild[] { };
            }
        }
        
        #endregion

        #region Register

        /// <summary>
        /// Saves an item and its nested configuration properties and returns its Id. The main row
        /// is inserted or updated first, so nested rows can refer to it. Then each property marked
        /// ConfigurationProperty that is not simple, not an enum and not FromRelation is stored:
        /// generic types as dictionaries, arrays element by element, and anything else as one
        /// related row.
        /// </summary>
        public static Guid Register<T>(T item) where T : class
        {
            if (item == null)
                throw new ArgumentNullException(nameof(item));
            using (var connection = RatatoskSqlConnection.Create())
            {
                // Start with data
                // Create or update main table and child references
                var row = SqlDataPopulator.GetRowForItem(item, connection);
                SqlDataPopulator.InsertOrUpdate<T>(row.Table.TableName, row, connection);
                // The attribute index [0] is reached only after IsDefined succeeds, because &&
                // stops early; this query is lazy and runs inside the try below.
                var fields = typeof (T).GetProperties(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public)
                    .Where(
                        pi =>
                            !SqlDataPopulator.IsSimpleType(pi.PropertyType) &&
                            Attribute.IsDefined(pi, typeof (ConfigurationPropertyAttribute)) &&
                            !((ConfigurationPropertyAttribute) pi.GetCustomAttributes(typeof (ConfigurationPropertyAttribute), true)[0]).FromRelation &&
                            !pi.PropertyType.IsEnum
                        );

                try
                {
                    // Then nested properties
                    foreach (var pi in fields)
                    {
                        // A generic property is treated as Dictionary<R, S>: T plus its two
                        // generic arguments fill RegisterDictionary's three type parameters.
                        if (pi.PropertyType.IsGenericType)
                        {
                            // Dictionary
                            var listOfTypes = new List<Type> {typeof (T)};
                            listOfTypes.AddRange(pi.PropertyType.GetGenericArguments());

                            // Get generic method with two generic types
                            var mi = typeof (Configuration).GetMethod("RegisterDictionary",
                                System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static)?.MakeGenericMethod(listOfTypes.ToArray());
                            // The lookup goes by name among non-public static methods, so renaming
                            // RegisterDictionary makes this path throw MissingMethodException.
                            if (mi == null)
                                throw new MissingMethodException("RegisterDictionary method not found on type " + typeof(T).Name + " or derived types");
                            mi.Invoke(null, new object[] { item, row, pi, connection });
                        }
                        else
                        {
                            var types = new[] {pi.PropertyType};
                            var methodName = "RegisterSingleProperty";

                            // For an array property the element type becomes the generic argument,
                            // so Foo[] calls RegisterPropertyArray<Foo>.
                            if (pi.PropertyType.IsArray)
                            {
                                types = new[] {pi.PropertyType.GetElementType()};
                                methodName = "RegisterPropertyArray";
                            }

                            var mi = typeof (Configuration).GetMethod(methodName,
                                System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static)?.MakeGenericMethod(types);

                            if (mi == null)
                                throw new MissingMethodException(methodName + " method not found on type " + typeof(T).Name + " or derived types");
                            // The invoked method receives the parent row, the property value and
                            // the shared connection; exceptions it throws arrive wrapped in
                            // TargetInvocationException.
                            mi.Invoke(null, new[] {row, pi.GetValue(item, null), connection});
                        }
                    }

                    // The Id is read from the row after InsertOrUpdate, so it holds whatever value
                    // that call left in the row.
                    return row.Field<Guid>("Id");
                }
                catch (System.Reflection.TargetInvocationException ex)
                {
                    // Only the inner exception is kept as the cause, with the item and type name
                    // in the message.
                    throw new ConfigurationException(ex.InnerException, "Failed to register item {0} of type {1}.", new object[] {item, typeof(T).Name});
                }
            }
        }

        /// <summary>
        /// A null property is skipped; otherwise it gets its own row, and its relation to the
        /// parent row is written.
        /// </summary>
        private static void RegisterSingleProperty<T>(System.Data.DataRow parentRow, T property, RatatoskSqlConnection connection) where T : class
        {
            if (property == null)
                return;

            var row = SqlDataPopulator.GetRowForItem(property, connection);

            SqlDataPopulator.InsertOrUpdateRelation<T>(parentRow, row, property, connection);
        }

        // ReSharper disable once UnusedMember.Local => Accessed via reflection above
        private static void RegisterPropertyArray<T>(System.Data.DataRow parentRow, T[] property, RatatoskSqlConnection connection) where T : class
        {
            // A null array stores nothing, and elements go through RegisterSingleProperty, so null
            // elements are skipped as well.
            if (property == null)
                return;
            foreach (var p in property)
            {
                RegisterSingleProperty(parentRow, p, connection);
            }
        }

// ReSharper disable once UnusedMember.Local // Used explicitly above
        private static void RegisterDictionary<T, R, S>(T item, System.Data.DataRow parentRow, System.Reflection.PropertyInfo pi, RatatoskSqlConnection connection) where T : class
        {
            // If the property is generic but not exactly Dictionary<R, S>, this cast throws, and
            // Register reports that as a ConfigurationException.
            var dict = (Dictionary<R, S>)pi.GetValue(item, null);

            // Null or empty dictionaries write nothing; otherwise the pairs are stored under the
            // property's name against the parent row.
            if (dict == null || dict.Count == 0)
                return;

            SqlDataPopulator.SetKeyValuePairs<R, S>(pi.Name, parentRow, dict, connection);

        }

        #endregion
        /// <summary>
        /// Remove from Database.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="item"></param>
        /// <returns></returns>
        public static void Unregister<T>(T item) where T : class
        {
            // Null is rejected here; the deletion itself is carried out by
            // SqlDataPopulator.Remove.
            if (item == null)
                throw new ArgumentNullException(nameof(item));

            SqlDataPopulator.Remove(item);
        }
        #endregion

        #region MetaData

        /// <summary>
        /// Can be used to force add or update metadata. Useful for overriding normal abstract datastore configurations fx. for sample solutions.
        /// </summary>
        public static void AddOrUpdateMetaData(Guid metaDataId, string assemblyString, string typeName, string methodName)
        {
            // Any failure is rethrown with the id, type, assembly and method in the message.
            try
            {
                var info = new MetaDataInfo {AssemblyString = assemblyString, TypeName = typeName, Method = methodName};
                // The update delegate ignores the current entry and returns info, so an existing
                // id is overwritten and a new id is added.
                MetaDataCache.AddOrUpdate(metaDataId, info, (guid, i) => info);
            }
            catch (Exception e)
            {
                throw new ConfigurationException(e, string.Format("Failed to update Meta Data Id='{0}', Type='{1}', ", metaDataId, typeName) +
                                "Assembly='" + assemblyString + "', Method = '" + methodName + "'");
            }            
        }

        public static void RemoveMetaDataFromCache(Guid metaDataId)
        {
            MetaDataInfo value;
            // The result and the removed value are discarded, so the caller is not told whether
            // the id was present.
            MetaDataCache.TryRemove(metaDataId, out value);
        }

        public static Guid? GetMetaDataId(string typeName)
        {
            // Matches on Type only, ignoring the assembly. When several entries share the type
            // name, the first one from Find is used; null means there is none.
            var ids = MetaDataCache.Find(new KeyValuePair<string, string>("Type", typeName)).ToList();
            if (!ids.Any())
                return null;

            return ids.First();
        }

        public static bool MetaDataIdExists(Guid guid)
        {
            // Checks the in-memory cache only, not the MetaData table.
            return MetaDataCache.ContainsKey(guid);
        }

        #endregion

        /// <summary>
        /// Shared by CreateInstance and GetChildrenWithTypeNameLike for error logging.
        /// </summary>
        private static readonly Logger Logger = LogManager.GetLogger("Ratatosk.Configuration");
    }

    #region Data Object
    /// <summary>
    /// Members with this attribute defined are handled by DataStore.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public sealed class ConfigurationPropertyAttribute : Attribute
    {
        /// <summary>
        /// When true, Register skips the property, so it is not saved as a nested row.
        /// </summary>
        public bool FromRelation { get; set; }

        public int LoadOrder { get; set; }
    }
    #endregion
}

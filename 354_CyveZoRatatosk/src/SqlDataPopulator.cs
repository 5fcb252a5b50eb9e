/*
 * Maps configuration objects to rows of SQL tables and back, by building SQL text from DataRow
 * columns and reflected properties and running it through RatatoskSqlConnection. The
 * ConnectionString getter builds the connection string from settings on first use and derives the
 * server type, which other code reads through SqlServerType. Every table name passes through
 * FullyQualifyTableName, which adds the prefix read once into _tablePrefix. Reads go through
 * SelectAll, which copies reader values into rows made from an empty row's schema; writes first
 * run a COUNT(*) over key-column conditions and then choose INSERT or UPDATE. Relation, key-value,
 * custom and preset data each live in their own tables.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using CyveZo.Ratatosk.Dbms;
using NLog;

namespace CyveZo.Ratatosk
{
    /// <summary>
    /// Populates settings class from SQL database.
    /// </summary>
    public static class SqlDataPopulator
    {
        /// <summary>
        /// Cached connection string; while it is empty, the next read of ConnectionString tries to
        /// build it from settings again.
        /// </summary>
        private static string _connectionString = "";
        /// <summary>
        /// Serialises CreateEmptyRow and the table-level SelectAll across threads; only these paths
        /// take it, so the insert, update and delete methods run without it.
        /// </summary>
        private static readonly object ConfigurationLock = new object();
        private static readonly Regex Pat = new Regex("#");
        /// <summary>
        /// Starts as Unknown and is set either from the text of a connection string or from the
        /// DbmsType setting; an Unknown value read from settings never overwrites a type already
        /// known.
        /// </summary>
        private static SqlServerType _serverType = SqlServerType.Unknown;
        private static readonly Logger Logger = LogManager.GetLogger("Ratatosk.Configuration");

        internal static string ConnectionString
        {
            get
            {
                // The build runs only while the cached string is empty; when the configuration
                // file is absent the empty string is returned unchanged, so a later read tries
                // again.
                if (string.IsNullOrEmpty(_connectionString))
                {
                    if (!System.IO.File.Exists("CyveZo.Ratatosk.Configuration.dll.config"))
                    {
                        return _connectionString;
                    }

                    var settings = RatatoskConfiguration.GetSettings();
                    // At least one of AttachDBFilename and InitialCatalog must be set; with
                    // neither, a ConfigurationException is thrown instead of building a string
                    // that names no database.
                    if (!settings.Existance("AttachDBFilename") && !settings.Existance("InitialCatalog"))
                    {
                        throw new ConfigurationException("Connection setup bad - Not both InitialCatalog and AttachDBFileName can be empty");
                    }
                    if (settings.Existance("AttachDBFilename"))
                    {
                        // A file name sets the server type from its extension first;
                        // SetServerTypeFromConfig runs afterwards, so a parsable DbmsType other
                        // than Unknown takes precedence.
                        SetServerTypeFromConnectionString(settings.Value<string>("AttachDBFilename"));
                    }
                    SetServerTypeFromConfig(settings);
                    IDbmsConnectionStringBuilder dbmsConnectionController;
                    int dbmsVersion;
                    // DbmsVersion is optional; when it is missing or not an integer, null is
                    // passed and the builder is created for the server type without a version.
                    if (settings.Existance("DbmsVersion") && int.TryParse(settings["DbmsVersion"], out dbmsVersion))
                    {
                        dbmsConnectionController = RatatoskSqlConnection.DbmsConnectionController.CreateDbmsConnectionStringBuilder(_serverType, dbmsVersion);
                    }
                    else
                    {
                        dbmsConnectionController = RatatoskSqlConnection.DbmsConnectionController.CreateDbmsConnectionStringBuilder(_serverType, null);
                    }
                    // The new string is also pushed to RatatoskSqlConnection, and the metadata
                    // cache is cleared so that no cached metadata from an earlier connection
                    // survives.
                    _connectionString = dbmsConnectionController.BuildConnectionString(settings);
                    RatatoskSqlConnection.ConnectionString = _connectionString;
                    MetaDataHandler.ResetMetaDataCache();
                }
                return _connectionString;
            }
            set
            {
                // A non-empty value sets the server type from its own text; an empty value falls
                // back to DbmsType from settings when the configuration file exists. The metadata
                // cache is reset only when the server type is not Unknown after this step.
                _connectionString = value;
                RatatoskSqlConnection.ConnectionString = value;
                if (!string.IsNullOrEmpty(value))
                {
                    SetServerTypeFromConnectionString(value);
                }
                else if (System.IO.File.Exists("CyveZo.Ratatosk.Configuration.dll.config"))
                {
                    SetServerTypeFromConfig(RatatoskConfiguration.GetSettings());
                }

                if (_serverType != SqlServerType.Unknown)
                {
                    MetaDataHandler.ResetMetaDataCache();
                }
            }
        }

        private static void SetServerTypeFromConfig(RatatoskSettings settings)
        {
            SqlServerType type;
            if (settings?.Existance("DbmsType") == true && Enum.TryParse(settings["DbmsType"], out type))
            {
                _serverType = type == SqlServerType.Unknown ? _serverType : type;
            }
        }

        private static void SetServerTypeFromConnectionString(string value)
        {
            if (!string.IsNullOrEmpty(value))
            {
                // .db3 is tested before .db because any text containing .db3 also contains .db:
                // "data.db3" gives MsSqlite, "data.db" gives Sqlite, and any other non-empty
                // string gives Server. Null or empty input leaves the type unchanged.
                if (value.Contains(".db3"))
                {
                    _serverType = SqlServerType.MsSqlite;
                }
                else if (value.Contains(".db"))
                {
                    _serverType = SqlServerType.Sqlite;
                }
                else
                {
                    _serverType = SqlServerType.Server;
                }
            }
        }

        internal static string DatabaseTablePrefix
        {
            get
            {
                // Read from the TablePrefix setting with "Ratatosk" as the fallback, then cached;
                // an empty result makes the next access read the setting again.
                if (string.IsNullOrEmpty(_tablePrefix))
                {
                    _tablePrefix = RatatoskConfiguration.TryGetSetting("CyveZo.Ratatosk.Configuration", "TablePrefix", "Ratatosk");
                }
                return _tablePrefix;
            }
        }

        /// <summary>
        /// Returns the type as last derived; reading it does not trigger the ConnectionString
        /// build, so it stays Unknown until a string is built or assigned.
        /// </summary>
        internal static SqlServerType SqlServerType => _serverType;

        private static string _tablePrefix;

        /// <summary>
        /// Resolves the table from T or its nearest base type that has a table, and creates a
        /// connection when none is passed; a connection created here is not disposed by this
        /// method.
        /// </summary>
        internal static IEnumerable<DataRow> SelectAll<T>(RatatoskSqlConnection connection = null, params KeyValuePair<string, string>[] constraints)
        {
            var typeName = GetTableNameForType<T>();
            if (connection == null)
            {
                connection = RatatoskSqlConnection.Create();
            }
            return SelectAll(connection, typeName, constraints);
        }

        internal static IEnumerable<DataRow> SelectAll(RatatoskSqlConnection connection, string tableName, params KeyValuePair<string, string>[] constraints)
        {
            lock (ConfigurationLock)
            {
                // The empty row supplies the table schema, used both to drop constraints on
                // unknown columns and as the template for every returned row.
                var row = connection.CreateEmptyRow(tableName);

                // The private overload returns a fully built list, so the whole query runs while
                // the lock is held.
                return SelectAll(FullyQualifyTableName(tableName), row, connection, constraints);
            }
        }

        #region Helpers

        /// <summary>
        /// Doubles every single quote so the value can sit inside a quoted SQL literal, for example
        /// O'Hara becomes O''Hara; null stays null.
        /// </summary>
        private static string EscapeSql(string value) => value?.Replace("'", "''");

        /// <summary>
        /// Keeps only constraints whose key names a column of the table and turns each into key =
        /// 'value', so {Name, O'Hara} becomes Name = 'O''Hara'; a key that is not a column is
        /// dropped without error.
        /// </summary>
        private static string[] DoPairs(DataTable table, params KeyValuePair<string, string>[] constraints) =>
            constraints.Where(c => table.Columns.Contains(c.Key)).Select(p => p.Key + " = '" + EscapeSql(p.Value) + "'").ToArray();

        private static IEnumerable<DataRow> SelectAll(string tableName, DataRow r, RatatoskSqlConnection connection, params KeyValuePair<string, string>[] constraints)
        {
            var results = new List<DataRow>();
            var pairs = DoPairs(r.Table, constraints);
            var cmd = new StringBuilder();

            // tableName arrives already qualified; FullyQualifyTableName returns a prefixed name
            // unchanged, so qualifying it again has no effect.
            cmd.AppendFormat("SELECT * FROM {0}", FullyQualifyTableName(tableName));
            if (pairs != null && pairs.Length > 0)
            {
                cmd.AppendFormat(" WHERE {0}", string.Join(" AND ", pairs));
            }

            // The connection appends its own ordering clause, so the row order is set by the
            // connection rather than by this method.
            cmd.Append(connection.DefaultOrderBy());

            using (var readCommand = connection.CreateCommand(cmd.ToString()))
            {
                using (var reader = readCommand.ExecuteReader())
                {
                    // One buffer is reused for every record; assigning ItemArray stores the values
                    // in the new row's columns, and the reader's column count and order must match
                    // the empty row's schema because the assignment is positional.
                    var values = new object[reader.FieldCount];

                    while (reader.Read())
                    {
                        reader.GetValues(values);
                        var newDr = r.Table.NewRow();
                        newDr.ItemArray = values;
                        results.Add(newDr);
                    }
                }

                return results;
            }
        }

        #endregion

        /// <summary>
        /// Upsert keyed on Name, Version and the row's non-empty Guid columns ending in Id: a count
        /// of zero means insert, otherwise update. A new row gets an Id if it has none, and a
        /// MetaDataId pointing at the MetaData entry for T's full name and assembly, which is
        /// created the first time it is needed.
        /// </summary>
        internal static void InsertOrUpdate<T>(string tableName, DataRow row, RatatoskSqlConnection connection)
        {
            try
            {
                var query = new StringBuilder($"SELECT COUNT(*) FROM ");
                query.Append(FullyQualifyTableName(tableName));
                // Guid Id columns holding DBNull or Guid.Empty are left out of the existence
                // check, so a row without an Id yet is matched by Name and Version alone.
                var columns = row.Table.Columns.Cast<DataColumn>()
                    .Where(col => (col.ColumnName.EndsWith("Id") && col.DataType == typeof(Guid) && (row[col] != DBNull.Value) && row.Field<Guid>(col) != Guid.Empty) ||
                                  (col.ColumnName == "Name") || (col.ColumnName == "Version"))
                    .Select(col => " " + SqlUtilities.RowValueExpressionToDbString(row, col) + " ");
                query.Append(" WHERE ");
                query.Append(string.Join(" AND ", columns.ToArray()));

                using (var cmd = connection.CreateCommand(query.ToString()))
                {
                    // The scalar is cast straight to int, so COUNT(*) must come back from the
                    // provider as an int.
                    if ((int)cmd.ExecuteScalar() == 0)
                    {
                        // Id is filled before the insert so the new row always has a key; an
                        // existing non-empty Id is kept.
                        if (row["Id"] == null || row["Id"].ToString() == string.Empty || (Guid)row["Id"] == Guid.Empty)
                        {
                            row["Id"] = Guid.NewGuid();
                        }

                        // Only the simple assembly name, the text before the first comma of the
                        // full name, is stored; for example "Foo, Culture=neutral" gives "Foo".
                        var assemblyName = typeof(T).Assembly.FullName.Split(',')[0];

                        using (var metaDataCmd = connection.CreateCommand("SELECT Id FROM " + FullyQualifyTableName("MetaData") +
                                                                          " WHERE Type='" + typeof(T).FullName + "' AND " +
                                                                          "Assembly = '" + assemblyName + "'"))
                        {
                            var result = metaDataCmd.ExecuteScalar();
                            Guid metaDataId;

                            // A null result means T has no MetaData row yet, so a new Id is made
                            // and inserted below; Guid and string results are both accepted, and
                            // any other type raises RatatoskSqlException.
                            if (result == null)
                            {
                                metaDataId = Guid.NewGuid();
                            }
                            else if (result is Guid)
                            {
                                metaDataId = (Guid)result;
                            }
                            else if (result is string)
                            {
                                metaDataId = Guid.Parse(result.ToString());
                            }
                            else
                            {
                                throw new RatatoskSqlException($"Value of {result} was not possible to convert into a Guid");
                            }

                            // The MetaData insert happens only for a newly generated Id, so an
                            // existing entry for this type and assembly is reused, not duplicated.
                            if (result == null)
                            {
                                var miniQuery = "INSERT INTO " + FullyQualifyTableName("MetaData") + " (Id, Type, Assembly) " +
                                                $"VALUES ('{metaDataId}', '{typeof(T).FullName}', '{assemblyName}')";
                                using (var miniCmd = connection.CreateCommand(miniQuery))
                                {
                                    miniCmd.ExecuteNonQuery();
                                }
                            }

                            // Tables without a MetaDataId column still cause the MetaData entry to
                            // exist, but the row does not reference it.
                            if (row.Table.Columns.Contains("MetaDataId"))
                            {
                                row["MetaDataId"] = metaDataId;
                            }
                        }

                        InsertRow(connection, tableName, row);
                    }
                    else
                    {
                        // Any count above zero goes to Update, which itself requires exactly one
                        // affected row.
                        Update(connection, tableName, row);
                    }
                }
            }
            catch (RatatoskSqlException e)
            {
                throw new ConfigurationException(e, "Failed to insert or update data in table " + tableName + ".");
            }
        }

        /// <summary>
        /// Upsert that matches on all Guid Id columns, Name and Version plus the caller's
        /// constraints, formatted by SqlUtilities.FormatForDb. The same WHERE clause is reused for
        /// the UPDATE, so the update targets the rows the count found. SQL-layer failures are
        /// rethrown as ConfigurationException naming the table.
        /// </summary>
        public static void InsertOrUpdateRow(string tableName, DataRow row, IEnumerable<KeyValuePair<string, object>> constraints, RatatoskSqlConnection connection)
        {
            try
            {
                var fullTableName = FullyQualifyTableName(tableName);
                var query = new StringBuilder($"SELECT COUNT(*) FROM " + fullTableName);
                // Unlike InsertOrUpdate<T>, Guid Id columns are matched whatever their value,
                // including empty ones.
                var columns = row.Table.Columns.Cast<DataColumn>()
                    .Where(col => (col.ColumnName.EndsWith("Id") && col.DataType == typeof(Guid)) ||
                                  (col.ColumnName == "Name") || (col.ColumnName == "Version"))
                    .Select(col => " " + SqlUtilities.RowValueExpressionToDbString(row, col) + " ").ToList();

                string whereClause = null;
                // kvPairs is never null, so UpdateRow can filter columns with it even when no
                // constraints were passed.
                var kvPairs = constraints?.ToList() ?? new List<KeyValuePair<string, object>>();
                if (columns.Any() || constraints != null)
                {
                    var wheresb = new StringBuilder();
                    wheresb.Append(" WHERE ");
                    wheresb.Append(string.Join(" AND ", columns.ToArray()));
                    if (constraints != null)
                    {
                        wheresb.Append(" AND ");
                        var pairs = kvPairs.Select(ct => ct.Key + " = " + SqlUtilities.FormatForDb(ct.Value));
                        wheresb.Append(string.Join(" AND ", pairs.ToArray()));
                    }

                    whereClause = wheresb.ToString();
                }

                if (!string.IsNullOrEmpty(whereClause))
                {
                    query.Append(whereClause);
                }
                using (var cmd = connection.CreateCommand(query.ToString()))
                {
                    if ((int)cmd.ExecuteScalar() == 0)
                    {
                        // This overload formats every value with SqlUtilities.FormatForDb, unlike
                        // the public InsertRow, which uses RowValueToDbString.
                        InsertRow(row, connection, fullTableName);
                    }
                    else
                    {
                        UpdateRow(row, kvPairs, connection, fullTableName, whereClause);
                    }
                }
            }
            catch (RatatoskSqlException e)
            {
                throw new ConfigurationException(e, "Failed to insert or update data in table " + tableName + ".");
            }
        }

        /// <summary>
        /// Sets every column except those named by a constraint key, so constraint columns keep
        /// their stored values. Each assignment is the comparison text from
        /// RowValueExpressionToDbString with " is " replaced by "=", which turns a comparison of
        /// the form col is null into the assignment col=null.
        /// </summary>
        private static void UpdateRow(DataRow row, IEnumerable<KeyValuePair<string, object>> constraints, RatatoskSqlConnection connection, string fullTableName, string whereClause)
        {
            var updates = new StringBuilder("UPDATE " + fullTableName + " SET ");
            var the_columns = row.Table.Columns.Cast<DataColumn>();
            if (constraints != null)
            {
                the_columns = the_columns.Where((col) => constraints.All((kp) => kp.Key != col.ColumnName));
            }
            updates.Append(" " + string.Join(", ", the_columns.Select((col) =>
                SqlUtilities.RowValueExpressionToDbString(row, col).Replace(" is ", "="))
                ) + " ");

            if (!string.IsNullOrEmpty(whereClause))
            {
                updates.Append(whereClause);
            }
            using (var cmd = connection.CreateCommand(updates.ToString()))
            {
                cmd.ExecuteNonQuery();
            }
        }

        private static void InsertRow(DataRow row, RatatoskSqlConnection connection, string fullTableName)
        {
            // Lists every column in brackets and formats each value with FormatForDb, taking both
            // lists from the same column collection so their order matches.
            var insert = new StringBuilder("INSERT INTO " + fullTableName + " ");
            insert.Append("(" + string.Join(", ", row.Table.Columns.Cast<DataColumn>().Select((col) => "[" + col.ColumnName + "]").ToArray()) + ")");
            insert.Append(" VALUES (" + string.Join(", ", row.Table.Columns.Cast<DataColumn>().Select((col) => SqlUtilities.FormatForDb(row[col])).ToArray()) + ")");
            using (var cmd = connection.CreateCommand(insert.ToString()))
            {
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Updates non-key columns and matches on key columns: Name, Version, Id, and Guid columns
        /// ending in Id. MetaDataId is never set and is a key only when it is a Guid column. When
        /// only key columns exist it returns without running any SQL.
        /// </summary>
        private static void Update(RatatoskSqlConnection connection, string tableName, DataRow row)
        {
            var update = new StringBuilder("UPDATE " + FullyQualifyTableName(tableName));
            // Id and MetaDataId are excluded whatever their type; other columns ending in Id are
            // excluded only when their type is Guid.
            var first = row.Table.Columns.Cast<DataColumn>().Where((col) => ((col.ColumnName != "Name") && (col.ColumnName != "Version") && (col.ColumnName != "Id")) && (col.ColumnName != "MetaDataId") && ((!col.ColumnName.EndsWith("Id") || (col.DataType != typeof(Guid))))).Select((col) => SqlUtilities.RowValueExpressionToDbString(row, col).Replace(" is ", "=") ?? "").ToList();
            if (!first.Any())
            {
                return;
            }
            update.Append(" SET ");
            update.Append(string.Join(", ", first.ToArray()));

            // The key conditions use RowValueExpressionToDbString's output as is, without the " is
            // " replacement applied to the SET list.
            var the_columns = row.Table.Columns.Cast<DataColumn>().Where((col) => ((col.ColumnName == "Name") || ((col.ColumnName.EndsWith("Id") && (col.DataType == typeof(Guid)))) || (col.ColumnName == "Version"))).Select((col) => SqlUtilities.RowValueExpressionToDbString(row, col) ?? "");
            update.Append(" WHERE ");
            update.Append(string.Join(" AND ", the_columns.ToArray()));
            using (var cmd = connection.CreateCommand(update.ToString()))
            {
                // Exactly one row must change; zero or several affected rows raise a
                // ConfigurationException carrying the row's Name and the table.
                if (cmd.ExecuteNonQuery() != 1)
                    throw new ConfigurationException(Properties.Resources.FailedOperation, "update", row["Name"], tableName);
            }
        }

        /// <summary>
        /// Inserts every column of the row with values from SqlUtilities.RowValueToDbString; the
        /// column list and the value list are built from one name list, so their order matches.
        /// InsertOrUpdate&lt;T&gt; and SetKeyValuePairs write through this method.
        /// </summary>
        public static void InsertRow(RatatoskSqlConnection connection, string tableName, DataRow row)
        {
            var insert = new StringBuilder("INSERT INTO " + FullyQualifyTableName(tableName));

            var changedValueColumns = row.Table.Columns.Cast<DataColumn>().Select((col) => col.ColumnName).ToList();
            insert.Append("(" + string.Join(", ", changedValueColumns.Select((c) => "[" + c + "]").ToArray()) + ") ");

            var tempCol = changedValueColumns.Select((s) => SqlUtilities.RowValueToDbString(row, row.Table.Columns[s]));
            insert.Append(" VALUES (" + string.Join(", ", tempCol.ToArray()) + ")");
            using (var cmd = connection.CreateCommand(insert.ToString()))
            {
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Writes the link between a parent row and a child row into a relation table named after
        /// the parent table plus the unprefixed child table name. Columns not ending in Id are
        /// filled from same-named properties of item. A COUNT(*) on the two Ids then picks insert
        /// or update, and SQL-layer failures are rethrown with both rows' values.
        /// </summary>
        internal static void InsertOrUpdateRelation<T>(DataRow parentRow, DataRow childRow, T item, RatatoskSqlConnection connection)
        {
            var p = parentRow.Table.TableName;
            // Replace removes every occurrence of the prefix; with prefix Ratatosk, parent table
            // RatatoskProgram and child RatatoskSetting give relation table RatatoskProgramSetting
            // with columns ProgramId and SettingId.
            var c = p.Replace(DatabaseTablePrefix, "");
            var childName = childRow.Table.TableName.Replace(DatabaseTablePrefix, "");
            var relTableName = p + childName;

            var row = CreateEmptyRow(relTableName, connection);
            row[c + "Id"] = parentRow["Id"];
            row[childName + "Id"] = childRow["Id"];
            // Every non-Id column must match a property of T, public or not; a missing one throws
            // ArgumentNullException.
            foreach (DataColumn relCol in row.Table.Columns.Cast<DataColumn>().Where((col) => !col.ColumnName.EndsWith("Id")))
            {
                var pi = typeof(T).GetProperty(relCol.ColumnName, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
                if (pi == null)
                    throw new System.ArgumentNullException(nameof(pi));
                row[relCol] = pi.GetValue(item, null);
            }

            // Both Id columns must hold Guids, since Field<Guid> reads them to build the lookup.
            var relQuery = "SELECT COUNT(*) FROM " + FullyQualifyTableName(relTableName) + " " +
                           $"WHERE {c}Id = '{parentRow.Field<Guid>("Id")}' AND {childName}Id = '{childRow.Field<Guid>("Id")}'";
            try
            {
                using (var rel = connection.CreateCommand(relQuery))
                {
                    if ((int)rel.ExecuteScalar() == 0)
                    {
                        InsertRelation(connection, c, childName, row);
                    }
                    else
                    {
                        UpdateRelation(connection, c, childName, row);
                    }
                }
            }
            catch (RatatoskSqlException e)
            {
                throw new ConfigurationException(e, "Failed to insert or update relation for item '{0}'. Parent data was '{1}', child data was '{2}'.",
                    item,
                    string.Join(", ", parentRow.ItemArray.Select(o => o == null ? "null" : o.ToString()).ToArray()),
                    string.Join(", ", childRow.ItemArray.Select(o => o == null ? "null" : o.ToString()).ToArray()));
            }
        }

        private static void InsertRelation(RatatoskSqlConnection connection, string parentName, string childName, DataRow row)
        {
            // parentName and childName are unprefixed here; FullyQualifyTableName adds the prefix
            // back to the joined name.
            var tableName = parentName + childName;
            var insert = new StringBuilder("INSERT ");
            var valueColumns = row.Table.Columns.Cast<DataColumn>().Select((col) => "[" + col.ColumnName + "]");
            // Every non-null value is written as a quoted string from ToString(), whatever the
            // column type; the insert must affect exactly one row or a ConfigurationException is
            // thrown.
            var values = row.ItemArray.Select((item) => item != null
                ? ("'" + EscapeSql(item.ToString()) + "'")
                : "null");

            insert.Append("INTO " + FullyQualifyTableName(tableName) + " (" + string.Join(", ", valueColumns.ToArray()) + ") " +
                          "VALUES (" + string.Join(", ", values.ToArray()) + ")");
            using (var cmd = connection.CreateCommand(insert.ToString()))
            {
                if (cmd.ExecuteNonQuery() != 1)
                    throw new ConfigurationException("Failed to insert relation between tables " + parentName + " and " + childName + ".");
            }
        }

        private static void UpdateRelation(RatatoskSqlConnection connection, string parentName, string childName, DataRow row)
        {
            // A relation table with only its two Id columns has nothing to update, so it returns
            // without SQL.
            if (row.Table.Columns.Count == 2)
            {
                return;
            }
            var relTableName = FullyQualifyTableName(parentName + childName);
            var update = new StringBuilder("UPDATE " + relTableName + " ");
            // Null and DBNull columns are left out of SET, so they keep their stored values; the
            // two Id columns are used only in the WHERE.
            var values = row.Table.Columns.Cast<DataColumn>()
                .Where((col) => col.ColumnName != parentName + "Id" && col.ColumnName != childName + "Id" && (row[col] != DBNull.Value) && (row[col] != null))
                .Select((col) => "[" + col.ColumnName + "] = " + SqlUtilities.RowValueToDbString(row, col) + " ");
            update.Append("SET " + string.Join(", ", values.ToArray()));
            update.Append(" WHERE " + parentName + "Id = " +
                          SqlUtilities.RowValueToDbString(row, row.Table.Columns[parentName + "Id"]) +
                          " AND " + childName + "Id = " +
                          SqlUtilities.RowValueToDbString(row, row.Table.Columns[childName + "Id"]));
            using (var cmd = connection.CreateCommand(update.ToString()))
            {
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Finds or builds the row for item, deletes rows in related tables that point at its Id,
        /// then deletes the row itself. If no stored row matched, the final delete affects zero
        /// rows and throws.
        /// </summary>
        internal static void Remove<T>(T item) where T : class
        {
            using (var connection = RatatoskSqlConnection.Create())
            {
                var row = GetRowForItem(item, connection);
                RemoveRelations(item, row);
                Remove(GetTableNameForType<T>(),row);
            }
        }

        /// <summary>
        /// null becomes "IS NULL", strings are escaped and quoted, Guids are quoted, other values
        /// use ToString() unquoted; for example (Count, 3) gives Count=3 and (Name, "A") gives
        /// Name='A'.
        /// </summary>
        internal static string FormatDbQuery(KeyValuePair<string, object> kp)
        {
            switch (kp.Value)
            {
                case null:
                    return kp.Key + " IS NULL";
                case string s:
                    return string.Format("{0}='{1}'", kp.Key, EscapeSql(s));
                case Guid s:
                    return string.Format("{0}='{1}'", kp.Key, kp.Value);
                default:
                    return string.Format("{0}={1}", kp.Key, kp.Value);
            }
        }

        /// <summary>
        /// Deletes every row matching all constraints; a COUNT(*) first returns early when none
        /// match. Unlike the DataRow overload, any number of rows may be removed.
        /// </summary>
        internal static void Remove(string tableName, IEnumerable<KeyValuePair<string, object>> constraints)
        {
            using (var connection = RatatoskSqlConnection.Create())
            {
                var conArray = constraints.Select(FormatDbQuery).ToArray();  
                var query = "SELECT COUNT(*) FROM " + FullyQualifyTableName(tableName) +
                            " WHERE " + string.Join(" AND ", conArray);
                using (var countCommand = connection.CreateCommand(query))
                {
                    if ((int)countCommand.ExecuteScalar() == 0)
                    {
                        return;
                    }
                }

                query = "DELETE FROM " + FullyQualifyTableName(tableName) + " WHERE " +
                        string.Join(" AND ", conArray);
                using (var deleteCommand = connection.CreateCommand(query))
                {
                    deleteCommand.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Takes the related tables from the relation lists of the cached table entry and deletes
        /// rows whose &lt;table name&gt;Id column equals the row's Id. Union drops repeated
        /// statements, so a table in both lists is cleared once.
        /// </summary>
        internal static void RemoveRelations<T>(T item, DataRow row) where T : class
        {
            // The row must carry a Guid Id column; Field<Guid> throws otherwise.
            var id = row.Field<Guid>("Id");
            var metaDataCols = RatatoskSqlConnection.TableCache[FullyQualifyTableName(GetTableNameForType<T>())];
            var childQueries = metaDataCols.ChildRelations.Cast<DataTable>().Select((t) => $"DELETE FROM {t.TableName} WHERE {GetTableNameForType<T>()}Id = '{id}'");
            var parentQueries = metaDataCols.ParentRelations.Cast<DataTable>().Select((t) => $"DELETE FROM {t.TableName} WHERE {GetTableNameForType<T>()}Id = '{id}'");

            using (var connection = RatatoskSqlConnection.Create())
            {
                try
                {
                    foreach (string query in childQueries.Union(parentQueries))
                    {
                        using (var command = connection.CreateCommand(query))
                        {
                            command.ExecuteNonQuery();
                        }
                    }
                }
                catch (RatatoskSqlException e)
                {
                    throw new ConfigurationException(e, $"Failed to delete item '{item}'");
                }
            }
        }

        // Note - Does not delete relations!
        private static void Remove(string tableName, DataRow row)
        {
            // Every column is part of the WHERE, so only a stored row whose values all equal the
            // DataRow is deleted, and exactly one affected row is required.
            using (var connection = RatatoskSqlConnection.Create())
            {
                try
                {
                    var query = new StringBuilder("DELETE FROM " + FullyQualifyTableName(tableName) + " WHERE ");
                    var conditions = row.Table.Columns.Cast<DataColumn>().Select((col) => SqlUtilities.RowValueExpressionToDbString(row, col) ?? "");
                    query.Append(string.Join(" AND ", conditions.ToArray()));

                    using (var cmd = connection.CreateCommand(query.ToString()))
                    {
                        if (cmd.ExecuteNonQuery() != 1)
                            throw new ConfigurationException(Properties.Resources.FailedOperation, "delete", row.Field<string>("Name"), tableName);
                    }
                }
                catch (RatatoskSqlException e)
                {
                    throw new ConfigurationException(e, "Failed to remove data from table " + tableName + ".");
                }
            }
        }

        /// <summary>
        /// Runs caller-supplied SQL on a new connection; a RatatoskSqlException is caught and
        /// ignored, other exceptions propagate.
        /// </summary>
        public static void PassThruNonQuery(string sql)
        {
            try
            {
                using (var c = RatatoskSqlConnection.Create())
                {
                    using (var nq = c.CreateCommand(sql))
                    {
                        nq.ExecuteNonQuery();
                    }
                }
            }
            catch (RatatoskSqlException)
            { /* just silently move on */ }
        }
        
        /// <summary>
        /// Uses its own connection and disposes it before the caller gets the row; the lock keeps
        /// concurrent schema fetches apart.
        /// </summary>
        public static DataRow CreateEmptyRow(string tableName)
        {
            lock (ConfigurationLock)
            {
                using (var connection = RatatoskSqlConnection.Create())
                {
                    return connection.CreateEmptyRow(tableName);
                }
            }
        }

        public static DataRow CreateEmptyRow(string tableName, RatatoskSqlConnection connection)
        {
            lock (ConfigurationLock)
            {
                return connection.CreateEmptyRow(tableName);
            }
        }

        /// <summary>
        /// Looks the item up by its key properties that are not marked FromRelation, compared as
        /// strings. More than one match throws; no match builds a new row from the key values with
        /// a fresh Id. Finally every column whose property is not Id and is either unattributed or
        /// FromRelation is copied from the item.
        /// </summary>
        internal static DataRow GetRowForItem<T>(T item, RatatoskSqlConnection connection) where T : class
        {
            var keyColumns = GetKeyColumnsForItem(item);
            // Indexing GetCustomAttributes with [0] relies on the attribute being present;
            // GetKeyColumnsForItem only yields attributed properties, so the index holds. Null
            // values become empty strings.
            var attributes = keyColumns
                .Select(p =>
                    new
                    {
                        p,
                        at =
                            (ConfigurationPropertyAttribute)
                            typeof(T).GetProperty(p.Key,
                                    BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance)?.
                                GetCustomAttributes(typeof(ConfigurationPropertyAttribute), true)[0]
                    })
                .Where(c => c.at != null && !c.at.FromRelation)
                .Select(c => new { Cac = c, v = c.p.Value == null ? string.Empty : c.p.Value.ToString() })
                .Select(c => new KeyValuePair<string, string>(c.Cac.p.Key, c.v))
                .ToList();
            var select = new List<DataRow>(
                SelectAll<T>(connection, attributes.ToArray()));
            DataRow row = null;
            int k = select.Count;
            
            if (k > 1)
            {
                throw new ConfigurationException("Ambiguous match for item {0}. Found {1} entries with constraints: {2}.", item, k, string.Join(",", attributes.Select(p => p.Key + " = '" + p.Value + "'").ToArray()));
            }

            if (k == 0)
            {
                row = CreateEmptyRow(GetTableNameForType<T>(), connection);
                 foreach (var pair in keyColumns)
                 {
                     if ((pair.Value != null) && row.Table.Columns.Contains(pair.Key))
                     {
                         row[pair.Key] = pair.Value;
                     }
                 }
                
                // A key property may already have filled Id; only a missing or empty Id gets a new
                // Guid.
                if ((row["Id"] == null) || (row["Id"] == DBNull.Value) || row.Field<Guid>("Id") == Guid.Empty)
                {
                    row["Id"] = Guid.NewGuid();
                }
            }
            else if (k == 1)
                row = select[0];

            if (row == null)
            {
                throw new RatatoskSqlException("row is null when actual value expected");
            }

            var query = row.Table.Columns.Cast<DataColumn>().Select(col => new
            {
                col,
                pi = item.GetType().GetProperty(col.ColumnName,
                    BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public)
            }).Where(c => c.pi != null && c.pi.Name != "Id" &&
                          ((!Attribute.IsDefined(c.pi, typeof(ConfigurationPropertyAttribute))) ||
                           (Attribute.IsDefined(c.pi, typeof(ConfigurationPropertyAttribute)) &&
                            ((ConfigurationPropertyAttribute) (c.pi.GetCustomAttributes(
                                typeof(ConfigurationPropertyAttribute), false)[0])).FromRelation))).
                Select(c => new {c.col, Value = c.pi.GetValue(item, null)});
            foreach (var info in query)
            {
                row[info.col] = info.Value;
            }

            return row;
        }

        /// <summary>
        /// Walks from T up its base types and returns the first type name whose prefixed table
        /// exists; a class Derived : Base with only a Base table returns "Base". Reaching object
        /// throws ConfigurationException, and a null base type, as for an interface, throws
        /// ArgumentException.
        /// </summary>
        public static string GetTableNameForType<T>()
        {
            var type = typeof(T);
            var found = false;
            while (((type != typeof(object)) && !found))
            {
                if (type == null)
                {
                    throw new ArgumentException("Table not found among subtypes of " + typeof(T).Name);
                }
                found = TableExists(FullyQualifyTableName(type.Name));
                if (!found)
                {
                    type = type.BaseType;
                }
            }
            if (found)
            {
                return type.Name;
            }
            throw new ConfigurationException("No tables exists for data of type " + typeof(T).Name + " one of its base types.");
        }

        public static Guid GetMetaDataId<T>(ref DataRow row)
        {
            return MetaDataHandler.GetMetaDataId<T>(ref row);
        }

        public static Guid GetMetaDataId<T>(ref DataRow row, RatatoskSqlConnection connection)
        {
            return MetaDataHandler.GetMetaDataId<T>(ref row, connection);
        }

        /// <summary>
        /// Adds the prefix unless the name already starts with it or equals
        /// ProductDefinitionCheckList, which is kept as is; with prefix Ratatosk, Setting becomes
        /// RatatoskSetting and RatatoskSetting is unchanged.
        /// </summary>
        internal static string FullyQualifyTableName(string typeName)
        {
            return typeName.StartsWith(DatabaseTablePrefix) || typeName == "ProductDefinitionCheckList" ? typeName : DatabaseTablePrefix + typeName;
        }

        public static bool TableExists(string tableName)
        {
            return RatatoskSqlConnection.TableExists(FullyQualifyTableName(tableName));
        }

        public static Guid GetIdForItem<T>(T item) where T : class
        {
            using (var conn = RatatoskSqlConnection.Create())
            {
                return GetIdForItem(item, conn);
            }
        }

        /// <summary>
        /// Uses the value of an attributed Guid property named Id when T has one, even if it is
        /// still Guid.Empty; otherwise the Id is read from the table using the item's key
        /// properties.
        /// </summary>
        public static Guid GetIdForItem<T>(T item, RatatoskSqlConnection connection) where T : class 
        {
            if (item == null)
                throw new ArgumentNullException(nameof(item));
            
            var idProp = typeof(T).GetProperties(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).Where((p) => p.Name == "Id" && p.PropertyType == typeof(Guid) && Attribute.IsDefined(p, typeof(ConfigurationPropertyAttribute))).FirstOrDefault();
            if (idProp != null)
            {
                return (Guid)idProp.GetValue(item, null);
            }

            // Id property not found - look it up from SQL database.
            return GetIdForItemFromSql(item, connection);
        }

        private static Guid GetIdForItemFromSql<T>(T item, RatatoskSqlConnection connection) where T : class
        {
            // Builds the same non-FromRelation key conditions as GetRowForItem, with escaped
            // string values.
            var keyPairs = GetKeyColumnsForItem(item).Select(p => new { p, at = (ConfigurationPropertyAttribute)typeof(T).GetProperty(p.Key, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance)?.GetCustomAttributes(typeof(ConfigurationPropertyAttribute), true)[0] }).Where(c => c.at != null && !c.at.FromRelation).Select(c => new { Cac = c, v = c.p.Value == null ? string.Empty : c.p.Value.ToString() }).Select(c => c.Cac.p.Key + " = '" + EscapeSql(c.v) + "'");

            var query = new StringBuilder("SELECT [Id] FROM " + FullyQualifyTableName(GetTableNameForType<T>()));
            var queryArr = keyPairs.ToList();
            // With no key properties there is no WHERE, and ExecuteScalar yields the Id of the
            // first row the table returns.
            if (queryArr.Count > 0)
            {
                query.Append(" WHERE " + string.Join(" AND ", queryArr));
            }

            using (var cmd = connection.CreateCommand(query.ToString()))
            {
                var res = cmd.ExecuteScalar();
                // No row or DBNull gives Guid.Empty; a Guid is returned directly and any other
                // result is parsed from its text.
                switch (res)
                {
                    case null:
                    case DBNull value:
                        return Guid.Empty;
                    case Guid guid:
                        return guid;
                    default:
                        return Guid.Parse(res.ToString());
                }
            }
        }

        /// <summary>
        /// Enums are excluded here and handled separately by GetKeyColumnsForItem; decimal,
        /// DateTime and nullable types are not in the list.
        /// </summary>
        public static bool IsSimpleType(Type type) => !type.IsEnum && !type.IsArray &&
                                                      (type == typeof(bool) || type == typeof(byte) || type == typeof(short) || type == typeof(int) || type == typeof(long) ||
                                                       type == typeof(char) || type == typeof(string) || type == typeof(float) || type == typeof(double) ||
                                                       type == typeof(Guid) || type == typeof(Version) || type == typeof(Type) || type == typeof(DateTimeOffset) ||
                                                       type == typeof(uint) || type == typeof(ulong) || type == typeof(ushort));

        /// <summary>
        /// Key properties are attributed ones that are a Guid with a non-empty value, another
        /// simple type, or an enum; a Guid still at Guid.Empty is left out, so an unsaved item's
        /// empty Id never enters the match.
        /// </summary>
        internal static IEnumerable<KeyValuePair<string, object>> GetKeyColumnsForItem<T>(T item) where T : class =>
            typeof(T).GetProperties(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public)
                .Where(
                    p => Attribute.IsDefined(p, typeof(ConfigurationPropertyAttribute), true) &&
                         (((p.PropertyType == typeof(Guid)) && ((Guid) p.GetValue(item, null) != Guid.Empty)) ||
                          (IsSimpleType(p.PropertyType) && (p.PropertyType != typeof(Guid))) ||
                          (p.PropertyType.IsEnum)))
                .Select(p => new KeyValuePair<string, object>(p.Name, p.GetValue(item, null)));

        /// <summary>
        /// Rebuilds a Dictionary&lt;K,V&gt; property from its own table, named T's name plus the
        /// property name with a capitalised first letter: type Program with property settings gives
        /// ProgramSettings. Rows are read by T's name plus Id; columns 1 and 2 are key and value.
        /// </summary>
        internal static object GetKeyValuePairs<T>(Type type, DataRow row, PropertyInfo info, RatatoskSqlConnection connection)
        {
            var genericArguments = type.GetGenericArguments();
            if (genericArguments.Length != 2)
            {
                throw new ConfigurationException(Properties.Resources.KeyValuePairs, info.Name);
            }

            var targetDictionary = Activator.CreateInstance(typeof(Dictionary<,>).MakeGenericType(new[] { genericArguments[0], genericArguments[1] }));
            var kvTableName = typeof(T).Name + info.Name.Substring(0, 1).ToUpperInvariant() + info.Name.Substring(1);
            var keyValues = SelectAll(connection, kvTableName, new KeyValuePair<string, string>(typeof(T).Name + "Id", row.Field<Guid>("Id").ToString())).
                ToList().Select(item => new { Key = item[1], Value = item[2] });
            var addMethod = targetDictionary.GetType().GetMethod("Add");
            if (addMethod == null)
            {
                throw new MissingMethodException("Add method not found on type " + targetDictionary.GetType().Name + " or derived types");
            }
            foreach (var item in keyValues)
            {
                // Need this help to present enough information to user in fail case
                object targetValue = null;
                try
                {
                    // Array values are deserialized by ValueSerializer, others go through
                    // Convert.ChangeType; only failures inside the reflected Add, such as a
                    // duplicate key, arrive as TargetInvocationException and are rethrown with the
                    // key and value.
                    targetValue = genericArguments[1].IsArray
                        ? ValueSerializer.CreateSerializer(genericArguments[1]).Deserialize(item.Value as string)
                        : Convert.ChangeType(item.Value, genericArguments[1]);
                    addMethod.Invoke(targetDictionary, new[] { item.Key, targetValue });
                }
                catch (TargetInvocationException e)
                {
                    throw new ConfigurationException(e.InnerException, string.Format("Failed to get/set key-value pairs. Key = '{0}', value='{1}'.", item.Key, targetValue));
                }
            }

            return targetDictionary;
        }

        /// <summary>
        /// Replaces all stored pairs for the parent: deletes every row owned by the parent's Id,
        /// then inserts one row per entry as owner Id, key, value. One DataRow is reused, its
        /// ItemArray overwritten for each entry.
        /// </summary>
        internal static void SetKeyValuePairs<TR, TS>(string propertyName, DataRow parentRow, Dictionary<TR, TS> dictionary, RatatoskSqlConnection connection)
        {
            var tableName = parentRow.Table.TableName + propertyName;
            // The table name keeps the parent's prefix, while the owner column uses the unprefixed
            // parent name plus Id.
            foreach (DataRow r in SelectAll(connection, tableName, new KeyValuePair<string, string>(parentRow.Table.TableName.Replace(DatabaseTablePrefix, "") + "Id", parentRow.Field<Guid>("Id").ToString())))
            {
                Remove(tableName, r);
            }
            var row = connection.CreateEmptyRow(tableName);
            foreach (var key in dictionary.Keys)
            {
                row.ItemArray = new object[] { parentRow.Field<Guid>("Id"), key, dictionary[key] };
                InsertRow(connection, tableName, row);
            }
        }

        /// <summary>
        /// Returns the Ids of all rows whose propertyName column equals value as quoted text; a
        /// null value is compared as an empty quoted string.
        /// </summary>
        internal static IEnumerable<Guid> GetIds<T>(string propertyName, object value)
        {
            var ids = new List<Guid>();
            using (var conn = RatatoskSqlConnection.Create())
            {
                var query = string.Format("SELECT Id FROM {0} WHERE {1} = '{2}'", FullyQualifyTableName(GetTableNameForType<T>()), propertyName, EscapeSql(value?.ToString()));
                using (var cmd = conn.CreateCommand(query))
                using (var reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        ids.Add(reader.GetGuid(0));
                    }
                }
                conn.Close();
            }
            return ids;
        }

        /// <summary>
        /// Iterator method: nothing runs until enumeration starts, and the connection stays open
        /// until the caller finishes or disposes the enumerator. It uses typeof(T).Name directly,
        /// without the base-type walk of GetTableNameForType.
        /// </summary>
        internal static IEnumerable<string> GetAllNames<T>()
        {
            using (var connection = RatatoskSqlConnection.Create())
            {
                if (!TableExists(typeof(T).Name))
                {
                    throw new ConfigurationException("No table for items of this type: " + typeof(T).Name);
                }
                using (var command = connection.CreateCommand("SELECT Name FROM " + FullyQualifyTableName(typeof(T).Name)))
                using (var reader = command.ExecuteReader(CommandBehavior.SequentialAccess))
                {
                    while (reader.Read())
                    {
                        yield return reader.GetString(0);
                    }
                    reader.Close();
                }
                connection.Close();
            }
        }

        /// <summary>
        /// Inserts one row per pair with the value passed through CustomDataEncoder; existing rows
        /// for the same context, item and name are not removed here, which is what ClearCustomData
        /// does.
        /// </summary>
        internal static void SetCustomData(Guid contextId, Guid itemId, string displayName, IEnumerable<KeyValuePair<string, string>> data, RatatoskSqlConnection connection)
        {
            foreach (var pair in data)
            {
                using (var command = connection.CreateCommand("INSERT INTO RatatoskCustomData (ContextId, ItemId, DisplayName, [Key], Value) " +
                                                              string.Format("VALUES ('{0}', '{1}', '{2}', '{3}', '{4}')", contextId, itemId, EscapeSql(displayName), EscapeSql(pair.Key), CustomDataEncoder.Encode(pair.Value))))
                {
                    command.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Reads all pairs for the context, item and name, decoding each value; a
        /// RatatoskSqlException while reading yields an empty array instead of an error.
        /// </summary>
        internal static IEnumerable<KeyValuePair<string, string>> GetCustomData(Guid contextId, Guid itemId, string displayName, RatatoskSqlConnection connection)
        {
            var retval = new List<KeyValuePair<string, string>>();
            using (var command = connection.CreateCommand("SELECT [Key], [Value] FROM RatatoskCustomData " +
                                                          string.Format("WHERE ContextId='{0}' AND ItemId='{1}' AND DisplayName='{2}'", contextId, itemId, EscapeSql(displayName))))
            {
                try
                {
                    using (var reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            retval.Add(new KeyValuePair<string, string>(reader.GetString(0), CustomDataEncoder.Decode(reader.GetString(1))));
                        }
                    }
                }
                catch (RatatoskSqlException)
                {
                    return new KeyValuePair<string, string>[0];
                }
            }
            return retval;
        }

        internal static void ClearCustomData(Guid contextId, Guid itemId, string displayName, RatatoskSqlConnection connection)
        {
            using (var command = connection.CreateCommand(
                string.Format("DELETE FROM RatatoskCustomData WHERE ContextId='{0}' ", contextId) +
                string.Format("AND ItemId='{0}' AND DisplayName='{1}'", itemId, EscapeSql(displayName))))
            {
                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Does nothing when the preset table is absent; otherwise each pair is inserted, or its
        /// value updated when a row for the property, program and preset number exists. Both
        /// statements are built before the count decides which one runs.
        /// </summary>
        internal static void SetPresetData(Guid programId, int presetNr, IEnumerable<KeyValuePair<string, string>> data)
        {
            using (var connection = RatatoskSqlConnection.Create())
            {
                if (!RatatoskSqlConnection.TableExists("RatatoskPresetData"))
                {
                    return;
                }
                foreach (var pair in data)
                {
                    using (var command = connection.CreateCommand("SELECT COUNT(*) FROM RatatoskPresetData WHERE PropertyName = '" + EscapeSql(pair.Key) + "' " +
                        string.Format("AND HearingInstrumentProgramId = '{0}' AND PresetNumber = '{1}'", programId, presetNr)))
                    {
                        var count = (int)command.ExecuteScalar();
                        var insertCommand = "INSERT INTO RatatoskPresetData (HearingInstrumentProgramId, PresetNumber, PropertyName, PropertyValue) " +
                            string.Format("VALUES ('{0}', '{1}', '{2}', '{3}')", programId, presetNr, EscapeSql(pair.Key), CustomDataEncoder.Encode(pair.Value));
                        var updateCommand = "UPDATE RatatoskPresetData SET PropertyValue = '" + CustomDataEncoder.Encode(pair.Value) + "'   " +
                                            string.Format("WHERE PropertyName = '{0}' AND HearingInstrumentProgramId = '{1}' AND PresetNumber = '{2}'", EscapeSql(pair.Key), programId, presetNr);
                        using (var setCommand = connection.CreateCommand(count == 0 ? insertCommand : updateCommand))
                        {
                            setCommand.ExecuteNonQuery();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns an empty list when the preset table is absent; values are decoded with
        /// CustomDataEncoder, the reverse of SetPresetData's encoding.
        /// </summary>
        internal static IEnumerable<KeyValuePair<string, string>> GetPresetData(Guid programId, int presetNr)
        {
            var retval = new List<KeyValuePair<string, string>>();
            using (var connection = RatatoskSqlConnection.Create())
            {
                if (!RatatoskSqlConnection.TableExists("RatatoskPresetData"))
                {
                    return retval;
                }
                using (var command = connection.CreateCommand("SELECT PropertyName, PropertyValue FROM RatatoskPresetData " +
                                                              string.Format("WHERE HearingInstrumentProgramId='{0}' AND PresetNumber='{1}'", programId, presetNr)))
                {

                    using (var reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            retval.Add(new KeyValuePair<string, string>(reader.GetString(0), CustomDataEncoder.Decode(reader.GetString(1))));
                        }
                    }
                }
            }

            return retval;
        }

        /// <summary>
        /// Each pair's Value goes into the SQL unquoted and unescaped, so it must already be SQL
        /// literal text. The matching Id is returned only when every row has the same Id; no match
        /// or two different Ids give Guid.Empty.
        /// </summary>
        internal static Guid GetUniqueId<T>(KeyValuePair<string, string>[] values)
        {
            var ret = Guid.Empty;
            using (var conn = RatatoskSqlConnection.Create())
            {
                var query =
                    "SELECT [Id] FROM " + DatabaseTablePrefix + GetTableNameForType<T>() + " WHERE " +
                    string.Join("AND ", values.Select(kp => "[" + kp.Key + "] = " + kp.Value).ToArray());
                Logger.Trace("I GetUniqueId<" + typeof(T).Name + ">: " + query);
                using (var cmd = conn.CreateCommand(query))
                using (var reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        var id = reader.GetGuid(0);
                        Logger.Trace($"I GetUniqueId<{typeof(T).Name}>:  => Matching Id: {id}");
                        if (ret != Guid.Empty && ret != id)
                        {
                            Logger.Trace("I GetUniqueId<" + typeof(T).Name + ">: => More than one matching id! -> Bail out error!");
                            return Guid.Empty;
                        }
                        ret = id;
                    }
                }
            }
            Logger.Trace(ret == Guid.Empty ? "I GetUniqueId<" + typeof(T).Name + ">:  => No matches! -> Bail out error!" : "I GetUniqueId<" + typeof(T).Name + ">:  => Success!");

            return ret;
        }

        /// <summary>
        /// Returns the Name of the first row with this Id, or null when there is none; the using
        /// blocks dispose the reader on the early return too.
        /// </summary>
        internal static string GetNameFromId<T>(Guid id, RatatoskSqlConnection connection)
        {
            using (var cmd = connection.CreateCommand(string.Format("SELECT [Name] FROM {0} WHERE [Id] = '{1}'", FullyQualifyTableName(GetTableNameForType<T>()), id)))
            using (var reader = cmd.ExecuteReader())
            {
                while (reader.Read())
                {
                    return reader.GetString(0);
                }
            }

            return null;
        }

        /// <summary>
        /// Takes the first child from GetChildrenFromParentId, or null when the parent has none.
        /// </summary>
        internal static TChild GetChildFromParentId<TChild, TParent>(Guid id) where TChild : class where TParent : class
        {
            return GetChildrenFromParentId<TChild, TParent>(id).FirstOrDefault();
        }

        /// <summary>
        /// Reads relation rows for the parent, keeping only links whose child row's Name ends with
        /// "." plus TChild's simple name, so a Name of "A.B.Widget" matches TChild Widget. Each row
        /// becomes an instance through TChild's metadata; rows that cannot be cast are logged and
        /// skipped.
        /// </summary>
        internal static IEnumerable<TChild> GetChildrenFromParentId<TChild, TParent>(Guid id) where TChild : class where TParent : class
        {
            var retval = new List<TChild>();
            using (var connection = RatatoskSqlConnection.Create())
            {
                var parentTypeName = GetTableNameForType<TParent>();
                var childTypeName = GetTableNameForType<TChild>();

                var query =
                    "SELECT * FROM " + DatabaseTablePrefix +
                    parentTypeName + childTypeName + " " +
                    string.Format("WHERE [{0}Id] = '{1}' AND [{2}Id] ", parentTypeName, id, childTypeName) +
                    "IN (SELECT [Id] FROM " + DatabaseTablePrefix + childTypeName +
                    " WHERE [Name] like '%." + typeof(TChild).Name + "')";

                using (var cmd = connection.CreateCommand(query))
                using (var reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        var metaDataInfo = MetaDataHandler.GetMetaDataForType<TChild>();

                        var values = new List<KeyValuePair<string, object>>();
                        // The values are passed to CreateInstance as column-name and value pairs,
                        // in the reader's column order.
                        for (int i = 0; i < reader.FieldCount; i++)
                        {
                            values.Add(new KeyValuePair<string, object>(reader.GetName(i), reader.GetValue(i)));
                        }
                        try
                        {
                            retval.Add((TChild) (metaDataInfo.CreateInstance(values)));
                        }
                        catch (InvalidCastException e)
                        {
                            Logger.Error(e, $"Failed to cast {metaDataInfo.Type} to {typeof (TChild)}, values {string.Join(",", values)}");
                        }

                    }
                }
            }
            return retval;
        }

        /// <summary>
        /// Resolves childTypeName to metadata ids first and returns an empty list when none match.
        /// For each metadata entry it reads relation rows whose child Name equals that entry's
        /// TypeName exactly, and builds instances with that same entry.
        /// </summary>
        internal static IEnumerable<TChild> GetChildrenWithTypeNameLike<TChild, TParent>(Guid id, string childTypeName) where TChild : class where TParent : class
        {
            var ids = MetaDataHandler.FindTypes(childTypeName).ToList();
            var retval = new List<TChild>();

            // no assembly of correct type found
            if (!ids.Any())
            {
                return retval;
            }

            // Select is lazy, so GetMetaDataFromId runs for each id inside the loop below, while
            // the connection is open.
            var metaDataInfos = ids.Select(MetaDataHandler.GetMetaDataFromId);

            using (var connection = RatatoskSqlConnection.Create())
            {
                var parentTypeName = GetTableNameForType<TParent>();
                var childTypeInDatabaseName = GetTableNameForType<TChild>();
                foreach (var metaDataInfo in metaDataInfos)
                {

                    var query =
                        $"SELECT * FROM {DatabaseTablePrefix}{parentTypeName}{childTypeInDatabaseName} " +
                        $"WHERE [{parentTypeName}Id] = '{id}' AND [{childTypeInDatabaseName}Id] " +
                        "IN (SELECT [Id] FROM " + DatabaseTablePrefix + childTypeInDatabaseName +
                        " WHERE [Name] ='" + EscapeSql(metaDataInfo.TypeName) + "')";

                    using (var cmd = connection.CreateCommand(query))
                    using (var reader = cmd.ExecuteReader())
                    {

                        while (reader.Read())
                        {
                            var values = new List<KeyValuePair<string, object>>();
                            for (int i = 0; i < reader.FieldCount; i++)
                            {
                                values.Add(new KeyValuePair<string, object>(reader.GetName(i), reader.GetValue(i)));
                            }
                            try
                            {
                                retval.Add((TChild)(metaDataInfo.CreateInstance(values)));
                            }
                            catch (InvalidCastException e)
                            {
                                Logger.Error(e, $"Failed to cast {metaDataInfo.Type} to {typeof(TChild)}, values {string.Join(",", values)}");
                            }

                        }
                    }
                }
            }
            return retval;
        }
    }
}

// Stand-in for LINQ to SQL (System.Data.Linq), a .NET Framework assembly, over the SQL CE connection its context is
// given (itself a stand-in handing SQL to SQLite). It does what the standalone domain asks of it: the context's
// Table<T> fields are its tables; a table reads its mapped rows (a row already read is the same object, its
// values kept); SubmitChanges inserts the pending new entities (taking back a generated key), updates the
// columns changed since an entity was read or last submitted, and deletes the pending removals; a tracked entity
// reports its changed members with their original values. Queries run over the rows read (LINQ to Objects).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.Common;
using System.Data.Linq.Mapping;
using System.Data.SqlServerCe;
using System.Linq;
using System.Reflection;

namespace System.Data.Linq
{
    public class DataContext : IDisposable
    {
        private readonly Dictionary<Type, ITable> tables = new Dictionary<Type, ITable>();

        public DataContext(string connection)
        {
            Connection = new SqlCeConnection(connection);
            foreach (FieldInfo field in GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
            {
                if (field.FieldType.IsGenericType && field.FieldType.GetGenericTypeDefinition() == typeof(Table<>))
                    field.SetValue(this, GetTable(field.FieldType.GetGenericArguments()[0]));
            }
        }

        public DbConnection Connection { get; private set; }
        public DbTransaction Transaction { get; set; }
        public bool DeferredLoadingEnabled { get; set; }

        public Table<T> GetTable<T>() where T : class
        {
            return (Table<T>)GetTable(typeof(T));
        }

        public ITable GetTable(Type type)
        {
            if (type == null)
                throw new ArgumentNullException("type");
            ITable table;
            if (!tables.TryGetValue(type, out table))
            {
                if (type.GetCustomAttribute<TableAttribute>() == null)
                    throw new InvalidOperationException("The type '" + type.Name + "' is not mapped as a table.");
                table = (ITable)Activator.CreateInstance(typeof(Table<>).MakeGenericType(type), BindingFlags.Instance | BindingFlags.NonPublic, null, new object[] { this }, null);
                tables.Add(type, table);
            }
            return table;
        }

        public bool DatabaseExists()
        {
            try
            {
                Open(() => 0);
                return true;
            }
            catch (DbException)
            {
                return false;
            }
        }

        public void SubmitChanges()
        {
            Open(() =>
            {
                foreach (var table in tables.Values.Cast<ITableInternal>())
                    table.SubmitInserts();
                foreach (var table in tables.Values.Cast<ITableInternal>())
                    table.SubmitUpdates();
                foreach (var table in tables.Values.Cast<ITableInternal>())
                    table.SubmitDeletes();
                return 0;
            });
        }

        /// <summary>Runs the work on the open connection, opening it (and closing it after) when it is closed.</summary>
        internal T Open<T>(Func<T> work)
        {
            bool close = Connection.State != ConnectionState.Open;
            if (close)
                Connection.Open();
            try
            {
                return work();
            }
            finally
            {
                if (close)
                    Connection.Close();
            }
        }

        internal DbCommand Command(string sql, IList<object> values)
        {
            DbCommand command = Connection.CreateCommand();
            command.CommandText = sql;
            command.Transaction = Transaction;
            for (int i = 0; i < values.Count; i++)
            {
                DbParameter parameter = command.CreateParameter();
                parameter.ParameterName = "@p" + i;
                parameter.Value = values[i] ?? DBNull.Value;
                command.Parameters.Add(parameter);
            }
            return command;
        }

        public void Dispose()
        {
            Connection.Dispose();
        }
    }

    public interface ITable : IEnumerable
    {
        void InsertOnSubmit(object entity);
        void DeleteOnSubmit(object entity);
        object GetOriginalEntityState(object entity);
        ModifiedMemberInfo[] GetModifiedMembers(object entity);
    }

    internal interface ITableInternal
    {
        void SubmitInserts();
        void SubmitUpdates();
        void SubmitDeletes();
    }

    public struct ModifiedMemberInfo
    {
        internal ModifiedMemberInfo(MemberInfo member, object current, object original)
        {
            Member = member;
            CurrentValue = current;
            OriginalValue = original;
        }

        public MemberInfo Member { get; private set; }
        public object CurrentValue { get; private set; }
        public object OriginalValue { get; private set; }
    }

    public sealed class Table<T> : ITable, ITableInternal, IEnumerable<T> where T : class
    {
        private sealed class Column
        {
            public PropertyInfo Property;
            public FieldInfo Storage;
            public ColumnAttribute Attribute;
            public string Name { get { return Attribute.Name ?? Property.Name; } }
            public object Get(object entity) { return Storage != null ? Storage.GetValue(entity) : Property.GetValue(entity); }

            public void Set(object entity, object value)
            {
                if (Storage != null)
                    Storage.SetValue(entity, value);
                else
                    Property.SetValue(entity, value);
            }
        }

        private readonly DataContext context;
        private readonly string tableName;
        private readonly List<Column> columns = new List<Column>();
        private readonly Column key;
        private readonly Dictionary<object, T> identities = new Dictionary<object, T>();
        private readonly Dictionary<T, object[]> originals = new Dictionary<T, object[]>(ReferenceComparer.Instance);
        private readonly List<T> inserts = new List<T>();
        private readonly List<T> deletes = new List<T>();

        internal Table(DataContext context)
        {
            this.context = context;
            tableName = typeof(T).GetCustomAttribute<TableAttribute>().Name ?? typeof(T).Name;
            foreach (PropertyInfo property in typeof(T).GetProperties(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
            {
                var attribute = property.GetCustomAttribute<ColumnAttribute>();
                if (attribute == null)
                    continue;
                var column = new Column { Property = property, Attribute = attribute, Storage = attribute.Storage == null ? null : FindField(attribute.Storage) };
                columns.Add(column);
                if (attribute.IsPrimaryKey)
                    key = column;
            }
        }

        private static FieldInfo FindField(string name)
        {
            for (Type type = typeof(T); type != null; type = type.BaseType)
            {
                FieldInfo field = type.GetField(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly);
                if (field != null)
                    return field;
            }
            return null;
        }

        public IEnumerator<T> GetEnumerator()
        {
            return Read().GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        private List<T> Read()
        {
            string sql = "SELECT " + string.Join(", ", columns.Select(c => "[" + c.Name + "]")) + " FROM [" + tableName + "]";
            return context.Open(() =>
            {
                var rows = new List<T>();
                using (DbCommand command = context.Command(sql, new object[0]))
                using (DbDataReader reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        object id = FromDb(reader.GetValue(columns.IndexOf(key)), key.Storage != null ? key.Storage.FieldType : key.Property.PropertyType);
                        T entity;
                        if (!identities.TryGetValue(id, out entity))
                        {
                            entity = (T)Activator.CreateInstance(typeof(T), true);
                            for (int i = 0; i < columns.Count; i++)
                                columns[i].Set(entity, FromDb(reader.GetValue(i), columns[i].Storage != null ? columns[i].Storage.FieldType : columns[i].Property.PropertyType));
                            Track(entity);
                        }
                        rows.Add(entity);
                    }
                }
                return rows;
            });
        }

        private void Track(T entity)
        {
            identities[key.Get(entity)] = entity;
            originals[entity] = columns.Select(c => c.Get(entity)).ToArray();
        }

        private static object FromDb(object value, Type type)
        {
            if (value == null || value is DBNull)
                return null;
            Type target = Nullable.GetUnderlyingType(type) ?? type;
            if (target == typeof(Binary))
                return new Binary((byte[])value);
            if (target == typeof(DateTime) && value is string)
                return DateTime.Parse((string)value, Globalization.CultureInfo.InvariantCulture);
            if (target.IsEnum)
                return Enum.ToObject(target, Convert.ToInt64(value, Globalization.CultureInfo.InvariantCulture));
            return Convert.ChangeType(value, target, Globalization.CultureInfo.InvariantCulture);
        }

        private static object ToDb(object value)
        {
            var binary = value as Binary;
            if (binary != null)
                return binary.ToArray();
            if (value is Enum)
                return Convert.ToInt64(value, Globalization.CultureInfo.InvariantCulture);
            return value;
        }

        public void InsertOnSubmit(T entity)
        {
            if (entity == null)
                throw new ArgumentNullException("entity");
            if (!inserts.Contains(entity) && !originals.ContainsKey(entity))
                inserts.Add(entity);
        }

        public void DeleteOnSubmit(T entity)
        {
            if (entity == null)
                throw new ArgumentNullException("entity");
            if (inserts.Remove(entity))
                return;
            if (!originals.ContainsKey(entity))
                throw new InvalidOperationException("Cannot remove an entity that has not been attached.");
            if (!deletes.Contains(entity))
                deletes.Add(entity);
        }

        void ITable.InsertOnSubmit(object entity) { InsertOnSubmit((T)entity); }
        void ITable.DeleteOnSubmit(object entity) { DeleteOnSubmit((T)entity); }

        public T GetOriginalEntityState(T entity)
        {
            object[] values;
            if (entity == null || !originals.TryGetValue(entity, out values))
                return null;
            var original = (T)Activator.CreateInstance(typeof(T), true);
            for (int i = 0; i < columns.Count; i++)
                columns[i].Set(original, values[i]);
            return original;
        }

        object ITable.GetOriginalEntityState(object entity) { return GetOriginalEntityState((T)entity); }

        public ModifiedMemberInfo[] GetModifiedMembers(T entity)
        {
            object[] values;
            if (entity == null || !originals.TryGetValue(entity, out values))
                return new ModifiedMemberInfo[0];
            var modified = new List<ModifiedMemberInfo>();
            for (int i = 0; i < columns.Count; i++)
            {
                object current = columns[i].Get(entity);
                if (!Equals(current, values[i]))
                    modified.Add(new ModifiedMemberInfo(columns[i].Property, current, values[i]));
            }
            return modified.ToArray();
        }

        ModifiedMemberInfo[] ITable.GetModifiedMembers(object entity) { return GetModifiedMembers((T)entity); }

        void ITableInternal.SubmitInserts()
        {
            foreach (T entity in inserts.ToList())
            {
                var written = columns.Where(c => !c.Attribute.IsDbGenerated).ToList();
                string sql = "INSERT INTO [" + tableName + "] (" + string.Join(", ", written.Select(c => "[" + c.Name + "]")) + ") VALUES (" +
                    string.Join(", ", written.Select((c, i) => "@p" + i)) + ")";
                using (DbCommand command = context.Command(sql, written.Select(c => ToDb(c.Get(entity))).ToList()))
                    command.ExecuteNonQuery();
                foreach (Column generated in columns.Where(c => c.Attribute.IsDbGenerated))
                {
                    using (DbCommand command = context.Command("SELECT last_insert_rowid()", new object[0]))
                        generated.Set(entity, FromDb(command.ExecuteScalar(), generated.Storage != null ? generated.Storage.FieldType : generated.Property.PropertyType));
                }
                inserts.Remove(entity);
                Track(entity);
            }
        }

        void ITableInternal.SubmitUpdates()
        {
            foreach (T entity in originals.Keys.Where(e => !deletes.Contains(e)).ToList())
            {
                ModifiedMemberInfo[] modified = GetModifiedMembers(entity);
                if (modified.Length == 0)
                    continue;
                var changed = columns.Where(c => modified.Any(m => m.Member == c.Property)).ToList();
                var values = changed.Select(c => ToDb(c.Get(entity))).ToList();
                values.Add(ToDb(originals[entity][columns.IndexOf(key)]));
                string sql = "UPDATE [" + tableName + "] SET " + string.Join(", ", changed.Select((c, i) => "[" + c.Name + "] = @p" + i)) +
                    " WHERE [" + key.Name + "] = @p" + changed.Count;
                using (DbCommand command = context.Command(sql, values))
                    command.ExecuteNonQuery();
                identities.Remove(originals[entity][columns.IndexOf(key)]);
                Track(entity);
            }
        }

        void ITableInternal.SubmitDeletes()
        {
            foreach (T entity in deletes.ToList())
            {
                object id = originals[entity][columns.IndexOf(key)];
                using (DbCommand command = context.Command("DELETE FROM [" + tableName + "] WHERE [" + key.Name + "] = @p0", new[] { ToDb(id) }))
                    command.ExecuteNonQuery();
                deletes.Remove(entity);
                originals.Remove(entity);
                identities.Remove(id);
            }
        }

        private sealed class ReferenceComparer : IEqualityComparer<T>
        {
            public static readonly ReferenceComparer Instance = new ReferenceComparer();
            public bool Equals(T x, T y) { return ReferenceEquals(x, y); }
            public int GetHashCode(T obj) { return Runtime.CompilerServices.RuntimeHelpers.GetHashCode(obj); }
        }
    }

    /// <summary>Binary column data.</summary>
    public sealed class Binary : IEquatable<Binary>
    {
        private readonly byte[] bytes;

        public Binary(byte[] value)
        {
            bytes = value == null ? new byte[0] : (byte[])value.Clone();
        }

        public int Length { get { return bytes.Length; } }
        public byte[] ToArray() { return (byte[])bytes.Clone(); }
        public static implicit operator Binary(byte[] value) { return value == null ? null : new Binary(value); }
        public bool Equals(Binary other) { return other != null && bytes.SequenceEqual(other.bytes); }
        public override bool Equals(object obj) { return Equals(obj as Binary); }
        public override int GetHashCode() { return bytes.Aggregate(17, (h, b) => h * 31 + b); }
    }
}

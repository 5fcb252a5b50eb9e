/*
 * Extension methods on DbDataReader that read one column of the current row by name and return a
 * fixed fallback instead of failing when the column holds database NULL. Each method resolves the
 * column name to an ordinal with GetOrdinal, tests it with IsDBNull, and calls the typed getter
 * only for non-null values. A column name the reader does not know still fails inside GetOrdinal,
 * because only NULL values are replaced.
 */
using System;
using System.Data.Common;
using System.Data.SqlTypes;
using System.Text;

namespace CyveZo.Fuse.StandaloneDomain.Data
{
    /// <summary>
    /// Callers cannot tell a stored NULL from a stored fallback value. A NULL reads as empty
    /// string, 0, false or a plain new object, for example.
    /// </summary>
    static class DbDatatReaderExtensions
    {
        public static string GetStringField(this DbDataReader reader, string fieldName)
        {
            string fieldValue = string.Empty;
            int fieldOrdinal = reader.GetOrdinal(fieldName);
            if (!reader.IsDBNull(fieldOrdinal))
            {
                fieldValue = reader.GetString(fieldOrdinal);
            }
            return fieldValue;
        }

        public static Int32 GetInt32Field(this DbDataReader reader, string fieldName)
        {
            Int32 fieldValue = 0;
            int fieldOrdinal = reader.GetOrdinal(fieldName);
            if (!reader.IsDBNull(fieldOrdinal))
            {
                fieldValue = reader.GetInt32(fieldOrdinal);
            }
            return fieldValue;
        }

        public static DateTime GetDateTimeField(this DbDataReader reader, string fieldName)
        {
            // The NULL fallback is SqlDateTime.MinValue, the smallest value SQL Server's datetime
            // type can hold, rather than DateTime.MinValue.
            DateTime fieldValue = SqlDateTime.MinValue.Value;
            int fieldOrdinal = reader.GetOrdinal(fieldName);
            if (!reader.IsDBNull(fieldOrdinal))
            {
                fieldValue = reader.GetDateTime(fieldOrdinal);
            }
            return fieldValue;
        }

        public static bool GetBooleanField(this DbDataReader reader, string fieldName)
        {
            bool fieldValue = false;
            int fieldOrdinal = reader.GetOrdinal(fieldName);
            if (!reader.IsDBNull(fieldOrdinal))
            {
                fieldValue = reader.GetBoolean(fieldOrdinal);
            }
            return fieldValue;
        }
        public static object GetValueField(this DbDataReader reader, string fieldName)
        {
            // On NULL the method returns a fresh new object() rather than null or DBNull.Value, so
            // every NULL read yields a distinct instance.
            object fieldValue = new object();
            int fieldOrdinal = reader.GetOrdinal(fieldName);
            if (!reader.IsDBNull(fieldOrdinal))
            {
                fieldValue = reader.GetValue(fieldOrdinal);
            }
            return fieldValue;
        }
    }
}

using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;

namespace CyveZo.Ratatosk
{
    /// <summary>
    /// Writes values as SQL literals and reads the firmware locations of an instrument.
    /// </summary>
    internal static class SqlUtilities
    {
        /// <summary>
        /// The value as an SQL literal: NULL, a number, or quoted text with its quotes doubled.
        /// </summary>
        public static string FormatForDb(object value)
        {
            if (value == null || value == DBNull.Value)
            {
                return "NULL";
            }

            if (value is bool)
            {
                return (bool)value ? "1" : "0";
            }

            if (value is Enum)
            {
                return Convert.ToInt64(value, CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture);
            }

            if (value is byte || value is sbyte || value is short || value is ushort || value is int || value is uint ||
                value is long || value is ulong || value is float || value is double || value is decimal)
            {
                return Convert.ToString(value, CultureInfo.InvariantCulture);
            }

            var text = value is DateTime ? ((DateTime)value).ToString("s", CultureInfo.InvariantCulture) : Convert.ToString(value, CultureInfo.InvariantCulture);
            return "'" + text.Replace("'", "''") + "'";
        }

        public static string RowValueToDbString(DataRow row, DataColumn column)
        {
            return FormatForDb(row[column]);
        }

        /// <summary>
        /// The column compared with its value: "[Name] = 'x'", or "[Name] is NULL".
        /// </summary>
        public static string RowValueExpressionToDbString(DataRow row, DataColumn column)
        {
            var value = row[column];
            return value == null || value == DBNull.Value
                ? "[" + column.ColumnName + "] is NULL"
                : "[" + column.ColumnName + "] = " + FormatForDb(value);
        }

        /// <summary>
        /// The folders the firmware of an instrument is found in, from the Location table.
        /// </summary>
        public static IEnumerable<string> GetAllLocations(string hearingInstrumentName)
        {
            if (!SqlDataPopulator.TableExists("Location"))
            {
                return Enumerable.Empty<string>();
            }

            using (var connection = RatatoskSqlConnection.Create())
            {
                return SqlDataPopulator.SelectAll(connection, "Location", new KeyValuePair<string, string>("HearingInstrument", hearingInstrumentName))
                                       .Select(row => row.Field<string>("Path"))
                                       .ToList();
            }
        }
    }
}

/*
 * Extension helpers that move values between CLR objects and database parameters or readers. On
 * the way in, null becomes DBNull, and NaN numbers or "NaN" strings become a fallback value or
 * DBNull. On the way out, ValueOf turns a NULL column into null and returns text and numeric
 * columns as the column's own field type.
 */
using System.Data;
using System.Globalization;

namespace DRANOZA.Patients.StandAlone.SQL;

public static class Extensions
{
    public static object DBValue(this object value)
    {
        return value is not null ? value : DBNull.Value;
    }

    public static object DBValueNotNaN(this object value, object fallbackValue = null)
    {
        // Example: a double NaN with no fallback gives DBNull.Value, and with fallback 0 it gives
        // 0. The "NaN" string check ignores case. Any other value passes through unchanged, and
        // null becomes the fallback or DBNull.
        return value switch
        {
            double d and var _ when double.IsNaN(d) => fallbackValue ?? DBNull.Value,
            float f and var _ when float.IsNaN(f) => fallbackValue ?? DBNull.Value,
            string s and var _ when string.Equals(s, "NaN", StringComparison.OrdinalIgnoreCase) =>
                fallbackValue ?? DBNull.Value,
            _ => value ?? fallbackValue ?? DBNull.Value
        };
    }

    public static bool IsDBNull(this object value)
    {
        return value is null || value.Equals(DBNull.Value);
    }

    public static bool IsNotDBNull(this object value)
    {
        return !value.IsDBNull();
    }

    public static object ValueOf(this IDataReader reader, string columnName)
    {
        if (reader.IsDBNull(reader.GetOrdinal(columnName)))
        {
            return null;
        }

        Type type = reader.GetFieldType(reader.GetOrdinal(columnName));

        // Text and numeric columns are round-tripped through an invariant-culture string. The
        // Unicode minus sign is replaced by an ASCII hyphen first, so a stored "−5" converts to
        // -5. Other column types return the raw reader value.
        if (type == typeof(string) || type == typeof(int) || type == typeof(long) || type == typeof(double) ||
            type == typeof(float) || type == typeof(decimal) || type == typeof(short))
        {
            var value = Convert.ToString(reader[columnName], CultureInfo.InvariantCulture)?.Replace("−", "-");
            return Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
        }

        return reader[columnName];
    }
}

namespace CyveZo.Ratatosk
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// Converts between C# types and their equivalent SQL type names.
    /// </summary>
    internal static class ClrTypeSqlTypeConverter
    {
        /// <summary>
        /// Converts the specified C# type into its equivalent SQL type.
        /// </summary>
        /// <param name="type">The type.</param>
        /// <param name="fieldName">a specific field name</param>
        /// <returns>a raw sql type</returns>
        public static string Clr2SqlType(Type type, string fieldName)
        {
            // First throws InvalidOperationException for a type not in the list, even for a listed
            // field name. string resolves to "NVarChar(256)" unless overridden below.
            var result = ClrTypes2SqlTypes.First(p => p.First == type).Second;
            // Field names match exactly and case-sensitively. A null fieldName matches nothing, so
            // the 256 default stays.
            if (type == typeof(string) && DirtyRotten.Contains(fieldName))
            {
                return "NVarChar(Max)";
            }

            return result;
        }

        /// <summary>
        /// Converts the specified C# type into its equivalent SQL type.
        /// </summary>
        /// <param name="type">The type.</param>
        /// <param name="fieldName">a specific field name</param>
        /// <param name="tableName">A specific table name</param>
        /// <returns>a raw sql type</returns>
        public static string Clr2SqlType(
            Type type,
            string fieldName,
            string tableName)
        {
            var result = ClrTypes2SqlTypes.First(p => p.First == type).Second;
            // A listed field keeps the 256 default when its table is excluded. For example,
            // "Value" in "RatatoskTableValueCoordinatorMapping" stays "NVarChar(256)", while
            // "Value" in any other table gets "NVarChar(Max)".
            if (type == typeof(string)
                && DirtyRotten.Contains(fieldName)
                && !DirtyRotten2.Contains(tableName))
            {
                return "NVarChar(Max)";
            }

            return result;
        }

        /// <summary>
        /// Converts raw sql type to a clr type.
        /// </summary>
        /// <param name="sqlTypeName">Name of the SQL type.</param>
        /// <returns>a clr type</returns>
        public static Type SqlType2Clr(string sqlTypeName)
        {
            // The comparison ignores case, so "nvarchar(max)" and "NVarChar(Max)" both resolve to
            // string.
            var result =
                ClrTypes2SqlTypes.FirstOrDefault(
                    p => p.Second.Equals(sqlTypeName, StringComparison.InvariantCultureIgnoreCase));

            // A name with no match yields the default pair, which is turned into a configuration
            // error instead of returning a null type.
            if (result.Equals(default(Pair<Type,string>)))
            {
                throw new ConfigurationException("Unknown type '{0}'", sqlTypeName);
            }

            return result.First;
        }

        /// <summary>
        /// Order matters because lookups take the first match. int maps to "Int" and string to
        /// "NVarChar(256)". Reading back, "Float" gives float, not double, and "Integer" and every
        /// listed NVarChar form read back as int or string.
        /// </summary>
        private static readonly List<Pair<Type, string>> ClrTypes2SqlTypes = new List<Pair<Type, string>>
        {
            new Pair<Type, string>(typeof(Guid), "UniqueIdentifier"),
            new Pair<Type, string>(typeof(bool), "Bit"),
            new Pair<Type, string>(typeof(byte), "TinyInt"),
            new Pair<Type, string>(typeof(short), "SmallInt"),
            new Pair<Type, string>(typeof(int), "Int"),
            new Pair<Type, string>(typeof(int), "Integer"),
            new Pair<Type, string>(typeof(long), "BigInt"),
            new Pair<Type, string>(typeof(string), "NVarChar(256)"),
            new Pair<Type, string>(typeof(string), "NVarChar(50)"),
            new Pair<Type, string>(typeof(string), "NVarChar(64)"),
            new Pair<Type, string>(typeof(string), "NVarChar(Max)"),
            new Pair<Type, string>(typeof(string), "NVarChar"),
            new Pair<Type, string>(typeof(string), "Ntext"),
            new Pair<Type, string>(typeof(float), "Float"),
            new Pair<Type, string>(typeof(double), "Float"),
            new Pair<Type, string>(typeof(DateTime), "datetime"),
        };

        /// <summary>
        /// Specific list of fields where the length may increase more than 256.
        /// </summary>
        internal static string[] DirtyRotten = { "CheckList", "Mapping", "Value", "DefaultValue", "ControlledParameter" };

        /// <summary>
        /// Specific list of tableNames where the length may increase more than 256.
        /// </summary>
        internal static string[] DirtyRotten2 = { "RatatoskTableValueCoordinatorMapping" };
    }
}

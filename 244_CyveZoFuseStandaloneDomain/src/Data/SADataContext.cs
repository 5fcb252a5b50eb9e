/*
 * A LINQ to SQL data context over the standalone database that maps six tables and keeps one
 * shared instance with deferred loading turned off. The shared instance is created when the class
 * is first used. ReSetInstance replaces it, and the 1.2 upgrade calls it after changing the schema
 * so that later users get a fresh context. GetLengthLimit reads a mapped property's column
 * attribute to find the declared length of a character column.
 */
using System;
using System.Data.Linq;

namespace CyveZo.Fuse.StandaloneDomain.Data
{
    public class SADataContext : DataContext
    {
        /// <summary>
        /// Gets an instance of SADataContext
        /// </summary>
        public static SADataContext Instance { get { return instance; } }
        public Table<SAAudiogram> Audiograms;
        public Table<SAAudiogramCurve> AudiogramCurves;
        public Table<SAAudiogramCurvePoint> AudiogramCurvePoints;
        public Table<SAPatient> Patients;
        public Table<SASession> Sessions;
        public Table<SAStorageItem> FittingStorages;

        public SADataContext()
            : base(StandaloneManager.ConnectionString)
        {
        }

        // Singleton instance
        private static SADataContext instance = new SADataContext() { DeferredLoadingEnabled = false };

        /// <summary>
        /// Replaces the shared instance with a new context. Callers that kept the old one from
        /// Instance still hold that old object.
        /// </summary>
        internal static void ReSetInstance()
        {
            instance = new SADataContext() { DeferredLoadingEnabled = false };
        }

        /// <summary>
        /// Gets the maximum length of a string property.
        /// </summary>
        /// <param name="type">The type the property belongs to.</param>
        /// <param name="propertyName">The name of the property.</param>
        public static int GetLengthLimit(Type type, string propertyName)
        {
            int maxLength = 0;

            try
            {
                var attributes = type.GetProperty(propertyName).GetCustomAttributes(typeof(System.Data.Linq.Mapping.ColumnAttribute), true);

                if (attributes.Length == 1)
                {
                    string dbType = ((System.Data.Linq.Mapping.ColumnAttribute)attributes[0]).DbType;

                    // Only NChar and NVarChar types carry a length here. Any other type, or a
                    // property without exactly one column attribute, leaves the result at 0.
                    if (dbType.StartsWith("NChar") || dbType.StartsWith("NVarChar"))
                    {
                        int startPos = dbType.IndexOf("(");
                        int endPos = dbType.IndexOf(")");
                        // Takes the text between the first parentheses. For example, "NVarChar(50)
                        // NOT NULL" yields "50" and so 50. If that text doesn't parse, TryParse
                        // sets maxLength to 0.
                        int.TryParse(dbType.Substring(startPos + 1, endPos - startPos - 1), out maxLength);
                    }
                }
            }
            catch (Exception ex)
            {
                // Failures such as a property name not found on the type go to the shared handler,
                // and the method still returns 0.
                CyveZo.Fuse.Support.ExceptionHandler.HandleException(ex);
            }

            return maxLength;
        }
    }
}

/*
 * Resolves a Type from a string: with a comma it loads the assembly named after the comma and
 * looks the type up there; otherwise it uses Type.GetType, and a type that cannot be found ends in
 * an ApplicationException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Globalization;
using System.Xml.Serialization;

namespace CyveZo.Fuse.Support
{
    internal static class Helper
    {
        public static Type GetType(string name)
        {
            Type result = null;
            try
            {
                string assemblyName = name;

                string typeName = String.Empty;
                // For "A.B, Lib", the text after the first comma ("Lib") goes to typeName for
                // Assembly.Load, and "A.B" stays in assemblyName for the type lookup.
                if (!String.IsNullOrEmpty(assemblyName) && assemblyName.Contains(","))
                {
                    typeName = assemblyName.Substring(assemblyName.IndexOf(',') + 1).Trim();
                    assemblyName = assemblyName.Remove(assemblyName.IndexOf(','));
                }

                if (!string.IsNullOrEmpty(typeName))
                {

                    Assembly assembly = Assembly.Load(typeName);
                    result = assembly.GetType(assemblyName);
                }
                else if (!string.IsNullOrEmpty(assemblyName))
                {
                    result = Type.GetType(assemblyName);
                }

            }
            catch (TypeInitializationException ex)
            {
                throw ex;
            }
            catch (TypeLoadException ex)
            {
                throw ex;
            }

            // A null result from either lookup becomes an ApplicationException naming the full
            // input string.
            if (result != null)
            {
                return result;
            }
            else
            {
                throw new ApplicationException(
                    String.Format(CultureInfo.InvariantCulture, "The specified type {0} could not be found.", name));
            }
        }
    }
}

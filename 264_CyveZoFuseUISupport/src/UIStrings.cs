/*
 * Maps constant names to string IDs and resolves them to text through an IStringServiceManager.
 * Names come from Add(name, id) or from a class's public string constants read by reflection; the
 * indexer turns a name into its ID and asks the service for the ObjectName.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using CyveZo.Fuse.Common;
using CyveZo.Fuse.Library.StringService;

namespace CyveZo.Fuse.UI.Support
{
    public class UIStrings
    {
        private IStringServiceManager _StringService;

        private readonly Dictionary<string, string> constants;

        /// <summary>
        /// A null constantClasses gives an empty table.
        /// </summary>
        public UIStrings(IStringServiceManager stringService, Type[] constantClasses)
        {
            if (stringService == null)
                throw new ArgumentNullException("String service cannot be null");

            _StringService = stringService;

            constants = new Dictionary<string, string>();

            if (constantClasses != null)
            {
                foreach (Type type in constantClasses)
                    Add(type);
            }
        }

        public UIStrings(IStringServiceManager stringService)
            : this(stringService, null)
        {
        }

        /// <summary>
        /// Unknown names give null without calling the service; a null key throws from the
        /// dictionary.
        /// </summary>
        public ObjectName this[string key]
        {
            get
            {
                if (constants.ContainsKey(key))
                {
                    string stringID = constants[key];
                    return _StringService.GetString(stringID);
                }
                return null;
            }
        }

        public int Count
        {
            get { return constants.Count; }
        }

        public IEnumerable<string> Names
        {
            get { return constants.Keys; }
        }

        public IEnumerable<string> StringIDs
        {
            get { return constants.Values; }
        }

        /// <summary>
        /// A null name or ID is skipped silently, while a duplicate name throws, so adding two
        /// classes that share a field name fails.
        /// </summary>
        public void Add(string name, string stringID)
        {
            if (name == null || stringID == null)
                return;

            if (constants.ContainsKey(name))
                throw new Exception(string.Format("A string named {0} is already defined.", name));

            constants.Add(name, stringID);
        }

        /// <summary>
        /// Constants that are not strings, such as const ints, are dropped by the as-cast. A public
        /// non-const field makes GetRawConstantValue throw; the error is reported and rethrown, and
        /// names added before it stay in the table.
        /// </summary>
        public void Add(Type constantClass)
        {
            foreach (MemberInfo member in constantClass.GetFields())
            {
                if (MemberTypes.Field == member.MemberType)
                {
                    try
                    {
                        FieldInfo fi = constantClass.GetField(member.Name);

                        if (fi != null)
                        {
                            string s = fi.GetRawConstantValue() as string;

                            if (s != null)
                                Add(member.Name, s);
                        }
                    }
                    catch (Exception e)
                    {
                        CyveZo.Fuse.Support.ExceptionHandler.HandleException(e);
                        throw;
                    }
                }
            }
        }
    }
}

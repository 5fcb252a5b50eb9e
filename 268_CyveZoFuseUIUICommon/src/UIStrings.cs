/*
 * Maps constant names to string IDs and resolves them to text through a string service. Add(Type)
 * reads every public field of a class by reflection and records, under the field's name, each one
 * whose raw constant value is a string. The indexer looks a name up and asks the service for that
 * ID, and it gives null for unknown names. Names must be unique across all classes added to one
 * table.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Reflection;
using CyveZo.Fuse.Domain;
using CyveZo.Fuse.Library.Services;
using CyveZo.Fuse.Common;
using CyveZo.Fuse.Support;

namespace CyveZo.Fuse.UI.UICommon
{
    public class UIStrings
    {
        private Dictionary<string, string> constants; // stores [constantName][stringID]
        private IStringServiceManager _StringService;

        public UIStrings(IStringServiceManager stringService, Type[] constantClasses)
        {
            if (stringService == null)
            {
                throw new ArgumentNullException("String service cannot be null");
            }
            _StringService = stringService;
            constants = new Dictionary<string, string>();
            if (constantClasses != null)
            {
                foreach (Type className in constantClasses)
                {
                    Add(className);
                }
            }
        }

        public UIStrings(IStringServiceManager stringService)
            : this(stringService, null)
        {
        }

        public ObjectName this[string key]
        {
            get
            {
                if (constants.ContainsKey(key))
                {
                    string stringID = constants[key];
                    // Each read goes to the service, and nothing is cached here.
                    return _StringService.GetString(stringID);
                }
                return null;
            }
        }

        public int Count
        {
            get
            {
                return constants.Count;
            }
        }

        public IEnumerable<string> Names
        {
            get
            {
                return constants.Keys;
            }
        }

        public IEnumerable<string> StringIDs
        {
            get
            {
                return constants.Values;
            }
        }

        public void Add(string name, string stringID)
        {
            // A null name or ID is dropped without error. A repeated name throws, so adding two
            // classes that share a field name, such as StringConst and SAGlobalUIStrings (which
            // both define Save), fails on the second.
            if (name == null || stringID == null) return;
            if (constants.ContainsKey(name))
            {
                throw new Exception(string.Format("A string named {0} is already defined.", name));
            }
            constants.Add(name, stringID);
        }

        public void Add(Type constantClass)
        {
            foreach (MemberInfo mInfo in constantClass.GetFields())
            {
                if (MemberTypes.Field == mInfo.MemberType)
                {
                    try
                    {
                        FieldInfo fInfo = constantClass.GetField(mInfo.Name);
                        if (fInfo != null)
                        {
                            // GetRawConstantValue works only on literal fields, and a non-const
                            // field makes it throw. That exception is logged and rethrown, leaving
                            // earlier fields already recorded. A const of another type, such as
                            // int, gives null here and is skipped.
                            string stringID = fInfo.GetRawConstantValue() as string;
                            if (stringID != null)
                            {
                                Add(mInfo.Name, stringID);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        ExceptionHandler.HandleException(ex);
                        throw;
                    }
                }
            }
        }
    }
}

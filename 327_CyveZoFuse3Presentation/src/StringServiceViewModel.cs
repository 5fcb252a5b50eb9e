/*
 * Fills a bindable hash of localized strings by using reflection to read the field values of the
 * classes passed in. When a string-service manager is present, each field value is treated as a
 * string id, resolved through the manager, and stored under the field's name. When there is no
 * manager, fields holding a Tuple<string, ObjectName> are added as pairs. Each added class is
 * remembered so Dispose can remove its entries, and every add, remove or clear then calls the
 * optional RefreshStrings callback. Single-string lookups and updates pass straight to the
 * manager.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse3.Collections;
using CyveZo.Fuse3.Presentation.Interfaces;
using CyveZo.XPlatform.Common;


namespace CyveZo.Fuse3.Presentation
{
    public sealed class StringServiceViewModel : IStringServiceViewModel, IDisposable
    {
        public IStringServiceManager StringService { get; }
        public IBindableHash<ObjectName> Strings { get; }
        /// <summary>
        /// Called after each change to Strings; null means no notification is sent.
        /// </summary>
        public Action RefreshStrings { get; set; }

        /// <summary>
        /// Used to store Dictionary id's so on disposed proper cleanup can be performed.
        /// </summary>
        private readonly List<Type> _StringIDTypes;

        /// <summary>
        /// A null manager switches AddStrings to tuple mode and makes the lookup and update methods
        /// return null or false.
        /// </summary>
        public StringServiceViewModel(IStringServiceManager stringServiceManager)
        {
            StringService = stringServiceManager;
            Strings = new BindableHash<ObjectName>();
            _StringIDTypes = new List<Type>();
        }
        
        /// <summary>
        /// Removes the entries of every class recorded by AddStrings, then forgets those classes; a
        /// class added twice is processed twice.
        /// </summary>
        void RemoveStrings()
        {
            foreach (var t in _StringIDTypes)
            {
                RemoveStrings(t);
            }

            _StringIDTypes.Clear();
        }

        public void AddStrings(Type constantClass)
        {
            if (constantClass == null)
                return;

            var fields = constantClass
                .GetRuntimeFields()
                .Where(fi => fi != null);

            foreach (var fi in fields)
            {
                // Reading with a null target returns the static field's value; fields whose value
                // is null are skipped.
                var sid = fi.GetValue(null);
                if (sid == null)
                    continue;

                if (StringService != null)
                {
                    // The key is the field name, not the id; the as cast turns a non-string value
                    // into a null id.
                    Strings.Add(fi.Name, StringService.GetString(sid as string));
                }
                else if (sid is Tuple<string, ObjectName> couple)
                {
                    Strings.AddTuple(couple);
                }
            }

            // The class is recorded even if none of its fields produced an entry, so Dispose still
            // runs RemoveStrings for it.
            _StringIDTypes.Add(constantClass);

            RefreshStrings?.Invoke();
        }

        public void RemoveStrings(Type constantClass)
        {
            if (constantClass == null)
                return;

            var fields = constantClass
                .GetRuntimeFields()
                .Where(fi => fi != null);

            foreach (var fi in fields)
            {
                var sid = fi.GetValue(null);
                if (sid == null)
                    continue;

                if (StringService != null)
                {
                    // Keys mirror AddStrings: the field name when there is a manager, the tuple's
                    // first item when there is not. The class stays in _StringIDTypes.
                    Strings.Remove(fi.Name);
                }
                else if (sid is Tuple<string, ObjectName> couple)
                {
                    Strings.Remove(couple.Item1);
                }
            }

            RefreshStrings?.Invoke();
        }
        
        public void ClearStrings()
        {
            if (Strings == null)
                return;

            // Also removes entries that did not come from AddStrings.
            Strings.Clear();

            RefreshStrings?.Invoke();
        }

        public ObjectName GetString(string stringId)
        {
            ObjectName result = null;

            // A null or empty id, or a missing manager, returns null without calling the manager.
            if (!string.IsNullOrEmpty(stringId) && StringService != null)
            {
                result = StringService.GetString(stringId);
            }
            return result;
        }

        public bool UpdateString(string stringId, string value)
        {
            bool result = false;

            if (!string.IsNullOrEmpty(stringId) && StringService != null)
            {
                // Returns the manager's result, or false when the id is empty or there is no
                // manager.
                result = StringService.UpdateString(stringId, value);
            }
            return result;
        }

        public bool UpdateStringTranslation(string stringId, string value)
        {
            bool result = false;

            if (!string.IsNullOrEmpty(stringId) && StringService != null)
            {
                result = StringService.UpdateStringTranslation(stringId, value);
            }
            return result;
        }

        public string GetPhysicalString(string stringId)
        {
            ObjectName o = GetString(stringId);
            // Example: an unknown id and an id whose value is empty both return String.Empty,
            // never null.
            if (o == null || string.IsNullOrEmpty(o.StringValue))
            {
                return String.Empty;
            }

            return o.StringValue;

        }
        public void Dispose()
        {
            // Per-class removal runs first, then Clear catches any remaining entries;
            // RefreshStrings still fires during these steps because it is cleared only afterward.
            RemoveStrings();
            ClearStrings();
            RefreshStrings = null;
        }
    }
}

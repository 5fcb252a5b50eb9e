using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace CyveZo.Fuse.UI.CustomViews.DomainViewer
{
    /// <summary>
    /// Builds tree nodes by reflection over an object's instance properties.
    /// </summary>
    static class TreeStructureHelper
    {
        #region Variables

        /// <summary>
        /// Gets or sets whether non-public objects should be added also
        /// </summary>
        public static bool IncludeNonPublicProperties = false;

        #endregion

        #region Methods

        /// <summary>
        /// Gets the children object of the current object in the format of the advanced tag.
        /// </summary>
        /// <param name="instance">The object</param>
        /// <param name="type">The object's type</param>
        /// <param name="forUI">Indicates if the collection is needed for the UI</param>
        /// <returns>A list</returns>
        public static List<AdvancedTag> GetChildObjects(object instance, Type type, bool forUI)
        {
            var children = new List<AdvancedTag>();

            #region Using GetProperties
            // Get all the properties
            PropertyInfo[] propertyInfoCollection = GetPropertyInfoCollection(type);

            // Some of the properties would return exceptions and null so skip those
            var query = propertyInfoCollection.OrderBy(p => p.Name);
            foreach (var pInfo in query)
            {
                // The filter only looks at the property name, so a listed name is skipped on every
                // type.
                if (CanSkip(pInfo.Name, type)) continue;

                // Indexers have index parameters; GetPropertyValue does not read them, so they
                // keep a placeholder object as their value.
                ParameterInfo[] paramCollection = pInfo.GetIndexParameters();

                // Get the value and the collection from the property 
                var propertyValue = GetPropertyValue(pInfo, paramCollection, instance);
                // Null for strings and for values that are not collections, so headers of plain
                // values get no collection.
                var currentCollection = GetCurrentCollection(propertyValue);

                // Determine the node type
                NodeType nType = DetermineCollectionType(propertyValue);

                // Create the tag
                var tag = new AdvancedTag(pInfo.Name, nType, propertyValue, instance, pInfo);

                // Define a header for the tree view node
                if (forUI)
                {
                    // UI headers show "Name : value" or "Name, Count : n"; otherwise only the
                    // property name is used.
                    tag.Header = GetHeaderForCurrentObject(tag,currentCollection);
                }
                else
                {
                    tag.Header = tag.PropInfo.Name;
                }

                children.Add(tag);
            }
            #endregion

            return children;
        }

        /// <summary>
        /// Tries to find a suitable property in the collection object that can be used for indexing it
        /// </summary>
        /// <param name="instance">The item in the collection</param>
        /// <param name="type">The collection type</param>
        /// <param name="suggestedName">The name that is found</param>
        public static void GetCollectionItemName(object instance, Type type, out string suggestedName)
        {
            suggestedName = string.Empty;

            // Get the Name property in case the item has it (possible candidate)
            PropertyInfo pInfo = type.GetProperty("Name");

            // This asset can be used to find the parameter type
            if (pInfo == null)
            {
                // Fallbacks are tried in this order and the first property found wins, even if its
                // value turns out to be null.
                pInfo = type.GetProperty("Description");
            }

            if (pInfo == null)
            {
                pInfo = type.GetProperty("SoundInputLevel");
            }

            // A candidate for frequency indexing
            if (pInfo == null)
            {
                pInfo = type.GetProperty("Frequency");
            }

            // A candidate for feature indexing
            if (pInfo == null)
            {
                pInfo = type.GetProperty("FeatureID");
            }

            // A candidate for feature value indexing
            if (pInfo == null)
            {
                pInfo = type.GetProperty("FeatureValueId");
            }

            // Give the item the sugested name
            if (pInfo != null)
            {
                // Starts as a placeholder so an indexer or a failing getter still yields a
                // non-empty name, namely the text of a plain object.
                object value = new object();
                ParameterInfo[] paramCollection = pInfo.GetIndexParameters();
                if (paramCollection.Length == 0)
                {
                    try
                    {
                        value = pInfo.GetValue(instance, null);
                    }
                    catch
                    {
                        // Do nothing!
                    }
                }

                // A getter that returns null leaves the name empty.
                if (value != null)
                    suggestedName = value.ToString();
            }
        }

        /// <summary>
        /// Determines whether that current tag is visible and needs to show its contents
        /// </summary>
        /// <param name="tag">The tag</param>
        public static bool HasChildElement(AdvancedTag tag)
        {
            if (tag == null)
                return false;

            switch (tag.NodeType)
            {
                // Collection nodes count as expandable even when they hold no items.
                case NodeType.List:
                case NodeType.Dictionary:
                case NodeType.Enumerable:
                    return true;
                case NodeType.Standard:
                default:
                    return false;
            }
        }

        public static int GetChildCount(NodeType type, object collection)
        {
            switch (type)
            {
                case NodeType.List:
                    // A null collection throws here for lists and dictionaries; only the
                    // enumerable case checks for null.
                    return (collection as IList).Count;
                case NodeType.Dictionary:
                    return (collection as IDictionary).Count;
                case NodeType.Enumerable:
                    if (collection != null)
                    {
                        int index = 0;
                        // Enumerates the whole sequence to count it, so a lazy sequence runs its
                        // source once per header built.
                        foreach (var item in collection as IEnumerable)
                        {
                            index++;
                        }
                        return index;
                    }
                    return 0;
                case NodeType.Standard:
                default:
                    return 0;
            }
        }

        /// <summary>
        /// Gets the current collection in case the value is a collection based on its node type
        /// </summary>
        /// <param name="propertyValue">The property value</param>
        /// <returns>The collection in case</returns>
        public static object GetCurrentCollection(object propertyValue)
        {
            // A string is IEnumerable of char, so it is kept out to show as a plain value.
            if (propertyValue is IEnumerable && propertyValue.GetType() != typeof(string))
            {
                if (propertyValue is IList)
                {
                    return propertyValue as IList;
                }
                else if (propertyValue is IDictionary)
                {
                    return propertyValue as IDictionary;
                }
                else
                {
                    return propertyValue as IEnumerable;
                }
            }
            return null;
        }

        #endregion

        #region Helpers

        /// <summary>
        /// Determines the tree view node header string according to its type
        /// </summary>
        /// <param name="type">The node type</param>
        /// <param name="name">The property name</param>
        /// <param name="item">The property value</param>
        /// <param name="collection">The collection</param>
        /// <returns></returns>
        private static string DetermineHeaderByNodeType(NodeType type, string name, string item, object collection)
        {
            switch (type)
            {
                case NodeType.Standard:
                    // Values whose text contains "CyveZo." are left out so object type names do
                    // not clutter the header; the two named properties always show their value.
                    if ((!string.IsNullOrEmpty(item) && !item.Contains("CyveZo.")) || name == "CurrentDriver" || name == "Driver")
                    {
                        // For those two names item may be null here, and then ToString throws.
                        return name + " : " + item.ToString();
                    }
                    else
                    {
                        return name;
                    }
                case NodeType.List:
                case NodeType.Dictionary:
                case NodeType.Enumerable:
                default:
                    // For example a list with 3 items named Items gives "Items, Count : 3".
                    return name + ", Count : " + GetChildCount(type,collection).ToString();
            }
        }

        /// <summary>
        /// Gets a value indicating whether the property can be added as a child node
        /// </summary>
        /// <param name="name">The property name</param>
        /// <param name="type">The object's type</param>
        /// <returns></returns>
        private static bool CanSkip(string name, Type type)
        {
            switch (name)
            {
                case "Instance":
                case "IsSealed":
                case "Capacity":
                case "Comparer":
                case "Decibels":
                case "SyncRoot":
                case "Owner":
                case "Error":
                case "Count":
                case "RuleCount": // PrescriptionRuleCollection property
                case "Item":
                case "DependencyObjectType":
                case "Dispatcher":
                case "IsEditable":
                case "PropertyName":
                case "AssignedFrequencies":
                case "Frequencies":
                case "ObservablePairs":
                case "VersionInfoColl":
                    return true;
                // On dictionary-like types only the entries themselves are shown, so Keys and
                // Values are skipped when the other is also present.
                case "Values":
                    var pInfo = type.GetProperty("Keys");
                    if (pInfo != null)
                    {
                        return true;
                    }
                    return false;
                case "Keys":
                    var pInfo2 = type.GetProperty("Values");
                    if (pInfo2 != null)
                    {
                        return true;
                    }
                    return false;
                default:
                    return false;
            }
        }


        private static string GetHeaderForCurrentObject(AdvancedTag tag, object currentCollection)
        {
            string header = string.Empty;
            switch (tag.NodeType)
            {
                case NodeType.List:
                    header = DetermineHeaderByNodeType(NodeType.List, tag.PropInfo.Name, null, currentCollection);
                    break;
                case NodeType.Dictionary:
                    header = DetermineHeaderByNodeType(NodeType.Dictionary, tag.PropInfo.Name, null, currentCollection);
                    break;
                case NodeType.Enumerable:
                    header = DetermineHeaderByNodeType(NodeType.Enumerable, tag.PropInfo.Name, null, currentCollection);
                    break;
                case NodeType.Standard:
                default:
                    // A null value leaves an empty header.
                    if (tag.CurrentObject != null)
                    {
                        header = DetermineHeaderByNodeType(NodeType.Standard, tag.PropInfo.Name, tag.CurrentObject.ToString(), null);
                    }
                    break;
            }

            return header;
        }

        /// <summary>
        /// Gets the node type and its current value
        /// </summary>
        /// <param name="currentCollection">The object value</param>
        /// <returns>The node type</returns>
        private static NodeType DetermineCollectionType(object currentCollection)
        {
            NodeType nType = NodeType.Standard;
            // Same order as GetCurrentCollection: IList is tested before IDictionary, so a type
            // that is both counts as a list.
            if (currentCollection != null && currentCollection is IEnumerable && currentCollection.GetType() != typeof(string))
            {
                if (currentCollection is IList)
                {
                    nType = NodeType.List;
                }
                else if (currentCollection is IDictionary)
                {
                    nType = NodeType.Dictionary;
                }
                else
                {
                    nType = NodeType.Enumerable;
                }
            }
            return nType;
        }

        /// <summary>
        /// Gets all the required properties in the specified type
        /// </summary>
        /// <param name="type">The type</param>
        /// <returns>Returns a collection of properties</returns>
        private static PropertyInfo[] GetPropertyInfoCollection(Type type)
        {
            PropertyInfo[] propertyInfoCollection;
            // Get all the properties
            if (TreeStructureHelper.IncludeNonPublicProperties)
            {
                propertyInfoCollection = type.GetProperties(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
            }
            else
            {
                propertyInfoCollection = type.GetProperties(BindingFlags.Instance | BindingFlags.Public);
            }
            return propertyInfoCollection;
        }

        /// <summary>
        /// Gets the property value
        /// </summary>
        /// <param name="pInfo">The property info</param>
        /// <param name="paramCollection">The parameters collection</param>
        /// <param name="instance">The owner of the property</param>
        /// <returns>Returns the property value</returns>
        private static object GetPropertyValue(PropertyInfo pInfo, ParameterInfo[] paramCollection, object instance)
        {
            // Stays a placeholder object when the getter throws or the property is an indexer, so
            // a failed read is not shown as null.
            var propertyValue = new object();
            // In case the method doesn't have any parameters
            if (paramCollection.Length == 0)
            {

                try
                {
                    propertyValue = pInfo.GetValue(instance, null);
                }
                catch
                {
                    // Do nothing!
                }

            }
            return propertyValue;
        }

        #endregion
    }
}

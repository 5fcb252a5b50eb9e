using System;
using System.Reflection;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace CyveZo.Fuse.UI.CustomViews.DomainViewer
{
    internal static class TreeStructureHelper
    {

        /// <summary>
        /// Shared by every caller in the process; changing it affects all later calls.
        /// </summary>
        public static bool IncludeNonPublicProperties;

        #region Public Method
        /// <summary>
        /// Extract the child elements of the object type passed
        /// </summary>
        public static List<AdvancedTag> GetChildObjects(object instance, Type type, bool forUI)
        {
            var childElements = new List<AdvancedTag>();
            //Determine all property for the type
            var properties = GetPropertyInfoCollection(type);

            //Order by property name
            foreach (PropertyInfo pInfo in properties.OrderBy(p => p.Name))
            {
                //Skip the property if it can be skipped
                if (CanSkip(pInfo.Name, type))
                {
                    continue;
                }

                // Indexers (C# names them "Item") have parameters and cannot be read without
                // arguments, so GetPropertyValue leaves them unread.
                ParameterInfo[] paramCollection = pInfo.GetIndexParameters();

                //Get propertyvalue
                object propertyValue = GetPropertyValue(pInfo, paramCollection, instance);

                //If property is an array, list etc it will determine the collection  
                object currentCollection = GetCurrentCollection(propertyValue);

                // Check the type of collection
                var nodeType = DetermineCollectionType(propertyValue);

                var tempTag = new AdvancedTag(pInfo.Name, nodeType, propertyValue, instance, pInfo);

                //Set the header text within the child tag
                if (forUI)
                {
                    // Only the UI path builds full headers, which may enumerate collections to
                    // count them.
                    tempTag.Header = GetHeaderForCurrentObject(tempTag, currentCollection);
                }
                else 
                {
                    // The non-UI path uses the bare property name and never counts items.
                    tempTag.Header = tempTag.PropInfo.Name;
                }
                childElements.Add(tempTag);
            }
            return childElements;
        }


        /// <summary>
        /// Get name for collection item
        /// </summary>
        public static void GetCollectionItemName(object instance, Type type, out string suggestedName)
        {
            suggestedName = string.Empty;

            // Fallback order is Name, Description, SoundInputLevel, Frequency; the first that
            // exists is used even if its value is null.
            PropertyInfo pInfo = type.GetProperty("Name");

            if (pInfo == null)
            {
                pInfo = type.GetProperty("Description");
            }

            if (pInfo == null)
            {
                pInfo = type.GetProperty("SoundInputLevel");
            }

            if (pInfo == null)
            {
                pInfo = type.GetProperty("Frequency");
            }

            if (pInfo != null)
            {
                // Same placeholder rule as GetPropertyValue: an indexed property gives
                // "System.Object". A getter returning null leaves the name empty.
                object propertyValue = new object();
                ParameterInfo[] paramCollection = pInfo.GetIndexParameters();

                if (paramCollection.Length == 0)
                {
                    try
                    {
                        // Get value for current property name
                        propertyValue = pInfo.GetValue(instance, null);
                    }
                    catch { }; //just carry on
                }

                if (propertyValue != null)
                {
                    suggestedName = propertyValue.ToString();
                }
            }
        }

        /// <summary>
        /// Check if the node type is a collection
        /// </summary>
        public static bool HasChildElement(AdvancedTag tag)
        {
            if (tag == null)
            {
                return false;
            }
            // Only collection nodes can be expanded; Standard nodes are leaves.
            switch (tag.NodeType)
            {
                case NodeType.List:
                case NodeType.Enumerable:
                case NodeType.Dictionary:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Get child object count for the child element
        /// </summary>
        public static int GetChildCount(NodeType type, object collection)
        {
            int count = 0;
            switch (type)
            {
                case NodeType.List:
                    //Get child element count from IList
                    count = (collection as IList).Count;
                    break;

                case NodeType.Dictionary:
                    //Get child element count from IDictionary
                    count = (collection as IDictionary).Count;
                    break;

                // Counting walks the whole sequence, so a lazy enumerable is fully run each time a
                // header is built. A null collection counts as 0.
                case NodeType.Enumerable:
                    if (collection != null)
                    {
                        //Get child element count from foreach object
                        foreach (var item in (collection as IEnumerable))
                        {
                            count++;
                        }
                    }
                    break;
                default:
                    //Not collection type
                    break;
            }
            return count;
        }

        public static object GetCurrentCollection(object propertyValue)
        {
            if (propertyValue is IEnumerable)
            {
                //Determine the current collection type
                if (propertyValue.GetType() != typeof(string))
                {
                    // IList is tested before IDictionary, matching DetermineCollectionType, so a
                    // type implementing both counts as a List.
                    if (propertyValue is IList)
                    {
                        return (propertyValue as IList);
                    }
                    if (propertyValue is IDictionary)
                    {
                        return (propertyValue as IDictionary);
                    }
                    return (propertyValue as IEnumerable);
                }
            }
            return null;
        }

        #endregion

        #region Private Method

        /// <summary>
        /// Return the string header for the current element based on its node type
        /// </summary>
        private static string DetermineHeaderByNodeType(NodeType type, string name, string item, object collection)
        {
            switch (type)
            {
                case NodeType.Standard:
                    // && binds tighter than ||, so CurrentDriver and Driver always show their
                    // value. Other values are hidden when their text contains "CyveZo.", as a
                    // default ToString type name does. Example: "Volume", "5" gives "Volume : 5";
                    // "Volume", "CyveZo.Fuse.X" gives "Volume".
                    if (!string.IsNullOrEmpty(item) && !item.Contains("CyveZo.") ||
                        name == "CurrentDriver" || name == "Driver")
                        return name + " : " + item.ToString();
                    else
                        return name;
                default:
                    // Example: a list property "Items" holding 3 elements gives "Items, Count :
                    // 3".
                    return name + ", Count : " + GetChildCount(type, collection);
            }
        }

        /// <summary>
        /// Check if we can skip the property to increase performance
        /// </summary>
        private static bool CanSkip(string name, Type type)
        {
            switch (name)
            {
                case "Instance":
                case "IsSealed":
                case "Capacity":               
                case "Comparer":
                case "Decibels":
                case "Owner":
                case "Error":
                // Count and Capacity are already shown in a collection's header, and Item is the
                // indexer, which cannot be read.
                case "Count":
                case "RuleCount":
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
                // Keys and Values are skipped only on types that have both, such as dictionaries,
                // whose pairs are shown directly.
                case "Values":
                    if (type.GetProperty("Keys") != null)
                        return true;
                    break;
                case "Keys":
                    if (type.GetProperty("Values") != null)
                        return true;
                    break;
            }
            return false;
        }

        /// <summary>
        /// Get header for the child elements of specified type
        /// </summary>
        private static string GetHeaderForCurrentObject(AdvancedTag tag, object currentCollection)
        {
            string headerValue = string.Empty;
            switch (tag.NodeType)
            {
                case NodeType.List:
                    headerValue = DetermineHeaderByNodeType(NodeType.List, tag.PropInfo.Name, null, currentCollection);
                    break;
                case NodeType.Dictionary:
                    headerValue = DetermineHeaderByNodeType(NodeType.Dictionary, tag.PropInfo.Name, null, currentCollection);
                    break;
                case NodeType.Enumerable:
                    headerValue = DetermineHeaderByNodeType(NodeType.Enumerable, tag.PropInfo.Name, null, currentCollection);
                    break;
                default:
                    // A null Standard value gets an empty header.
                    if (tag.CurrentObject != null)
                    {
                        headerValue = DetermineHeaderByNodeType(NodeType.Standard, tag.PropInfo.Name, tag.CurrentObject.ToString(), null);
                    }
                    break;
            }
            return headerValue;
        }
       
        /// <summary>
        /// Determine the type of collection from the object
        /// </summary>
        private static NodeType DetermineCollectionType(object currentCollection)
        {
            //Default set to not collection a standard type
            NodeType nodeType = NodeType.Standard;

            if (currentCollection != null)
            {
                //Check for collection object
                if (currentCollection is IEnumerable)
                {
                    //Determine the current collection type
                    if (currentCollection.GetType() != typeof(string))
                    {
                        // Must stay in step with GetCurrentCollection's order, or GetChildCount
                        // would cast to the wrong interface.
                        if (currentCollection is IList)
                        {
                            nodeType = NodeType.List;
                        }
                        else if (currentCollection is IDictionary)
                        {
                            nodeType = NodeType.Dictionary;
                        }
                        else
                        {
                            //Default to enumerable
                            nodeType = NodeType.Enumerable;
                        }
                    }
                }
            }
            return nodeType;
        }

        /// <summary>
        /// Get collection of properties based on Flag for non public
        /// </summary>
        private static PropertyInfo[] GetPropertyInfoCollection(Type type)
        {
            PropertyInfo[] properties = null;
            if (IncludeNonPublicProperties)
            {
                // NonPublic returns private properties declared on the type itself but not private
                // ones of base classes. Static properties are never included.
                properties = type.GetProperties(BindingFlags.Public | BindingFlags.Instance | BindingFlags.NonPublic);
            }
            else
            {
                properties = type.GetProperties(BindingFlags.Public | BindingFlags.Instance);
            }
            return properties;
        }

        /// <summary>
        /// Get current property value
        /// </summary>
        private static object GetPropertyValue(PropertyInfo pInfo, ParameterInfo[] paramCollection, object instance)
        {
            // Starts as a bare object, not null, so an indexer or a getter that throws still
            // yields a non-null value. The row then shows as a Standard node headed "Name :
            // System.Object" instead of being dropped.
            object propertyValue = new object();

            if (paramCollection.Length == 0)
            {
                try
                {
                    // Get value for current property name
                    propertyValue = pInfo.GetValue(instance, null);
                }
                catch { }; //just carry on
            }
            return propertyValue;
        }
        #endregion
    }
}

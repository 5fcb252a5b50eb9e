/*
 * Pairs three ObjectName values with an AccessoryListType. The constructor packs the names into
 * one Tuple in argument order, so Item1 is item1, and both properties are get-only.
 */
using CyveZo.XPlatform.Common;
using System;

namespace CyveZo.Fuse2.Summary.Models
{
    public class AccessoryListModel
    {
        public Tuple<ObjectName, ObjectName, ObjectName> Values { get; }

        public AccessoryListType AccessoryListType { get; }

        public AccessoryListModel(ObjectName item1, ObjectName item2, ObjectName item3, AccessoryListType listType)
        {
            Values = Tuple.Create(item1, item2, item3);
            AccessoryListType = listType;
        }
    }
}

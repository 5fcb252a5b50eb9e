using System;
using System.Collections.Generic;
using System.Xml.Linq;
using System.Linq;

namespace CyveZo.Ratatosk.Product
{
    public static class Accessories
    {
        /// <summary>
        /// Two null sequences are equal, and one null sequence never equals a non-null one.
        /// </summary>
        public static bool IsEqual(this IEnumerable<Accessory> me, IEnumerable<Accessory> other)
        {
            if (me == null && other == null)
                return true;
            
            if (me != null && other == null)
                return false;
            
            if (me == null && other != null)
                return false;

            // <Optimization>
            if (me.Select(t => t.AccessoryType).Distinct().Count() <= 1)
            {
                // simple rule - only one type of accessory: BBS, Train, etc.. 
                // it is necesary to maintain order within the collection for equality
                // the XML deserializationis will always preserve order but not necesearily
                // the structure being considered.
                if (me.Count() != other.Count())
                {
                    return false;
                }
                // ElementAt and Count walk the sequence again on each call, so this loop is
                // quadratic for sequences that are not lists.
                for (int i = 0; i < me.Count(); i++)
                {
                    if (!me.ElementAt(i).Equals(other.ElementAt(i)))
                        return false;                    
                }
                return true;
            } 
            // </Optimization>


            // full rule - meaning: with multiple types of accessories, their order may change
            // and still be considered equal, one is either same order or different order.

            // The method description is mathematically:
            // A1 .=. A2 | {<-: a:ATs -> A x a == A1 /\ A2}
            // A1 .=. A2 | A1/\A2 <=> {<-: a:ATs -> A x a = A1 /\ A2}

            var l = from t in Enum.GetValues(typeof(AccessoryType)).Cast<AccessoryType>()
                    select new { tm = t, list = me.Where(p => p.AccessoryType == t) };

            return !(from a in l
             select new { a, r = other.Where(p => p.AccessoryType == a.tm) }
            ).Where(a => !IsEqual(a.a.list, a.r)).Select(r => r.a.list).Any();
            
        }

        public static XElement Serialize(IEnumerable<Accessory> table)
        {
            // Writes version 1, the only version Deserialize accepts.
            return new XElement("PairingTable",
                                new XAttribute("Version", 1),
                                table.Select(Accessory.Serialize)
                )
                ;
        }

        public static IEnumerable<Accessory> Deserialize(XElement xml)
        {
            if (xml.Name.ToString() != "PairingTable")
            {
                throw new ProductException("Unknown Element: {0}", xml.Name);
            }

            int version;
            // Throws NullReferenceException if the Version attribute is absent, and
            // ArgumentOutOfRangeException if it is not numeric or not 1.
            if (!int.TryParse(xml.Attribute("Version").Value, out version) || version != 1)
                throw new System.ArgumentOutOfRangeException("Version must be 1");

            // Descendants matches Accessory elements at any depth, not only direct children.
            return CreateFromXml(xml.Descendants("Accessory"));
        }

        private static IEnumerable<Accessory> CreateFromXml(IEnumerable<XElement> nodes)
        {
            // ToList forces deserialization here, so malformed entries fail inside Deserialize
            // rather than later during enumeration.
            return nodes.Select(Accessory.Deserialize).ToList();
        }
    }
}

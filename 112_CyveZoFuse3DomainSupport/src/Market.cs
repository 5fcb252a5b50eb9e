/*
 * Root XML element of a market: an ID attribute plus a Families list, which starts empty rather
 * than null.
 */
namespace CyveZo.Fuse3.DomainSupport;

using System.Collections.Generic;
using System;
using System.Xml.Serialization;

[Serializable()]
[XmlRoot("Market")]
public class Market
{
    [XmlAttribute(AttributeName = "ID")]
    public string ID { get; set; }

    [XmlArray("Families")]
    [XmlArrayItem("Family")]
    public List<Family> Families { get; set; }

    public Market()
    {
        Families = [];
    }
}

/*
 * XML-mapped product family: the name and IsPL are written as attributes and Products as nested
 * Product elements, while the serializer skips ModelCount and FamilyGroup.
 */
namespace CyveZo.Fuse3.DomainSupport;

using System;
using System.Collections.Generic;
using System.Xml.Serialization;

[Serializable()]
public class Family : BaseEntity
{
    [XmlAttribute("Name")]
    public string FamilyName { get; set; }

    [XmlAttribute("IsPL")]
    public short IsPL { get; set; }

    [XmlIgnore]
    public short ModelCount { get; set; }

    [XmlArray("Products")]
    [XmlArrayItem("Product")]
    public List<Product> Products { get; set; }

    [XmlIgnore]
    public string FamilyGroup { get; set; }

    public Family()
    {
        Products = [];
    }

    public override string ToString()
    {
        return FamilyName;
    }

    public override bool Equals(object obj)
    {
        var compared = obj as Family;

        // Equality and the hash below use only group, name and IsPL, so Products and ModelCount
        // never affect either.
        return compared != null && compared.FamilyGroup == FamilyGroup && compared.FamilyName == FamilyName && compared.IsPL == IsPL;
    }

    public override int GetHashCode()
        => (FamilyName, FamilyGroup, IsPL).GetHashCode();
}

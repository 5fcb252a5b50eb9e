/*
 * A Feature with a category and a command ID, both written as XML attributes.
 */
namespace CyveZo.Fuse3.DomainSupport;

using System;
using CyveZo.Fuse3.DomainSupport.Interfaces;
using CyveZo.XPlatform.Common;
using System.Xml.Serialization;

[Serializable]
public class LedFeature : Feature, ILedFeature
{
    [XmlAttribute("Category")]
    public LedFeatureCategory Category { get; set; }

    [XmlAttribute("Command")]
    public string CommandId { get; set; }
}

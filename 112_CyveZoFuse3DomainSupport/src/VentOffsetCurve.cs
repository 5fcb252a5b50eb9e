/*
 * Maps a curve to XML as a RatatoskID attribute and element text kept as one unparsed string.
 */
using System.Xml.Serialization;

namespace CyveZo.Fuse3.DomainSupport;

[System.Serializable]
public class VentOffsetCurve
{
    #region Attributes
    [XmlAttribute("RatatoskID")]
    public string RatatoskID { get; set; }
    #endregion

    #region Element
    [XmlText]
    public string Value { get; set; } = null;
    #endregion
}

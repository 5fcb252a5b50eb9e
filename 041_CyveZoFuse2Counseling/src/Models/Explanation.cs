/*
 * A header and text pair, written as XML attributes; VideoPresenter lists these inside its
 * Explanations element.
 */
namespace CyveZo.Fuse2.Counseling.Models
{
    using System;
    using System.Xml.Serialization;

    [Serializable]
    public class Explanation
    {
        public Explanation()
        {
        }

        [XmlAttribute("Header")]
        public string Header { get; set; }

        [XmlAttribute("Text")]
        public string Text { get; set; }
    }
}

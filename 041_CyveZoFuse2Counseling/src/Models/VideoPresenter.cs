/*
 * Serializes a video name as an attribute and its explanations as Explanation elements inside an
 * Explanations wrapper. XmlSerializer requires the public parameterless constructor.
 */
namespace CyveZo.Fuse2.Counseling.Models
{
    using System;
    using System.Collections.Generic;
    using System.Xml.Serialization;

    [Serializable]
    public class VideoPresenter
    {
        public VideoPresenter()
        {
        }

        [XmlAttribute("VideoName")]
        public string VideoName { get; set; }

        [XmlArray("Explanations"), XmlArrayItem("Explanation")]
        public List<Explanation> Explanations { get; set; }
    }
}

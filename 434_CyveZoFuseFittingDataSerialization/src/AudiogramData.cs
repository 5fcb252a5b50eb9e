using System;
using System.Xml.Linq;
using System.Xml.Serialization;
using CyveZo.Fuse.Common;

namespace CyveZo.Fuse.FittingDataSerialization
{
    /// <summary>
    /// One ear's audiogram as stored with a fitting (231's <c>NoahAudiogramWriter.WriteAsAudiogramsStorage</c>):
    /// its side and the <c>Audiogram</c> element 231's <c>CreateAudiogramElement</c> builds.
    /// </summary>
    [Serializable]
    public class AudiogramData
    {
        public AudiogramData()
        {
        }

        public AudiogramData(EarSide side)
        {
            Side = side;
        }

        [XmlAttribute("EarSide")]
        public EarSide Side { get; set; }

        [XmlAnyElement("Audiogram")]
        public XElement Audiogram { get; set; }
    }
}

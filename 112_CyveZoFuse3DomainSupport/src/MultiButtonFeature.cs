/*
 * Adds an image resource name to a Feature, with copy constructors and a Clone that builds a new
 * instance carrying ImageResource over.
 */
using CyveZo.Fuse3.DomainSupport.Interfaces;
using System.Xml.Serialization;

namespace CyveZo.Fuse3.DomainSupport
{
    [System.Serializable]
    public class MultiButtonFeature : Feature, IMultiButtonFeature
    {
        [XmlAttribute("ImageResource")]
        public string ImageResource { get; set; }
        public MultiButtonFeature() : base()
        {
        }

        /// <summary>
        /// ImageResource is not assigned when converting from a plain Feature, so it stays null.
        /// </summary>
        public MultiButtonFeature(Feature feature) : base(feature)
        {

        }

        public MultiButtonFeature(MultiButtonFeature feature) : base(feature)
        {
            ImageResource = feature.ImageResource;
        }
        public override object Clone()
        {
            return new MultiButtonFeature(this);
        }
    }

}

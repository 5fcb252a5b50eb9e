/*
 * Feature that carries an image resource string alongside its base Feature data. The copy
 * constructor chains to Feature's copy constructor and then copies the image resource, and Clone
 * builds its copy through that constructor.
 */
using CyveZo.Fuse.Common;

using System.Runtime.Serialization;

namespace CyveZo.Fuse.DomainFeatures
{
    [DataContract]
    public class MultiButtonFeature : Feature, CyveZo.Fuse.DomainFeature.Interfaces.IMultiButtonFeature
    {
        [DataMember(Name = "ImageResource")]
        public string ImageResource
        {
            get { return this._ImageResource; }
            set { this._ImageResource = value; }
        }
        private string _ImageResource;

        public MultiButtonFeature()
        {
        }

        public MultiButtonFeature(MultiButtonFeature feature)
            :base(feature)
        {
            ImageResource = feature.ImageResource;
        }

        public override object Clone()
        {
            return new MultiButtonFeature(this);
        }
    }
}

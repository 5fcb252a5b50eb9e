using System.ComponentModel;
using System.IO;
using System.Xml;
using System.Xml.Linq;

namespace CyveZo.Fuse.UI.Counseling
{
    /// <summary>
    /// One picture of a document or slide show page: its file (ImageName under the image folder its
    /// ImageInfo gives) and, on a grid page, the cell it fills (as the strings the page parses).
    /// </summary>
    public class ImageAsset : INotifyPropertyChanged
    {
        private readonly AssetInfo _ImageInfo = new AssetInfo(AssetType.Image);

        public ImageAsset()
        {
            ImageName = string.Empty;
            Row = Column = "0";
            RowSpan = ColumnSpan = "1";
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public AssetInfo ImageInfo
        {
            get { return _ImageInfo; }
        }

        public string ImageName { get; set; }

        public string ImagePath
        {
            get { return Path.Combine(_ImageInfo.Path, ImageName); }
        }

        public string Row { get; set; }

        public string Column { get; set; }

        public string RowSpan { get; set; }

        public string ColumnSpan { get; set; }

        /// <summary>
        /// Absent attributes keep their values; the image folder is recomputed only when the
        /// ImageInfo element says whether the picture is language neutral.
        /// </summary>
        public void Parse(XElement source)
        {
            if (source == null)
            {
                return;
            }

            ImageName = (string)source.Attribute(ImageAssetXml.ImageNameAttribute) ?? ImageName;
            Row = (string)source.Attribute(ImageAssetXml.RowAttribute) ?? Row;
            Column = (string)source.Attribute(ImageAssetXml.ColumnAttribute) ?? Column;
            RowSpan = (string)source.Attribute(ImageAssetXml.RowSpanAttribute) ?? RowSpan;
            ColumnSpan = (string)source.Attribute(ImageAssetXml.ColumnSpanAttribute) ?? ColumnSpan;

            XAttribute isLanguageNeutral = source.Element(ImageAssetXml.ImageInfoElement)?.Attribute(AssetInfoXml.IsLanguageNeutralAttribute);
            if (isLanguageNeutral != null)
            {
                _ImageInfo.IsLanguageNeutral = XmlConvert.ToBoolean(isLanguageNeutral.Value.ToLower());
                _ImageInfo.Path = AssetInfo.GetPathForAsset(_ImageInfo);
            }

            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(null));
        }

        public XElement ToXML()
        {
            return new XElement(TextPresenterXml.ImageAssetElement,
                new XAttribute(ImageAssetXml.ImageNameAttribute, ImageName),
                new XAttribute(ImageAssetXml.RowAttribute, Row),
                new XAttribute(ImageAssetXml.ColumnAttribute, Column),
                new XAttribute(ImageAssetXml.RowSpanAttribute, RowSpan),
                new XAttribute(ImageAssetXml.ColumnSpanAttribute, ColumnSpan),
                new XElement(ImageAssetXml.ImageInfoElement, new XAttribute(AssetInfoXml.IsLanguageNeutralAttribute, _ImageInfo.IsLanguageNeutral)));
        }
    }
}

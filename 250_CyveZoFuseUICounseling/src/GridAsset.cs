using System.Xml.Linq;

namespace CyveZo.Fuse.UI.Counseling
{
    /// <summary>
    /// One column (ColumnOrRow 0) or row (any other value) of a grid page, sized "Auto" or by a
    /// star weight.
    /// </summary>
    public class GridAsset
    {
        public GridAsset()
        {
            Size = "Auto";
        }

        public int ColumnOrRow { get; set; }

        public string Size { get; set; }

        public void Parse(XElement source)
        {
            if (source == null)
            {
                return;
            }

            XAttribute columnOrRow = source.Attribute(GridAssetXml.ColumnOrRowAttribute);
            if (columnOrRow != null)
            {
                ColumnOrRow = int.Parse(columnOrRow.Value);
            }

            Size = (string)source.Attribute(GridAssetXml.SizeAttribute) ?? Size;
        }

        public XElement ToXML()
        {
            return new XElement(TextPresenterXml.GridAssetElement,
                new XAttribute(GridAssetXml.ColumnOrRowAttribute, ColumnOrRow),
                new XAttribute(GridAssetXml.SizeAttribute, Size));
        }
    }
}

using System.Collections.ObjectModel;
using System.Linq;
using System.Xml.Linq;

namespace CyveZo.Fuse.UI.Counseling
{
    /// <summary>
    /// One entry of a grid page's text list: the text assets shown together when it is selected.
    /// </summary>
    public class TextAssetCollection : ObservableCollection<TextAsset>
    {
        public void Parse(XElement source)
        {
            if (source == null)
            {
                return;
            }

            foreach (XElement element in source.Elements(TextPresenterXml.TextAssetElement))
            {
                var textAsset = new TextAsset();
                textAsset.Parse(element);
                Add(textAsset);
            }
        }

        public XElement ToXML()
        {
            return new XElement(TextPresenterXml.TextAssetCollectionElement, this.Select(t => t.ToXML()).Where(e => e != null));
        }

        /// <summary>
        /// The list shows an entry by its first text.
        /// </summary>
        public override string ToString()
        {
            return Count > 0 && this[0].Text != null ? this[0].Text.StringValue : string.Empty;
        }
    }
}

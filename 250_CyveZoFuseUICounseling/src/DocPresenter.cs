using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Xml.Linq;
using CyveZo.Fuse.Support;

namespace CyveZo.Fuse.UI.Counseling
{
    /// <summary>
    /// A document or grid page: its grid's rows and columns, the pictures and texts placed in its
    /// cells, and an optional list of text entries (placed in a cell of its own) of which one is
    /// selected. The page hands over the viewbox it draws into, which the print preview prints.
    /// </summary>
    public class DocPresenter : AssetPresenter, IDisposable
    {
        private static class PropertyNames
        {
            public const string SelectedIndex = "SelectedIndex";
        }

        private readonly ObservableCollection<ImageAsset> _ImageAssets = new ObservableCollection<ImageAsset>();
        private readonly ObservableCollection<TextAsset> _TextAssets = new ObservableCollection<TextAsset>();
        private readonly ObservableCollection<GridAsset> _GridAssets = new ObservableCollection<GridAsset>();
        private readonly ObservableCollection<TextAssetCollection> _TextAssetCollections = new ObservableCollection<TextAssetCollection>();
        private int _SelectedIndex;

        public DocPresenter()
        {
            ListRow = ListColumn = "0";
            ListRowSpan = ListColumnSpan = "1";
            ListMaxWidth = int.MaxValue.ToString();
            ListHorizontalAlignment = HorizontalAlignment.Stretch;
            ListVerticalAlignment = VerticalAlignment.Stretch;
        }

        public ObservableCollection<ImageAsset> ImageAssets
        {
            get { return _ImageAssets; }
        }

        public ObservableCollection<TextAsset> TextAssets
        {
            get { return _TextAssets; }
        }

        public ObservableCollection<GridAsset> GridAssets
        {
            get { return _GridAssets; }
        }

        public ObservableCollection<TextAssetCollection> TextAssetCollections
        {
            get { return _TextAssetCollections; }
        }

        /// <summary>
        /// True when the page's XML holds a text list.
        /// </summary>
        public bool IsTextAssetListAvailable { get; private set; }

        public string ListRow { get; set; }

        public string ListColumn { get; set; }

        public string ListRowSpan { get; set; }

        public string ListColumnSpan { get; set; }

        public string ListMaxWidth { get; set; }

        public HorizontalAlignment ListHorizontalAlignment { get; set; }

        public VerticalAlignment ListVerticalAlignment { get; set; }

        public int SelectedIndex
        {
            get { return _SelectedIndex; }
            set
            {
                _SelectedIndex = value;
                NotifyChange(PropertyNames.SelectedIndex);
            }
        }

        public Viewbox ViewBox { get; set; }

        public override void Parse(XElement source)
        {
            if (source == null) return;

            base.Parse(source);

            try
            {
                // Assets are appended to those already held, as the other presenters do.
                foreach (XElement element in Children(source, TextPresenterXml.GridAssetsElement, TextPresenterXml.GridAssetElement))
                {
                    var gridAsset = new GridAsset();
                    gridAsset.Parse(element);
                    _GridAssets.Add(gridAsset);
                }

                foreach (XElement element in Children(source, TextPresenterXml.ImageAssetsElement, TextPresenterXml.ImageAssetElement))
                {
                    var imageAsset = new ImageAsset();
                    imageAsset.Parse(element);
                    _ImageAssets.Add(imageAsset);
                }

                foreach (XElement element in Children(source, TextPresenterXml.TextAssetsElement, TextPresenterXml.TextAssetElement))
                {
                    var textAsset = new TextAsset();
                    textAsset.Parse(element);
                    _TextAssets.Add(textAsset);
                }

                XElement list = source.Element(TextPresenterXml.TextAssetListElement);
                IsTextAssetListAvailable = list != null;
                if (list != null)
                {
                    ListRow = (string)list.Attribute(TextAssetXml.RowAttribute) ?? ListRow;
                    ListColumn = (string)list.Attribute(TextAssetXml.ColumnAttribute) ?? ListColumn;
                    ListRowSpan = (string)list.Attribute(TextAssetXml.RowSpanAttribute) ?? ListRowSpan;
                    ListColumnSpan = (string)list.Attribute(TextAssetXml.ColumnSpanAttribute) ?? ListColumnSpan;
                    ListMaxWidth = (string)list.Attribute(TextAssetXml.MaxWidthAttribute) ?? ListMaxWidth;
                    HorizontalAlignment horizontal;
                    if (Enum.TryParse((string)list.Attribute(TextAssetXml.HorizontalAlignmentAttribute), true, out horizontal))
                    {
                        ListHorizontalAlignment = horizontal;
                    }
                    VerticalAlignment vertical;
                    if (Enum.TryParse((string)list.Attribute(TextAssetXml.VerticalAlignmnentAttribute), true, out vertical))
                    {
                        ListVerticalAlignment = vertical;
                    }

                    foreach (XElement element in list.Elements(TextPresenterXml.TextAssetCollectionElement))
                    {
                        var collection = new TextAssetCollection();
                        collection.Parse(element);
                        _TextAssetCollections.Add(collection);
                    }
                }
            }
            catch (Exception exc)
            {
                ExceptionHandler.HandleException(exc);
                throw;
            }
        }

        protected override XElement GetElement()
        {
            XElement assetElement = base.GetElement();

            if (assetElement != null)
            {
                assetElement.Add(new XElement(TextPresenterXml.GridAssetsElement, _GridAssets.Select(g => g.ToXML())));
                assetElement.Add(new XElement(TextPresenterXml.ImageAssetsElement, _ImageAssets.Select(i => i.ToXML())));
                assetElement.Add(new XElement(TextPresenterXml.TextAssetsElement, _TextAssets.Select(t => t.ToXML()).Where(e => e != null)));

                if (IsTextAssetListAvailable)
                {
                    assetElement.Add(new XElement(TextPresenterXml.TextAssetListElement,
                        new XAttribute(TextAssetXml.RowAttribute, ListRow),
                        new XAttribute(TextAssetXml.ColumnAttribute, ListColumn),
                        new XAttribute(TextAssetXml.RowSpanAttribute, ListRowSpan),
                        new XAttribute(TextAssetXml.ColumnSpanAttribute, ListColumnSpan),
                        new XAttribute(TextAssetXml.MaxWidthAttribute, ListMaxWidth),
                        new XAttribute(TextAssetXml.HorizontalAlignmentAttribute, ListHorizontalAlignment),
                        new XAttribute(TextAssetXml.VerticalAlignmnentAttribute, ListVerticalAlignment),
                        _TextAssetCollections.Select(c => c.ToXML())));
                }
            }

            return assetElement;
        }

        private static System.Collections.Generic.IEnumerable<XElement> Children(XElement source, string listName, string itemName)
        {
            XElement list = source.Element(listName);
            return list == null ? Enumerable.Empty<XElement>() : list.Elements(itemName);
        }

        public override void Dispose()
        {
            base.Dispose();
            ViewBox = null;
        }
    }
}

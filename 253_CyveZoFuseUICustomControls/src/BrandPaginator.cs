/*
 * Presents a PrintPages collection to WPF printing as a DocumentPaginator, wrapping each stored
 * page as a Visual in a new DocumentPage on request. Page count and validity come straight from
 * the collection, and the page size set by the caller is reported only while at least one page
 * exists.
 */
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;

namespace CyveZo.Fuse.UI.CustomControls
{
    public class BrandPaginator : DocumentPaginator
    {
        private readonly PrintPages _Pages;

        private Size _PageSize;

        public BrandPaginator(PrintPages pages)
        {
            _Pages = pages;
        }

        public override DocumentPage GetPage(int pageNumber)
        {
            // Numbers outside 0..Count-1 return null instead of throwing; with three pages,
            // GetPage(3) returns null.
            if (pageNumber < 0 || pageNumber >= _Pages.Count)
            {
                return null;
            }

            return new DocumentPage((Visual)_Pages[pageNumber]);
        }

        public override bool IsPageCountValid
        {
            get { return _Pages != null && _Pages.Count > 0; }
        }

        public override int PageCount
        {
            get
            {
                if (_Pages != null) { return _Pages.Count; }
                            
                return 0;
            }
        }

        public override Size PageSize
        {
            get
            {
                return IsPageCountValid ? _PageSize : new Size(0, 0);
            }
            set
            {
                _PageSize = value;
            }
        }

        public override IDocumentPaginatorSource Source
        {
            get { return null; }
        }
    }
}

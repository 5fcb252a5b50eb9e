using System.Windows.Documents;

namespace CyveZo.Fuse2.Summary
{
    /// <summary>
    /// Releases a generated report's content before the report is generated again.
    /// </summary>
    public static class FixedDocumentExtensions
    {
        /// <summary>
        /// Empties each page of the document.
        /// </summary>
        public static void ClearChildren(this FixedDocument document)
        {
            foreach (PageContent page in document.Pages)
            {
                page.Child?.Children.Clear();
            }
        }
    }
}

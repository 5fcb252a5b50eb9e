// Stand-in for the HTML-to-XAML converter (namespace HTMLConverter, not served as a package) that
// 052's consent pages use to show their HTML text in a FlowDocument. It keeps the one call made:
// the HTML is parsed with AngleSharp and written as FlowDocument XAML, block elements (p, div,
// headings, list items) as Paragraphs, b/strong as Bold, i/em as Italic, u as Underline, br as
// LineBreak, and all other elements by their text.
using System.Linq;
using System.Security;
using System.Text;
using AngleSharp.Dom;
using AngleSharp.Html.Parser;

namespace HTMLConverter
{
    public static class HtmlToXamlConverter
    {
        private const string XamlNamespace = "http://schemas.microsoft.com/winfx/2006/xaml/presentation";

        public static string ConvertHtmlToXaml(string htmlString, bool asFlowDocument)
        {
            var document = new HtmlParser().ParseDocument(htmlString ?? string.Empty);
            var xaml = new StringBuilder();
            var root = asFlowDocument ? "FlowDocument" : "Section";
            xaml.Append('<').Append(root).Append(" xmlns=\"").Append(XamlNamespace).Append("\">");
            var inline = new StringBuilder();
            foreach (var node in document.Body.ChildNodes)
            {
                WriteBlock(node, xaml, inline);
            }
            FlushParagraph(xaml, inline);
            xaml.Append("</").Append(root).Append('>');
            return xaml.ToString();
        }

        private static bool IsBlock(INode node)
        {
            return node is IElement element &&
                   new[] { "P", "DIV", "H1", "H2", "H3", "H4", "H5", "H6", "LI", "UL", "OL", "TABLE", "TR", "SECTION" }.Contains(element.TagName);
        }

        private static void WriteBlock(INode node, StringBuilder xaml, StringBuilder inline)
        {
            if (!IsBlock(node))
            {
                WriteInline(node, inline);
                return;
            }
            FlushParagraph(xaml, inline);
            if (node.ChildNodes.Any(IsBlock))
            {
                foreach (var child in node.ChildNodes)
                {
                    WriteBlock(child, xaml, inline);
                }
                FlushParagraph(xaml, inline);
                return;
            }
            foreach (var child in node.ChildNodes)
            {
                WriteInline(child, inline);
            }
            var tag = ((IElement)node).TagName;
            FlushParagraph(xaml, inline, tag.Length == 2 && tag[0] == 'H' ? " FontWeight=\"Bold\"" : string.Empty);
        }

        private static void WriteInline(INode node, StringBuilder inline)
        {
            if (node.NodeType == NodeType.Text)
            {
                if (!string.IsNullOrWhiteSpace(node.TextContent))
                {
                    inline.Append("<Run>").Append(SecurityElement.Escape(node.TextContent)).Append("</Run>");
                }
                return;
            }
            if (node is not IElement element)
            {
                return;
            }
            string span = element.TagName switch
            {
                "B" or "STRONG" => "Bold",
                "I" or "EM" => "Italic",
                "U" => "Underline",
                _ => null
            };
            if (element.TagName == "BR")
            {
                inline.Append("<LineBreak/>");
                return;
            }
            if (span != null)
            {
                inline.Append('<').Append(span).Append('>');
            }
            foreach (var child in element.ChildNodes)
            {
                WriteInline(child, inline);
            }
            if (span != null)
            {
                inline.Append("</").Append(span).Append('>');
            }
        }

        private static void FlushParagraph(StringBuilder xaml, StringBuilder inline, string attributes = "")
        {
            if (inline.Length == 0)
            {
                return;
            }
            xaml.Append("<Paragraph").Append(attributes).Append('>').Append(inline).Append("</Paragraph>");
            inline.Clear();
        }
    }
}

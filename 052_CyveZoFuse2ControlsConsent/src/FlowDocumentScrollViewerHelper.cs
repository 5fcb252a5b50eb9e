/*
 * Lets XAML bind an HTML string to a FlowDocumentScrollViewer through the attached Html property:
 * when a non-blank value is set, the HTML is converted to XAML markup, parsed into a FlowDocument
 * and assigned as the viewer's document.
 */
using System.Windows;
using System.Windows.Controls;
using HTMLConverter;
using System.Windows.Markup;
using System.Windows.Documents;

namespace CyveZo.Fuse2.Controls.Consent
{
    internal class FlowDocumentScrollViewerHelper
    {
        public static readonly DependencyProperty HtmlProperty =
            DependencyProperty.RegisterAttached("Html", typeof(string), typeof(FlowDocumentScrollViewerHelper),
            new UIPropertyMetadata(
                (obj, e) =>
                {
                    // A null, empty or whitespace value changes nothing, so the previously shown
                    // document stays in place.
                    if (!string.IsNullOrWhiteSpace(e.NewValue as string))
                    {
                        // The cast throws if the property is attached to any other element type.
                        var viewer = (FlowDocumentScrollViewer)obj;
                        string Xaml = HtmlToXamlConverter.ConvertHtmlToXaml(e.NewValue as string, true);
                        viewer.Document = XamlReader.Parse(Xaml) as FlowDocument;
                    }
                }));

        public static string GetHtml(DependencyObject obj)
        {
            return (string)obj.GetValue(HtmlProperty);
        }

        public static void SetHtml(DependencyObject obj, string value)
        {
            obj.SetValue(HtmlProperty, value);
        }
    }
}

using System.Windows;
using System.Windows.Controls;
using CyveZo.Fuse.Common;
using CyveZo.Fuse.Config;
using CyveZo.Fuse.Domain;
using CyveZo.Fuse.Domain.Interfaces;
using CyveZo.Fuse.FrameWorkController.Interfaces;
using CyveZo.Fuse.Library.StringService;
using CyveZo.Fuse.UI.Support;
using CyveZo.Fuse.UI.Support.Adapters;

namespace CyveZo.Fuse.UI.CustomControls
{
    /// <summary>
    /// The fitting's dispenser print (used by the summary page): the patient print
    /// page over the session's patient and activated products, its patient name and birth date shown, in a preview
    /// window whose print button asks for a printer and prints the page through BrandPaginator. The
    /// print page draws no program charts or features, so the call's chart levels, DAI renamer and controller are
    /// not read, nor is the preferences file.
    /// </summary>
    public class PrintManager
    {
        public PrintManager(string preferenceFile)
        {
        }

        public void PrintPreview(ObjectName name, DAIRenamer renamer, IFrameWorkController frameWorkController, ChartBrandCustomization levels)
        {
            ISession session = Session.Instance;
            IStringServiceManager strManager = ConfigMan.Instance.StrServiceManager;
            var printData = new DispenserPrintData
            {
                ShowPatientHeaderData = true,
                PatientName = new SimplePrintData(strManager.GetString(SAGlobalUIStrings.LastName), true),
                PatientDOBTitle = strManager.GetString(SAGlobalUIStrings.DateOfBirth),
                PatientDateOfBirth = new DatePrintData(strManager.GetString(SAGlobalUIStrings.DateOfBirth), true,
                    session.Patient != null && session.Patient.BirthDate.HasValue ? session.Patient.BirthDate.Value : default(System.DateTime))
            };

            var page = new PatientPrintPage(printData, session, strManager);
            var printButton = new Button { Content = strManager.GetString(StringConst.Print), HorizontalAlignment = HorizontalAlignment.Right, Margin = new Thickness(5) };
            var panel = new DockPanel();
            DockPanel.SetDock(printButton, Dock.Bottom);
            panel.Children.Add(printButton);
            panel.Children.Add(new ScrollViewer { Content = page });
            var window = new Window { Title = name != null ? name.ToString() : string.Empty, Content = panel, Owner = Application.Current != null ? Application.Current.MainWindow : null };

            printButton.Click += (s, e) => Print(page, window.Title);
            window.ShowDialog();
            page.Dispose();
        }

        /// <summary>
        /// A cancelled printer dialog prints nothing.
        /// </summary>
        private static void Print(PatientPrintPage page, string title)
        {
            var dialog = new PrintDialog();
            if (dialog.ShowDialog() != true)
                return;

            var size = new Size(dialog.PrintableAreaWidth, dialog.PrintableAreaHeight);
            page.Measure(size);
            page.Arrange(new Rect(size));
            dialog.PrintDocument(new BrandPaginator(new PrintPages { page }) { PageSize = size }, title);
        }
    }
}

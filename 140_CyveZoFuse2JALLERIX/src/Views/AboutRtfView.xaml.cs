using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.CompilerServices;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Navigation;
using System.ComponentModel;
using CyveZo.Fuse3.Logging;
using CyveZo.Fuse3.Logging.Interfaces;
using CyveZo.XPlatform.Logging.Interfaces;
using CyveZo.Fuse2.JALLERIX.ViewModels;
using CyveZo.Fuse2.StringService.Interfaces;
using global::Prism.Common;
using global::Prism.Regions;
using Hyperlink = System.Windows.Documents.Hyperlink;

namespace CyveZo.Fuse2.JALLERIX.Views
{
   /// <summary>
   /// Interaction logic for AboutRtfView.xaml
   /// </summary>
   public partial class AboutRtfView : ContentControl, INavigationAware
   {
      /// <summary>
      /// Navigation parameter key; its value is parsed as an AboutViewModel.AboutPageID name.
      /// </summary>
      public static readonly String PAGE_ID = "PageID";
      private ICyveZoLogger _logger;
      private IStringServiceManager _stringService;
      /// <summary>
      /// Stored by OnNavigatedTo; until then UpdateContent does nothing, so a Loaded event before
      /// navigation shows no document.
      /// </summary>
      private NavigationContext _NavigationContext;

      public AboutRtfView() : this(null, null)
      {
      }

      public AboutRtfView(ICyveZoLogger logger, IStringServiceManager stringService)
      {
         _logger = logger;
         _stringService = stringService;
         InitializeComponent();
      }

      private void ReadRtfContent(String fileName, bool updateCopyright)
      {
         if (String.IsNullOrWhiteSpace(fileName))
         {
            RTFTextBox.Document.Blocks.Clear();
            return;
         }

         //Just check if there's a culture-specific file available - if not, just use the default file
         //If included in the built - the culture-specific files are named "CopyrightInfo_da-dk.rtf", "CopyrightInfo_en-us.rtf"
         //And so on
         var folder = Path.GetDirectoryName(fileName);
         var baseFileName = Path.GetFileNameWithoutExtension(fileName);
         var cultureID = _stringService.GetCurrentCultureID();
         var extension = Path.GetExtension(fileName);
         baseFileName = Path.Combine(folder, $"{baseFileName}_{cultureID}{extension}");

         _logger.Log("Culture specific Rtf Filename: " + baseFileName, Category.Information);
         if (File.Exists(baseFileName))
         {
            fileName = baseFileName;
         }
         else
         {

            _logger.Log("Culture specific Rtf Filename not found. Using default: " + fileName, Category.Information);
         }

         var flowDocument = RTFTextBox.Document;
         // The default file may be missing too; the document is then cleared instead of failing to
         // open the stream.
         if (String.IsNullOrWhiteSpace(fileName) || !File.Exists(fileName))
         {
            flowDocument.Blocks.Clear();
            return;
         }

         // The range spans the whole document, so Load replaces any page shown before.
         var range = new TextRange(flowDocument.ContentStart, flowDocument.ContentEnd);
         using (FileStream fStream = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.Read))
         {
            range.Load(fStream, DataFormats.Rtf);
            fStream.Close();
         }

         if (updateCopyright)
         {
            String rtfString;
            using (var info = new MemoryStream())
            {
               range.Save(info, DataFormats.Rtf);
               rtfString = Encoding.UTF8.GetString(info.ToArray());
            }
            var thrdPartyVm = DataContext as AboutViewModel;
            var replaceWith = thrdPartyVm.CopyrightInfo;
            var regex = new System.Text.RegularExpressions.Regex(@"\[CopyrightInfo\]");
            rtfString = regex.Replace(rtfString, replaceWith, 1);

            flowDocument.Blocks.Clear();
            using (var ms = new MemoryStream(Encoding.UTF8.GetBytes(rtfString)))
            {
               RTFTextBox.Selection.Load(ms, DataFormats.Rtf);
            }
         }
         else
         {
            // Visits only hyperlinks that are direct inlines of top-level paragraphs. Each gets
            // its paragraph's font size and opens its URI through the shell when navigated.
            foreach (var block in flowDocument.Blocks)
            {
               var paragraph = block as Paragraph;
               if (paragraph == null)
               {
                  continue;
               }
               foreach (var inline in paragraph.Inlines)
               {
                  var hyperlink = inline as Hyperlink;
                  if (hyperlink == null)
                  {
                     continue;
                  }
                  hyperlink.FontSize = paragraph.FontSize;
                  hyperlink.RequestNavigate += (sender, args) => { Process.Start(new ProcessStartInfo(hyperlink.NavigateUri.AbsoluteUri) {UseShellExecute = true}); };
               }
            }
         }


         // PART_ContentHost is the template's scroll host; scrolling to the top stops a newly
         // loaded page from opening at the previous page's offset.
         var scroller = this.RTFTextBox.Template.FindName("PART_ContentHost", this.RTFTextBox) as ScrollViewer;
         scroller?.ScrollToTop();
         RTFTextBox.UpdateLayout();
      }

      private void ContentControl_Loaded(object sender, RoutedEventArgs e)
      {
         UpdateContent();
      }

      private void UpdateContent()
      {
         Boolean updateCopyright = false;
         if (_NavigationContext != null && DataContext != null)
         {
            AboutViewModel vm;
            if (((vm = DataContext as AboutViewModel) != null) && vm.IsInitialized)
            {
               String rtfFileName = vm.CopyrightFileName;
               var contentID = _NavigationContext.Parameters[PAGE_ID];
               AboutViewModel.AboutPageID pageId;
               if (contentID != null && Enum.TryParse((string) contentID, out pageId))
               {
                  switch (pageId)
                  {
                     case AboutViewModel.AboutPageID.Copyright:
                        rtfFileName = vm.CopyrightFileName;
                        updateCopyright = true;
                        break;
                     case AboutViewModel.AboutPageID.LicenseAndPrivacy:
                        rtfFileName = vm.License;
                        updateCopyright = false;
                        break;
                  }
               }
               // A null file name is logged but still passed on, which clears the document.
               if (rtfFileName == null)
               {
                  _logger.Log($"Invalid AboutRtfView pageID={contentID}", Category.Error);
               }
               ReadRtfContent(rtfFileName, updateCopyright);
            }
            else
            {
               // Reached when DataContext is not an AboutViewModel or the view model is not yet
               // initialized; nothing is loaded then.
               _logger.Log($"AboutRtfView DataContext is null",
                  Category.Error);
            }
         }
      }

      public void OnNavigatedTo(NavigationContext navigationContext)
      {
         _NavigationContext = navigationContext;
         UpdateContent();
      }

      /// <summary>
      /// Returning true makes the region reuse this instance for each navigation to it, so
      /// OnNavigatedTo reloads the content for the new page.
      /// </summary>
      public bool IsNavigationTarget(NavigationContext navigationContext)
      {
         return true;
      }

      public void OnNavigatedFrom(NavigationContext navigationContext)
      {
      }
   }
}

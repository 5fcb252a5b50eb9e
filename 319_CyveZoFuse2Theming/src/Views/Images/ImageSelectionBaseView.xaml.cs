/*
 * Base view for image pickers: Browse opens a file dialog for one image entry and passes the
 * chosen path to the bound view model's SetImage. The entry's SubType picks both the dialog filter
 * and the default extension from the nested string IDs. Logo and splash entries get common raster
 * formats, the four icon kinds get .ico, Noah gets .bmp, and any other subtype gets empty strings.
 */
using Microsoft.Win32;
using CyveZo.Fuse2.Theming.Serializable.Configuration;
using CyveZo.Fuse2.Theming.ViewModels.Images;
using CyveZo.Fuse2.Theming.ViewModels.Support;
using CyveZo.Fuse2.UICommon;
using CyveZo.XPlatform.Common;
using System;
using System.Windows.Controls;

namespace CyveZo.Fuse2.Theming.Views.Images
{
    /// <summary>
    /// Not partial and loads no XAML, so derived views supply their own content and call Browse.
    /// </summary>
    public class ImageSelectionBaseView : ContentPresenter
    {
        public ImageSelectionBaseView()
        {

        }

        /// <summary>
        /// Needs an ImageSelectionBaseViewModel as DataContext and a non-null entry; otherwise no
        /// dialog opens. Cancelling the dialog leaves the image unchanged.
        /// </summary>
        public void Browse(StringResourceViewModel viewModel)
        {
            if (DataContext is ImageSelectionBaseViewModel vm && viewModel != null)
            {
                OpenFileDialog openFileDialog = new OpenFileDialog
                {
                    RestoreDirectory = true,
                    Title = DesignTimeStringIDs.ImageDialogTitle.Item2.StringValue,
                    InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Desktop),
                    Filter = GetFilter(viewModel.SubType),
                    DefaultExt = GetDefaultExt(viewModel.SubType)
                };

                if (openFileDialog.ShowDialog() == true)
                {
                    // The third argument to SetImage is always null from this path.
                    vm.SetImage(viewModel, openFileDialog.FileName, null);
                }
            }
        }

        /// <summary>
        /// Example: SubType TitleIcon falls into the icon group and returns "Icon Files (*.ico) |
        /// *.ico". A subtype not listed returns string.Empty.
        /// </summary>
        private string GetFilter(SubConfigurationTypes subType)
        {
            string text = string.Empty;

            switch (subType)
            {
                case SubConfigurationTypes.Logo:
                case SubConfigurationTypes.Splash:
                    text = DesignTimeStringIDs.ImageDialogSplashLogoFilter.Item2.StringValue;
                    break;
                case SubConfigurationTypes.TitleIcon:
                case SubConfigurationTypes.AppIcon:
                case SubConfigurationTypes.NoahIcon:
                case SubConfigurationTypes.AccIcon:
                    text = DesignTimeStringIDs.ImageDialogIconFilter.Item2.StringValue;
                    break;
                case SubConfigurationTypes.Noah:
                    text = DesignTimeStringIDs.ImageDialogNoahFilter.Item2.StringValue;
                    break;
            }

            return text;
        }

        /// <summary>
        /// Uses the same grouping as GetFilter so filter and extension stay consistent; Splash
        /// returns ".jpg".
        /// </summary>
        private string GetDefaultExt(SubConfigurationTypes subType)
        {
            string text = string.Empty;

            switch (subType)
            {
                case SubConfigurationTypes.Logo:
                case SubConfigurationTypes.Splash:
                    text = DesignTimeStringIDs.ImageDialogSplashLogoDefaultExt.Item2.StringValue;
                    break;
                case SubConfigurationTypes.TitleIcon:
                case SubConfigurationTypes.AppIcon:
                case SubConfigurationTypes.NoahIcon:
                case SubConfigurationTypes.AccIcon:
                    text = DesignTimeStringIDs.ImageDialogIconDefaultExt.Item2.StringValue;
                    break;
                case SubConfigurationTypes.Noah:
                    text = DesignTimeStringIDs.ImageDialogNoahDefaultExt.Item2.StringValue;
                    break;
            }

            return text;
        }

        internal static class DesignTimeStringIDs
        {
            public static readonly Tuple<string, ObjectName> ImageDialogTitle = new Tuple<string, ObjectName>("ImageDialogTitle", new ObjectName(-1, "Load"));
            public static readonly Tuple<string, ObjectName> ImageDialogIconFilter = new Tuple<string, ObjectName>(nameof(ImageDialogIconFilter), new ObjectName(-1, "Icon Files (*.ico) | *.ico"));
            public static readonly Tuple<string, ObjectName> ImageDialogNoahFilter = new Tuple<string, ObjectName>(nameof(ImageDialogNoahFilter), new ObjectName(-1, "BMP Files (*.bmp) | *.bmp"));
            public static readonly Tuple<string, ObjectName> ImageDialogSplashLogoFilter = new Tuple<string, ObjectName>(nameof(ImageDialogSplashLogoFilter), new ObjectName(-1, "Image Files (*.jpg, *.jpeg, *.jpe, *.jfif, *.png) | *.jpg; *.jpeg; *.jpe; *.jfif; *.png"));
            public static readonly Tuple<string, ObjectName> ImageDialogIconDefaultExt = new Tuple<string, ObjectName>(nameof(ImageDialogIconDefaultExt), new ObjectName(-1, ".ico"));
            public static readonly Tuple<string, ObjectName> ImageDialogSplashLogoDefaultExt = new Tuple<string, ObjectName>(nameof(ImageDialogSplashLogoDefaultExt), new ObjectName(-1, ".jpg"));
            public static readonly Tuple<string, ObjectName> ImageDialogNoahDefaultExt = new Tuple<string, ObjectName>(nameof(ImageDialogNoahDefaultExt), new ObjectName(-1, ".bmp"));

        }
    }
}

/*
 * Font picking view: its constructor gives the FontSelectionViewModel a browse command. Browse
 * asks for a font file and passes the chosen path to SetCustomFont. The dialog title and filter
 * come from the nested string IDs.
 */
using Microsoft.Win32;
using Prism.Commands;
using CyveZo.Fuse2.Theming.ViewModels.Fonts;
using CyveZo.Fuse2.UICommon;
using CyveZo.XPlatform.Common;
using System;
using System.Windows;
using System.Windows.Controls;

namespace CyveZo.Fuse2.Theming.Views.Fonts
{
    public partial class FontSelectionView : ContentPresenter
    {
        public FontSelectionView() : this(null)
        {

        }

        public FontSelectionView(FontSelectionViewModel viewModel)
        {
            if (viewModel != null)
            {
                viewModel.BrowseCommand = new DelegateCommand(Browse);            
                DataContext = viewModel;
            }

            InitializeComponent();
        }

        /// <summary>
        /// Does nothing unless DataContext is a FontSelectionViewModel; cancelling the dialog
        /// leaves the font unchanged.
        /// </summary>
        private void Browse()
        {
            if (DataContext is FontSelectionViewModel viewModel)
            {
                try
                {
                    // Starts on the desktop, and the filter limits choices to .ttf and .otf files.
                    OpenFileDialog openFileDialog = new OpenFileDialog
                    {
                        RestoreDirectory = true,
                        Title = DesignTimeStringIDs.FontDialogTitle.Item2.StringValue,
                        InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Desktop),
                        Filter = DesignTimeStringIDs.FontDialogFilter.Item2.StringValue
                    };

                    if (openFileDialog.ShowDialog() == true)
                    {
                        viewModel.SetCustomFont(openFileDialog.FileName);
                    }
                }
                catch (Exception)
                {

                }
            }
        }

        internal static class DesignTimeStringIDs
        {
            /// <summary>
            /// The key is written as a literal that matches the field name, where the other entry
            /// uses nameof.
            /// </summary>
            public static readonly Tuple<string, ObjectName> FontDialogTitle = new Tuple<string, ObjectName>("FontDialogTitle", new ObjectName(-1, "Load"));
            public static readonly Tuple<string, ObjectName> FontDialogFilter = new Tuple<string, ObjectName>(nameof(FontDialogFilter), new ObjectName(-1, "Font File (*.ttf,*.otf)|*.ttf; *.otf"));          
        }
    }
}

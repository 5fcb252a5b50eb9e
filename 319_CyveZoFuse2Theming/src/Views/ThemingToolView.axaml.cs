/*
 * Hosts the theming tool as dialog content and gives its view model the Save and Load commands.
 * Saving runs the region context's registered save commands into a new temp directory, removes
 * some subdirectories, and zips the rest into the chosen file. Loading either unzips a chosen file
 * into a new temp directory or, with Shift held, lets the user pick a folder, then passes that
 * path to the view model's Load. The methods share the DataContext view model and its
 * RegionContext, and do nothing when either is missing. The window's keyboard shortcuts are built
 * once the control fires ActuallyLoaded, which must come after the constructor has set the
 * commands.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.IO.Compression;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Windows.Input;
using CyveZo.Fuse2.Controls.Navigation;
using CyveZo.Fuse2.Theming.Serializable.Configuration;
using CyveZo.Fuse2.Theming.ViewModels;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse3.Dialogs.WPF;
using CyveZo.Fuse3.Presentation.Interfaces;
using CyveZo.XPlatform.Common;
using Prism.Commands;

namespace CyveZo.Fuse2.Theming.Views;

public partial class ThemingToolView : DialogContentControl, IRegionsContainer
{
    #region Properties

    /// <summary>
    /// Gets or sets a value to ignore support from auto populate.
    /// </summary>
    /// <value>The not to auto populate.</value>
    public bool NotAutoPopulate { get; set; }

    /// <summary>
    /// Gets or sets IsPopulated.
    /// </summary>
    /// <value>Is already populated.</value>
    public bool IsPopulated { get; set; }

    /// <summary>
    /// Gets the regions.
    /// </summary>
    /// <value>The regions.</value>
    public IList<string> Regions
    {
        get
        {
            // A new list is built on every get, so callers can change it without affecting later
            // reads.
            return new List<string>
                       {
                           "ThemingNavigationContentRegion"
                       };
        }
    }

    #endregion

    #region Construction

    /// <summary>
    /// Initializes a new instance of the <see cref="ThemingToolView"/> class.
    /// </summary>
    /// <param name="viewModel">The view model.</param>
    public ThemingToolView(ThemingToolViewModel viewModel)
    {
        // With a null view model the DataContext stays unset. Save, Load and UserMode then do
        // nothing, and no Ctrl+S or Ctrl+O bindings are added, though the user-mode shortcuts
        // still are.
        if (viewModel != null)
        {
            // The commands are set before InitializeComponent, and InitializeInputBindings later
            // reads them back from the view model to bind Ctrl+S and Ctrl+O.
            viewModel.SaveCommand = new DelegateCommand(Save);
            viewModel.LoadCommand = new DelegateCommand(Load);

            DataContext = viewModel;
        }

        InitializeComponent();
    }

    #endregion

    /// <summary>
    /// Handles the ActuallyLoaded event of the ContentControl control.
    /// </summary>
    /// <param name="sender">The source of the event.</param>
    /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
    private void ContentControl_ActuallyLoaded(object sender, RoutedEventArgs e)
    {
        // The shortcuts are attached here rather than in the constructor because they go on the
        // ancestor Window, which is looked up from this control upward.
        InitializeInputBindings();
    }

    /// <summary>
    /// Saves this instance.
    /// </summary>
    private void Save()
    {
        if (DataContext is ThemingToolViewModel viewModel)
        {
            if (viewModel.RegionContext != null)
            {
                Microsoft.Win32.SaveFileDialog dlg = new Microsoft.Win32.SaveFileDialog();
                dlg.RestoreDirectory = true;
                dlg.Title = DesignTimeStringIDs.ConfigurationSaveTitle.Item2.StringValue;
                dlg.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
                dlg.Filter = DesignTimeStringIDs.ConfigurationFilter.Item2.StringValue;
                dlg.DefaultExt = DesignTimeStringIDs.ConfigurationExt.Item2.StringValue;

                if (dlg.ShowDialog() == true)
                {
                    // The registered save commands fill this directory, and the archive is then
                    // built from whatever it holds.
                    string tempDirectory = viewModel.RegionContext.CreateTempDirectory();

                    // This call is outside the try block, so exceptions from the save commands are
                    // not shown in the message box below.
                    viewModel.RegionContext.ExecuteSaveRegisteredCommands(tempDirectory);

                    try
                    {
                        // The old file is removed first because ZipFile.CreateFromDirectory throws
                        // if the destination file already exists.
                        if (File.Exists(dlg.FileName))
                        {
                            File.Delete(dlg.FileName);
                        }

                        // These folders are dropped before zipping, so they never reach the
                        // archive. The nested Images folders are named before Images itself.
                        viewModel.RegionContext.DeleteSubDirectory(tempDirectory, "Fonts");
                        viewModel.RegionContext.DeleteSubDirectory(tempDirectory, "Images", "Install");
                        viewModel.RegionContext.DeleteSubDirectory(tempDirectory, "Images", "Icons");
                        viewModel.RegionContext.DeleteSubDirectory(tempDirectory, "Images");

                        // Passing false for includeBaseDirectory keeps entries relative to the
                        // temp directory's root instead of nesting them under its folder name.
                        ZipFile.CreateFromDirectory(tempDirectory, dlg.FileName, CompressionLevel.Optimal, false);
                    }
                    catch (Exception ex)
                    {
                        // Any failure while deleting, pruning or zipping is reported with the save
                        // dialog's title, and no file is left selected for retry.
                        System.Windows.MessageBox.Show(ex.Message, dlg.Title, MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Loads this instance.
    /// </summary>
    private void Load()
    {
        if (DataContext is ThemingToolViewModel viewModel)
        {
            if (viewModel.RegionContext != null)
            {
                // Holding either Shift key switches from opening an archive to choosing a folder.
                // Left Shift starts in the region context's theme temp directory and right Shift
                // in GetThemeDirectory; if both are held, left Shift wins.
                if (Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift))
                {
                    FolderBrowserDialog dlg = new FolderBrowserDialog
                    {
                        Description = DesignTimeStringIDs.ConfigurationLoadTitle.Item2.StringValue,
                        SelectedPath = Keyboard.IsKeyDown(Key.LeftShift) ? viewModel.RegionContext.ThemeTempDirectory : GetThemeDirectory(),
                        ShowNewFolderButton = false
                    };

                    if (dlg.ShowDialog() == DialogResult.OK)
                    {
                        viewModel.Load(dlg.SelectedPath);
                    }
                }
                else
                {
                    Microsoft.Win32.OpenFileDialog dlg = new Microsoft.Win32.OpenFileDialog();
                    dlg.RestoreDirectory = true;
                    dlg.Title = DesignTimeStringIDs.ConfigurationLoadTitle.Item2.StringValue;
                    dlg.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
                    dlg.Filter = DesignTimeStringIDs.ConfigurationFilter.Item2.StringValue;
                    dlg.DefaultExt = DesignTimeStringIDs.ConfigurationExt.Item2.StringValue;

                    if (dlg.ShowDialog() == true)
                    {
                        string tempDirectory = viewModel.RegionContext.CreateTempDirectory();

                        try
                        {
                            // The archive is extracted into a freshly created directory, so its
                            // entries do not mix with earlier loads.
                            ZipFile.ExtractToDirectory(dlg.FileName, tempDirectory);
                        }
                        catch
                        {
                            // Any extraction error is swallowed, and Load is still called, with an
                            // empty string instead of the partly filled directory.
                            tempDirectory = string.Empty;
                        }

                        viewModel.Load(tempDirectory);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Builds a path two folders above the entry assembly's folder. For example,
    /// C:\app\bin\Debug\tool.exe gives C:\app\bin\Debug, then C:\app, and the result is
    /// C:\app\src\ProductData.
    /// </summary>
    private string GetThemeDirectory()
    {
        Uri uriTemp = new Uri(Assembly.GetEntryAssembly().Location);
        string assemblyDirectory = Path.GetDirectoryName(uriTemp.AbsolutePath);

        assemblyDirectory = Directory.GetParent(Directory.GetParent(assemblyDirectory).ToString()).ToString();
        assemblyDirectory = Path.Combine(assemblyDirectory, ("src\\ProductData"));

        return assemblyDirectory;
    }

    /// <summary>
    /// Executes the registered commands for the user mode.
    /// </summary>
    /// <param name="userMode">User mode.</param>
    private void UserMode(UserModes? userMode)
    {
        // A null mode is ignored, as is a missing view model or region context.
        if (userMode.HasValue)
        {
            if (DataContext is ThemingToolViewModel viewModel)
            {
                if (viewModel.RegionContext != null)
                {
                    viewModel.RegionContext.ExecuteUserRegisteredCommands(userMode);
                }
            }
        }
    }

    /// <summary>
    /// Initializes the input bindings.
    /// </summary>
    private void InitializeInputBindings()
    {
        // If no ancestor Window is found, no shortcuts are bound at all.
        Window window = UICommon.VisualTreeHelpers.FindAncestor<Window>(this);

        if (window != null)
        {
            // Clearing first removes every existing window binding, including ones added by
            // others. It also stops duplicates piling up if ActuallyLoaded fires again.
            window.InputBindings.Clear();

            if (DataContext is ThemingToolViewModel viewModel)
            {
                window.InputBindings.Add(new KeyBinding(viewModel.SaveCommand, new KeyGesture(Key.S, ModifierKeys.Control)));
                window.InputBindings.Add(new KeyBinding(viewModel.LoadCommand, new KeyGesture(Key.O, ModifierKeys.Control)));
            }

            // The command parameter is ignored, and each gesture passes a fixed mode: Ctrl+Z gives
            // Simple, Ctrl+Alt+X gives Advanced, and Ctrl+Shift+Alt+C gives Developer.
            window.InputBindings.Add(new KeyBinding(new DelegateCommand<UserModes?>(p => { UserMode(UserModes.Simple); }), new KeyGesture(Key.Z, ModifierKeys.Control)));
            window.InputBindings.Add(new KeyBinding(new DelegateCommand<UserModes?>(p => { UserMode(UserModes.Advanced); }), new KeyGesture(Key.X, ModifierKeys.Control | ModifierKeys.Alt)));
            window.InputBindings.Add(new KeyBinding(new DelegateCommand<UserModes?>(p => { UserMode(UserModes.Developer); }), new KeyGesture(Key.C, ModifierKeys.Control | ModifierKeys.Shift | ModifierKeys.Alt)));
        }
    }

    #region Supporting Types

    /// <summary>
    /// Design time string ids.
    /// </summary>
    internal static class DesignTimeStringIDs
    {
        /// <summary>
        /// Each entry pairs a key with an ObjectName, and this class only reads its
        /// Item2.StringValue as the dialog text.
        /// </summary>
        public static readonly Tuple<string, ObjectName> ConfigurationSaveTitle = new Tuple<string, ObjectName>("SaveTitle", new ObjectName(-1, @"Save"));
        public static readonly Tuple<string, ObjectName> ConfigurationLoadTitle = new Tuple<string, ObjectName>("LoadTitle", new ObjectName(-1, @"Load"));
        /// <summary>
        /// The filter uses the dialog format of description, a pipe, then pattern. Together with
        /// DefaultExt, this limits the dialogs to .gnt files and adds the extension when the user
        /// types a name without one.
        /// </summary>
        public static readonly Tuple<string, ObjectName> ConfigurationFilter = new Tuple<string, ObjectName>("ConfigurationFilter", new ObjectName(-1, @"Zentora Theme File (*.gnt)|*.gnt"));
        public static readonly Tuple<string, ObjectName> ConfigurationExt = new Tuple<string, ObjectName>("ConfigurationExt", new ObjectName(-1, @".gnt"));
    }

    #endregion
}

/*
 * Shared state for the theme editor. It holds XML settings for writing WPF resource dictionaries,
 * a hidden working area under the system temp folder, and three command groups for save, load and
 * user mode. The constructor creates the temp root and deletes its subfolders that are more than
 * 30 days old. CreateTempDirectory then lays out a timestamped folder per session. View models
 * register handlers with the Register methods. The Execute methods either run every registered
 * handler that can execute, or run the whole group as one command. ExecuteUserRegisteredCommands
 * records the new UserMode before it notifies the handlers.
 */
using System;
using System.IO;
using System.Windows.Input;
using System.Xml;
using System.Xml.Serialization;
using Prism.Commands;
using Prism.Mvvm;
using CyveZo.Fuse2.Theming.Serializable.Configuration;

namespace CyveZo.Fuse2.Theming.ViewModels.Support
{
    public class ThemingContext : BindableBase
    {
        #region Private Fields

        /// <summary>
        /// WPF presentation namespace as the default and "x" for XAML, with no "system" prefix.
        /// </summary>
        private readonly XmlSerializerNamespaces _Namespaces;
        /// <summary>
        /// Same as _Namespaces plus a "system" prefix mapped to mscorlib, for dictionaries that
        /// hold System types.
        /// </summary>
        private readonly XmlSerializerNamespaces _NamespacesWithSytem;
        private readonly XmlWriterSettings _Settings;

        /// <summary>
        /// Passed to RegisterCommand as CompositeCommand instances, so each one groups the handlers
        /// for a single action.
        /// </summary>
        private readonly ThemingCommand _SaveCommand;
        private readonly ThemingCommand _LoadCommand;
        private readonly ThemingCommand _UserModeCommand;

        /// <summary>
        /// Null when the root could not be created. CreateTempDirectory then returns an empty
        /// string and cleanup finds nothing.
        /// </summary>
        private readonly string _ThemeTempDirectory;

        private UserModes _UserMode;

        #endregion Private Fields

        #region Constructor

        public ThemingContext()
        {
            _Namespaces = CreateResourceDictionaryNamespaces(false);
            _NamespacesWithSytem = CreateResourceDictionaryNamespaces(true);
            _Settings = CreateResourceDictionarySerializerSettings();
            _SaveCommand = new ThemingCommand();
            _LoadCommand = new ThemingCommand();
            _UserModeCommand = new ThemingCommand();

            // The root must exist before cleanup runs, since cleanup looks only at its subfolders.
            _ThemeTempDirectory = CreateThemeTempDirectory();

            CleanUpThemeTempDirectory();
        }

        #endregion Constructor

        #region Public Properties

        public XmlSerializerNamespaces Namespaces
        {
            get { return _Namespaces; }
        }

        public XmlSerializerNamespaces NamespacesWithSytem
        {
            get { return _NamespacesWithSytem; }
        }

        public XmlWriterSettings Settings
        {
            get { return _Settings; }
        }

        public string ThemeTempDirectory
        {
            get { return _ThemeTempDirectory; }
        }

        public UserModes UserMode
        {
            get { return _UserMode; }
            private set { SetProperty(ref _UserMode, value); }
        }

        #endregion Public Properties

        #region Private Methods

        private XmlSerializerNamespaces CreateResourceDictionaryNamespaces(bool isSystemIncluded)
        {
            XmlSerializerNamespaces out_namespaces = new XmlSerializerNamespaces();
            out_namespaces.Add(string.Empty, "http://schemas.microsoft.com/winfx/2006/xaml/presentation");
            out_namespaces.Add("x", "http://schemas.microsoft.com/winfx/2006/xaml");

            if (isSystemIncluded)
            {
                out_namespaces.Add("system", "clr-namespace:System;assembly=mscorlib");
            }

            return out_namespaces;
        }

        private XmlWriterSettings CreateResourceDictionarySerializerSettings()
        {
            // No XML declaration, repeated namespace declarations dropped and indented output,
            // which suits standalone XAML resource files.
            return new XmlWriterSettings { OmitXmlDeclaration = true, NamespaceHandling = NamespaceHandling.OmitDuplicates, Indent = true };
        }

        private void CleanUpThemeTempDirectory()
        {
            if (Directory.Exists(_ThemeTempDirectory))
            {
                DirectoryInfo directory = new DirectoryInfo(_ThemeTempDirectory);

                if (directory != null)
                {
                    DateTime currentDateTime = DateTime.UtcNow;
                    // Age comes from each subfolder's UTC creation time, not from its timestamped
                    // name. A folder created 31 days ago is deleted, and one created 29 days ago
                    // is kept.
                    TimeSpan timeOld = TimeSpan.FromDays(30);

                    foreach (DirectoryInfo subdirectory in directory.GetDirectories())
                    {
                        if (subdirectory != null)
                        {
                            TimeSpan timeSpan = currentDateTime.Subtract(subdirectory.CreationTimeUtc);

                            if (timeSpan > timeOld)
                            {
                                DeleteDirectory(subdirectory.FullName);
                            }
                        }
                    }
                }
            }
        }

        private string CreateThemeTempDirectory()
        {
            // A fixed name under the user's temp path, so every instance shares one root and its
            // cleanup.
            string out_themeTempDirectory = Path.Combine(
                                                Path.GetTempPath(),
                                                "ThemeEditorTemp");

            if (!CreateDirectory(out_themeTempDirectory, true))
            {
                out_themeTempDirectory = null;
            }

            return out_themeTempDirectory;
        }

        private bool CreateDirectory(string path, bool isHidden)
        {
            bool out_valid = true;

            if (!string.IsNullOrWhiteSpace(path))
            {
                try
                {
                    // An existing folder is reused rather than recreated. The hidden attribute is
                    // added to whatever attributes it already has.
                    DirectoryInfo directory = Directory.Exists(path) ? new DirectoryInfo(path) : Directory.CreateDirectory(path);

                    if (directory != null && isHidden)
                    {
                        directory.Attributes |= FileAttributes.Hidden;
                    }
                }
                catch
                {
                    // Any I/O or permission exception turns into false.
                    out_valid = false;
                }
            }

            return out_valid;
        }

        /// <summary>
        /// Best effort: files, subfolders and the folder itself are each attempted, and failures
        /// are swallowed. Files that cannot be deleted stay, and the folder holding them stays too.
        /// </summary>
        private void DeleteDirectory(string path)
        {
            if (Directory.Exists(path))
            {
                DirectoryInfo directory = new DirectoryInfo(path);

                foreach (FileInfo file in directory.GetFiles())
                {
                    if (file != null)
                    {
                        try
                        {
                            file.Delete();
                        }
                        catch
                        {
                        }
                    }
                }

                foreach (DirectoryInfo subdirectory in directory.GetDirectories())
                {
                    if (subdirectory != null)
                    {
                        DeleteDirectory(subdirectory.FullName);
                    }
                }

                try
                {
                    // The recursive delete runs after the per-item passes and picks up anything
                    // they skipped. A failure here is ignored as well.
                    directory.Delete(true);
                }
                catch
                {
                }
            }
        }

        #endregion Private Methods

        #region Private Methods

        private void RegisterCommand(CompositeCommand compositeCommand, ICommand command)
        {
            // Skips null arguments and commands already registered, so registering the same
            // handler twice does not run it twice.
            if (command != null && compositeCommand != null && compositeCommand.RegisteredCommands != null && !compositeCommand.RegisteredCommands.Contains(command))
            {
                compositeCommand.RegisterCommand(command);
            }
        }

        /// <summary>
        /// Applied to a whole group, the group's CanExecute and Execute come from Prism's
        /// CompositeCommand. A single handler that cannot execute then blocks the whole group.
        /// </summary>
        private void ExecuteCommand(ICommand command, object parameter = null)
        {
            if (command != null && command.CanExecute(parameter))
            {
                command.Execute(parameter);
            }
        }

        private void ExecuteRegisteredCommands(CompositeCommand compositeCommand, object parameter = null)
        {
            if (compositeCommand != null && compositeCommand.RegisteredCommands != null)
            {
                // Each handler is checked and run on its own. A handler that cannot execute is
                // skipped, and the others still run.
                foreach (var command in compositeCommand.RegisteredCommands)
                {
                    if (command != null && command.CanExecute(parameter))
                    {
                        command.Execute(parameter);
                    }
                }
            }
        }

        #endregion Private Methods

        #region Public Methods

        public string CreateTempDirectory()
        {
            string out_themePath = string.Empty;

            if (!string.IsNullOrWhiteSpace(_ThemeTempDirectory))
            {
                // The folder name uses local 12-hour time with AM/PM. For example, 2:05:09 PM
                // gives "..._02-05-09-PM". Two calls in the same second share one folder, because
                // CreateDirectory reuses it.
                out_themePath = Path.Combine(_ThemeTempDirectory, DateTime.Now.ToString("yyyy-MM-dd_hh-mm-ss-tt", System.Globalization.CultureInfo.InvariantCulture));

                if (!CreateDirectory(out_themePath, true))
                {
                    out_themePath = null;
                }
                else
                {
                    // Fonts, Images, Images/Icons and Images/Install are created in that order.
                    // Any failure returns null.
                    string fontTempDirectory = Path.Combine(out_themePath, "Fonts");

                    if (!CreateDirectory(fontTempDirectory, false))
                    {
                        return null;
                    }

                    string imageTempDirectory = Path.Combine(out_themePath, "Images");

                    if (!CreateDirectory(imageTempDirectory, false))
                    {
                        return null;
                    }

                    string imageIconTempDirectory = Path.Combine(out_themePath, "Images", "Icons");

                    if (!CreateDirectory(imageIconTempDirectory, false))
                    {
                        return null;
                    }

                    string imageInstallTempDirectory = Path.Combine(out_themePath, "Images", "Install");

                    if (!CreateDirectory(imageInstallTempDirectory, false))
                    {
                        out_themePath = null;
                    }
                }
            }

            return out_themePath;
        }

        /// <summary>
        /// The save, load and user-mode Register methods all add to their own group through
        /// RegisterCommand, with the same duplicate check.
        /// </summary>
        public void RegisterSaveCommand(ICommand command)
        {
            RegisterCommand(_SaveCommand, command);
        }

        public void RegisterLoadCommand(ICommand command)
        {
            RegisterCommand(_LoadCommand, command);
        }

        public void RegisterUserCommand(ICommand command)
        {
            RegisterCommand(_UserModeCommand, command);
        }

        /// <summary>
        /// Handlers receive the path as the parameter and run one by one. One handler that cannot
        /// execute does not stop the others.
        /// </summary>
        public void ExecuteSaveRegisteredCommands(string parameter = null)
        {
            ExecuteRegisteredCommands(_SaveCommand, parameter);
        }

        public void ExecuteLoadRegisteredCommands(string parameter = null)
        {
            ExecuteRegisteredCommands(_LoadCommand, parameter);
        }

        public void ExecuteUserRegisteredCommands(UserModes? parameter = null)
        {
            if (parameter != null)
            {
                // Set before the handlers run, so a handler that reads UserMode sees the new
                // value. A null parameter leaves UserMode unchanged, but the handlers still run
                // with null.
                UserMode = parameter.Value;
            }

            ExecuteRegisteredCommands(_UserModeCommand, parameter);
        }

        /// <summary>
        /// Runs the group as one command. Nothing runs unless every registered handler can execute.
        /// </summary>
        public void ExecuteSaveCommand(string parameter = null)
        {
            ExecuteCommand(_SaveCommand, parameter);
        }

        public void ExecuteLoadCommand(string parameter = null)
        {
            ExecuteCommand(_LoadCommand, parameter);
        }

        /// <summary>
        /// The path parts are joined with Path.Combine.
        /// </summary>
        public void DeleteSubDirectory(params string[] path)
        {
            string thisPath = Path.Combine(path);

            // Only files directly in the folder are checked. A folder with no files of its own is
            // deleted even when its subfolders hold files.
            if (!string.IsNullOrWhiteSpace(thisPath) && Directory.Exists(thisPath) && Directory.GetFiles(thisPath).Length == 0)
            {
                DeleteDirectory(thisPath);
            }
        }

        #endregion Public Methods
    }
}

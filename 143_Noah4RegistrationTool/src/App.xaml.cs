using System;
using System.Collections.Generic;
using System.Windows;
using Privevex.Noah.Modules;
using CyveZo.Fuse.Support;

namespace Noah4RegistrationTool
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// The parser upper-cases each switch before lookup, so every key must stay a single
        /// upper-case letter. "/r" and "/R" both map to Register.
        /// </summary>
        private static class CommandLineArgs
        {
            public const string Register = "R";
            public const string UnRegister = "U";
            public const string ModulePath = "P"; // fitting module exe path
            public const string LogoDllPath = "L"; // company dll path 
            public const string ModuleID = "I";
            public const string ManufacturerID = "M";
            public const string ModuleName = "N";
        }

        /// <summary>
        /// Used as the title prefix of the error message boxes.
        /// </summary>
        public static string AppName => Application.ResourceAssembly.GetName().Name;

        /// <summary>
        /// Set once HandleException has reported an error in this process.
        /// </summary>
        private static bool errorReported;


        /// <summary>
        /// With arguments, the app runs without a window and ends through Shutdown with a
        /// NoahRegistrationResult code. Without arguments, it shows MainWindow.
        /// </summary>
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            // Avoid kicking off more than one instance if the service attempts to.
            if (!ProcessChecker.IsOnlyProcess())
            {
                ProcessChecker.SetActiveWindow();
                // Exits at once with code 0, so the NoahRegistrationResult codes used below do not
                // apply to this instance.
                Environment.Exit(0);
            }

            if (e.Args.Length > 0)
            {
                try
                {
                    this.ShutdownMode = ShutdownMode.OnLastWindowClose;

                    var commandLine = this.ParseCommandLine(e.Args);
                    if (!this.CommandLineIsValid(commandLine))
                    {
                        this.Shutdown((int)NoahRegistrationResult.Faliure);
                        return;
                    }


                    // CommandLineIsValid has already proved that /I and /M parse as Int32, so
                    // these conversions cannot throw.
                    var moduleId = Convert.ToInt32(commandLine[CommandLineArgs.ModuleID]);
                    var brandId = Convert.ToInt32(commandLine[CommandLineArgs.ManufacturerID]);
                    var moduleName = commandLine[CommandLineArgs.ModuleName];

                    // Only ModuleName and the two ids reach the registry calls. DisplayName is not
                    // read on this path.
                    var brand = new BrandInfo {  DisplayName = "ThisBrand", ManufacturerId = brandId, ManufacturerModuleId = moduleId, ModuleName = moduleName };
                    
                    // The constructor already loads the three preset brands. The command-line
                    // brand is appended as a fourth entry and selected, so the registry calls use
                    // the ids from the command line.
                    var viewModel = new MainWindowViewModel();
                    viewModel.Brands.Add(brand);
                    viewModel.SelectedBrand = brand;


                    if (commandLine.ContainsKey(CommandLineArgs.Register))
                    {
                        var exePath = commandLine[CommandLineArgs.ModulePath];
                        var dllPath = commandLine[CommandLineArgs.LogoDllPath];

                        viewModel.ExePath = exePath;
                        viewModel.DllPath = dllPath;

                        // Validation has already required both paths to name existing files. They
                        // are therefore non-empty and this check passes once a brand is selected.
                        if (viewModel.Register.CanExecute(null))
                        {
                            // ExecuteRegister does not catch, so a registry failure lands in the
                            // catch below and yields the failure code.
                            viewModel.Register.Execute(null);
                        }
                        else
                        {
                            this.Shutdown((int)NoahRegistrationResult.Faliure);
                            return;
                        }
                    }

                    // After validation exactly one of /R and /U is present, so only one of these
                    // two blocks runs.
                    if (commandLine.ContainsKey(CommandLineArgs.UnRegister))
                    {
                        if (viewModel.UnRegister.CanExecute(null))
                        {
                            // ExecuteUnRegister shows its own errors in a message box and does not
                            // rethrow them.
                            viewModel.UnRegister.Execute(null);
                            if (errorReported)
                            {
                                this.Shutdown((int)NoahRegistrationResult.Faliure);
                                return;
                            }
                        }
                        else
                        {
                            this.Shutdown((int)NoahRegistrationResult.Faliure);
                            return;
                        }
                    }

                    // No errors so shut down app with success result code for Noah.
                    this.Shutdown((int)NoahRegistrationResult.Success);
                }
                catch (Exception)
                {
                    // Any exception on this path, from conversion or registration, becomes the
                    // failure code with no message shown.
                    this.Shutdown((int)NoahRegistrationResult.Faliure);
                }

            }
            else
            {                
                // The unhandled-exception dialog is hooked only in window mode. The command-line
                // path relies on the catch above instead.
                AppDomain.CurrentDomain.UnhandledException += this.Domain_UnhandledException;
                // Closing MainWindow ends the app even if other windows are open.
                this.ShutdownMode = ShutdownMode.OnMainWindowClose;
                this.MainWindow = new MainWindow { DataContext = new MainWindowViewModel() };
                this.MainWindow.Show();
            }

            
        }

        /// <summary>
        /// Returns upper-cased switch letters mapped to their values. Only R, U, P, L, I, M and N
        /// are kept; other switches and loose arguments are skipped. A null array gives an empty
        /// dictionary.
        /// </summary>
        private Dictionary<string,string> ParseCommandLine(string[] args)
        {

            var result = new Dictionary<string, string>();

            if (args == null)
            {
                return result;
            }

            //For switch (command-line option) names, the convention for this program is to accept
            //  the following two cases:
            //      1) If the option is a single letter, then it may be prefixed by / or -,
            //      2) If the option is longer than one letter then it must be prefixed either by / or -
            //  For switch (command-line option) argument's, no restrictions.
            for (int i = 0; i < args.Length; i++)
            {
                var arg = args[i];
                if (arg.StartsWith("/") || arg.StartsWith("-") || arg.StartsWith(@"\"))
                {
                    // skip past the first character of the argument.
                    var option = arg.Substring(1).ToUpper();
                    // The first occurrence wins. A repeated value switch does not consume its
                    // argument, so "/I 3 /I 4" keeps 3, and the loose "4" is then skipped as a
                    // non-switch.
                    if (result.ContainsKey(option))
                    {
                        // Duplicate option.
                        continue;
                    }

                    // If there exists another argument after this one, then this 'next' argument is
                    //  the value for 'option'.
                    var value = string.Empty;
                    switch (option)
                    {
                        case CommandLineArgs.LogoDllPath:
                        case CommandLineArgs.ManufacturerID:
                        case CommandLineArgs.ModuleName:
                        case CommandLineArgs.ModulePath:
                        case CommandLineArgs.ModuleID:
                            {
                                // The next argument is taken whatever it looks like. "/M -5" gives
                                // M = "-5", and "/I /R" gives I = "/R" with no R recorded. A value
                                // switch given last gets an empty string.
                                i++;
                                if (i < args.Length)
                                {
                                    value = args[i];
                                }

                                break;
                            }
                        case CommandLineArgs.Register:
                        case CommandLineArgs.UnRegister:
                            break;
                        default:
                            // This continue applies to the for loop, so unknown switches are never
                            // added.
                            continue;
                    }

                    // Add the option's value to the dictinary.
                    result.Add(option, value);
                }
            }

            return result;
        }

        /// <summary>
        /// Validates the command line options and ensures the existence of the filepaths.
        /// 
        /// /I (number)    - The module ID for the fitting module this dll is associated with.
        /// /M (number)    - The manufacturer ID for the brand that this fitting module corresponds to.
        /// /N (name)   - The module brand name.
        /// /U          -  Should be the only option passed to the app, this tells the app to perform
        ///                  an unregistration along with any options needed to specify which
        ///                  module this dll is associated with.
        /// /R          - Tells the app that you want to perform a registration.
        /// /P (path)   - The full filepath to the fitting module. *Required when /R is used.
        /// /L (path)   - The full filepath to the mirror image of this dll. *Required when /R is used.
        /// 
        /// Command Examples:
        /// Register - Registration.exe /R /L c:\talrelio.dll /P c:\fittingmodule.exe /I 3 /M 79 /N "Talrelio 3"
        /// UnRegister - Registration.exe /U /I 3 /M 79  /N "Talrelio 3"
        /// Where /I is the module id specified by that manufacturer, /M is the manufacturer id, and /N is the module brand name.
        /// </summary>
        private bool CommandLineIsValid(Dictionary<string, string> commandLine)
        {
            // Can't be both.
            if (commandLine.ContainsKey(CommandLineArgs.Register) && commandLine.ContainsKey(CommandLineArgs.UnRegister))
            {
                return false;
            }

            // Can't be neither.
            if (!commandLine.ContainsKey(CommandLineArgs.Register) && !commandLine.ContainsKey(CommandLineArgs.UnRegister))
            {
                return false;
            }

            // Register needs all five value switches and both files to exist. File.Exists returns
            // false instead of throwing for empty or malformed paths, so "/P" given last fails
            // here.
            if (commandLine.ContainsKey(CommandLineArgs.Register))
            {
                // If starting a registration, ensure the fitting module path and brands resources are there as well.
                if (!commandLine.ContainsKey(CommandLineArgs.ModulePath) ||
                    !commandLine.ContainsKey(CommandLineArgs.LogoDllPath) || 
                    !commandLine.ContainsKey(CommandLineArgs.ModuleID) || 
                    !commandLine.ContainsKey(CommandLineArgs.ManufacturerID) || 
                    !commandLine.ContainsKey(CommandLineArgs.ModuleName))
                {
                    return false;
                }

                var exePath = commandLine[CommandLineArgs.ModulePath];
                var logoDllPath = commandLine[CommandLineArgs.LogoDllPath];

                
                if (!System.IO.File.Exists(exePath))
                {
                    return false;
                }

                if (!System.IO.File.Exists(logoDllPath))
                {
                    return false;
                }

            }

            // Unregister needs only the identity switches. /P and /L are ignored if present.
            if (commandLine.ContainsKey(CommandLineArgs.UnRegister))
            {
                if (!commandLine.ContainsKey(CommandLineArgs.ModuleID) ||
                    !commandLine.ContainsKey(CommandLineArgs.ManufacturerID) ||
                    !commandLine.ContainsKey(CommandLineArgs.ModuleName))
                {
                    return false;
                }
            }




            var moduleId = 0;
            var brandId = 0;

            // Reached in both modes, and both branches above required /I and /M, so these indexers
            // cannot throw. Values must be plain Int32 text: "3" passes, while "3.0" or "" fails.
            // /N only has to be present, so an empty name passes.
            if (!Int32.TryParse(commandLine[CommandLineArgs.ModuleID], out moduleId))
            {
                return false;
            }

            if (!Int32.TryParse(commandLine[CommandLineArgs.ManufacturerID], out brandId))
            {
                return false;
            }

            return true;
        }

        public static void HandleException(string message, Exception ex)
        {
            // Shows a modal box that blocks until dismissed. ExecuteUnRegister also calls this,
            // and the command-line path reaches it as well.
            errorReported = true;
            MessageBox.Show($"{message}\nError message is:\n\n{ex.Message}", $"{AppName} - Error", MessageBoxButton.OK, MessageBoxImage.Error);
        }


        private void Domain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            // ExceptionObject need not be an Exception; anything else is ignored. Reporting here
            // does not stop the process from terminating.
            if (e.ExceptionObject is Exception ex)
            {
                HandleException(string.Empty, ex);
            }
        }

    }
}

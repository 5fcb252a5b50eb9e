/*
 * Builds the data behind the About dialog's version page in a single constructor pass. It checks
 * its dependencies, composes the version line from configuration and the entry assembly, and
 * formats the GTIN. It then lists installed Windows Installer patches through NativeMethods and
 * creates two shell-launch commands. Every property is computed once, so HasUpdates reflects the
 * patch list as it stood at construction. The commands read their addresses only when they run,
 * and any launch failure is logged instead of thrown.
 */
namespace CyveZo.Fuse2.JALLERIX.ViewModels
{
    using System;
    using System.Collections.ObjectModel;
    using System.Diagnostics;
    using System.Text;
    using System.Windows.Input;
    using Microsoft.Win32;
    using global::Prism.Commands;
    using DRANOZA.Fitting.Preferences;
    using CyveZo.Fuse3.Configuration.Interfaces;
    using CyveZo.Fuse3.Logging.Interfaces;
    using CyveZo.XPlatform.Logging.Interfaces;

    public class AboutVersionViewModel
    {
        public AboutVersionViewModel(IConfigMan configMan, ICyveZoLogger logger, IPreferenceService preferenceService,
            string gtinFormat, string yearProduced)
        {
            // configMan and logger are checked first because SetVersion and CollectUpdates use
            // them at once; preferenceService is only touched later, inside UserGuideCommand.
            if (configMan is null)
            {
                throw new ArgumentNullException(
                    paramName: nameof(configMan), message: $"{nameof(IConfigMan)} instance should not be null");
            }

            if (logger is null)
            {
                throw new ArgumentNullException(
                    paramName: nameof(logger), message: $"{nameof(ICyveZoLogger)} instance should not be null");
            }

            this.SetVersion(configMan, logger);

            // gtinFormat is used as a composite format string, so a pattern such as "GTIN: {0}"
            // yields "GTIN: " followed by the configured GTIN preference.
            this.GTIN = string.Format(gtinFormat, configMan.GetApplicationPreference("GTIN"));
            // The collection must exist before CollectUpdates, which appends to it. HasUpdates is
            // then taken once from its count and is not refreshed if items are added later.
            this.Updates = new ObservableCollection<string>();
            this.CollectUpdates(configMan);
            this.HasUpdates = this.Updates.Count > 0;
            this.YearProduced = yearProduced;

            this.SupportCommand = new DelegateCommand(
                () =>
                {
                    // The URL is read each time the command runs. A null or malformed value makes
                    // the Uri constructor throw, which falls into the catch below and is only
                    // logged at Info.
                    var supportAddress = configMan.GetApplicationPreference("ProductSupportURL");
                    try
                    {
                        var supportPageUri = new Uri(supportAddress);
                        // AbsoluteUri gives the normalized address, and UseShellExecute = true
                        // hands it to the shell, so the system's default handler for the scheme
                        // opens it rather than it being run as an executable path.
                        var startedInfo = new ProcessStartInfo(supportPageUri.AbsoluteUri)
                                              {
                                                  UseShellExecute = true
                                              };

                        // Start a new process (default browser) and direct it to the ProductSupportUrI site              
                        Process.Start(startInfo: startedInfo);
                    }
                    catch (Exception ex)
                    {
                        logger.Log(
                            $"Failed to open product support url '{supportAddress}', Exception: {ex.Message}", 
                            Category.Info);
                    }
                });

            this.UserGuideCommand = new DelegateCommand(
                () =>
                {
                    try
                    {
                        // A missing preference (null) and an empty EditValue both leave address
                        // empty, which is logged and launches nothing.
                        var supportToolsUrl = preferenceService.GetPreference("UserGuidesUrl");
                        var address = string.Empty;
                        if (supportToolsUrl != null)
                        {
                            address = supportToolsUrl.EditValue;
                        }

                        if (string.IsNullOrEmpty(address))
                        {
                            logger.Log("Preference ID 'UserGuidesUrl' is not set in market data", Category.Debug);
                        }
                        else
                        {
                            logger.Log($"Launching '{address}'", Category.Debug);

                            // Unlike SupportCommand, the address is not parsed as a Uri first, so
                            // any string the shell accepts is passed straight through.
                            var startInfo = new ProcessStartInfo(address) { UseShellExecute = true };
                            Process.Start(startInfo);
                        }
                    }
                    catch (Exception e)
                    {
                        logger.Log("Can't Start new Process!  " + e.Message, Category.Debug);
                    }
                });
        }

        public string Version { get; private set; }

        public string GTIN { get; private set; }

        public string YearProduced { get; private set; }

        public ObservableCollection<string> Updates { get; private set; }

        public bool HasUpdates { get; private set; }

        public ICommand SupportCommand { get; private set; }

        public ICommand UserGuideCommand { get; private set; }

        private void SetVersion(IConfigMan configMan, ICyveZoLogger logger)
        {
            var displayName = configMan.GetApplicationPreference("DisplayName");
            var programVersion = string.Empty;
            var asm = System.Reflection.Assembly.GetEntryAssembly();
            if (asm != null)
            {
                var asmName = asm.GetName();
                if (asmName != null)
                {
                    programVersion = asmName.Version.ToString();
                }
            }

            string installMode = string.Empty;

            // read registry key
            var brandKey = configMan.GetApplicationPreference("BrandRegistryKey");
            try
            {
                // The HKLM key named by BrandRegistryKey is opened read-only. A missing key
                // returns null and is logged, while exceptions such as an invalid key name or
                // denied access are caught and logged, so registry problems do not stop the
                // constructor.
                using (RegistryKey regKey = Registry.LocalMachine.OpenSubKey(brandKey))
                {
                    if (regKey == null)
                    {
                        logger.Log($"Failed to open HKLM Registry Key: '{brandKey}'", Category.Debug);
                    }
                    else
                    {
                        // GetValue falls back to "DVD" when the MediaType value is absent.
                        installMode = regKey.GetValue("MediaType", "DVD").ToString();
                    }
                }
            }
            catch
            {
                logger.Log($"Failed to process HKLM Registry Key: '{brandKey}'", Category.Debug);
            }

            this.Version = displayName + " - " + programVersion;
        }

        private void CollectUpdates(IConfigMan configMan)
        {
            var product = configMan.GetApplicationPreference("ProductCode");
            // bufferLength is the in/out character capacity shared by all the native calls below:
            // it goes in as the buffer size and comes back as the length written, which is why it
            // is reset before each call.
            int bufferLength = 512;
            var patchGuidBuilder = new StringBuilder(bufferLength);
            var patchTransformBuilder = new StringBuilder(bufferLength);
            int index = 0;
            // MsiEnumPatches returns 0 while a patch exists at the given index. index++ passes the
            // current index and then advances it, so indices 0, 1, 2 and so on are tried until the
            // first nonzero result, such as the end of the list, ends the loop.
            while (NativeMethods.MsiEnumPatches(product, index++, patchGuidBuilder, patchTransformBuilder, ref bufferLength) == 0)
            {
                bufferLength = 1024;
                var builder = new StringBuilder(bufferLength);
                var name = "DisplayName";
                // Patch details are queried in the per-machine install context with a null user
                // SID.
                var context = NativeMethods.MSIINSTALLCONTEXT_MACHINE;
                var result = NativeMethods.MsiGetPatchInfoEx(patchGuidBuilder.ToString(), product, null, context, name, builder, ref bufferLength);
                // DisplayName is preferred. If that query fails or returns an empty string,
                // LocalPackage is queried into the same builder with a fresh capacity of 1024, and
                // if both fail the patch is left out.
                if (result == 0 && bufferLength > 0)
                {
                    this.Updates.Add(builder.ToString());
                }
                else
                {
                    bufferLength = 1024;
                    name = "LocalPackage";
                    result = NativeMethods.MsiGetPatchInfoEx(patchGuidBuilder.ToString(), product, null, context, name, builder, ref bufferLength);
                    if (result == 0 && bufferLength > 0)
                    {
                        this.Updates.Add(builder.ToString());
                    }
                }

                // Restores the 512-character capacity that matches patchTransformBuilder before
                // the next MsiEnumPatches call, since the info queries overwrote bufferLength.
                bufferLength = 512;
            }
        }
    }
}

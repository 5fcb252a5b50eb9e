using System;
using System.Windows;

namespace WebUpdater
{
    /// <summary>
    /// The web updater's start: <c>WebUpdater.exe &lt;x&gt;.dll.config [/language=...] [/silent|/autoinstall]</c>.
    /// The running application opens the update list window, whose UpdaterSession reads the arguments
    /// and the settings file; in the silent modes the window hides itself before it would be shown
    /// and ends the application when its downloads or install are done.
    /// </summary>
    public class App : Application
    {
        [STAThread]
        public static void Main()
        {
            new App { StartupUri = new Uri("UpdateDetails.xaml", UriKind.Relative) }.Run();
        }
    }
}

using System;
using System.Windows;

namespace WebUpdater
{
    /// <summary>
    /// The web updater's start: <c>WebUpdater.exe &lt;x&gt;.dll.config [/language=...] [/silent|/autoinstall]</c>.
    /// UpdaterSession reads the arguments and the settings file when the update list window first
    /// asks for it; in the silent modes the window stays hidden and ends the application itself.
    /// </summary>
    public class App : Application
    {
        [STAThread]
        public static void Main()
        {
            var app = new App();
            var window = new UpdateDetails();
            if (UpdaterSession.Instance.Mode == AppMode.SilentDownload || UpdaterSession.Instance.Mode == AppMode.AutoInstall)
            {
                app.Run();
            }
            else
            {
                app.Run(window);
            }
        }
    }
}

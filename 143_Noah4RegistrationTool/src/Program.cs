using System;

namespace Noah4RegistrationTool
{
    /// <summary>
    /// The tool's start: runs App, whose OnStartup registers or unregisters from the command line
    /// or shows the main window; the exit code is the one App shuts down with.
    /// </summary>
    public static class Program
    {
        [STAThread]
        public static int Main()
        {
            var app = new App();
            app.InitializeComponent();
            return app.Run();
        }
    }
}

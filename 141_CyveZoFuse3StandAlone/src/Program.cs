using System;

namespace CyveZo.Fuse3.StandAlone
{
    /// <summary>
    /// The stand-alone patient program's start: runs App until it exits.
    /// </summary>
    public static class Program
    {
        [STAThread]
        public static void Main()
        {
            var app = new App();
            app.InitializeComponent();
            app.Run();
        }
    }
}

using System.Drawing;
using System.IO;

namespace WindowsFormsApplication1.Properties
{
    /// <summary>
    /// The tool's resources. _1 is the background picture of the main window, shipped as
    /// Properties/_1.png beside this file.
    /// </summary>
    internal class Resources
    {
        internal static Bitmap _1
        {
            get
            {
                // The stream stays open: a Bitmap reads from it for as long as it lives.
                Stream s = typeof(Resources).Assembly.GetManifestResourceStream("WindowsFormsApplication1.Properties._1.png");
                return new Bitmap(s);
            }
        }
    }
}

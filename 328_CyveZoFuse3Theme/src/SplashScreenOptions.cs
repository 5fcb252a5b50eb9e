using System.Drawing;
using System.Reflection;

namespace CyveZo.Fuse3.Theme
{
    /// <summary>
    /// Class holding options for displaying a splash screen.
    /// </summary>
    public sealed class SplashScreenOptions
    {
        /// <summary>
        /// The assembly containing the splash screen image.
        /// </summary>
        public Assembly SplashAssembly { get; set; }

        /// <summary>
        /// Resource name of the splash image within SplashAssembly; empty by default.
        /// </summary>
        public string SplashResourceName { get; set; } = string.Empty;

        /// <summary>
        /// The assembly containing the font.
        /// </summary>
        public Assembly FontAssembly { get; set; }

        /// <summary>
        /// The font resource name including the reference path
        /// </summary>
        public string FontResourceName { get; set; } = string.Empty;

        /// <summary>
        /// The font size.
        /// </summary>
        public int FontSize { get; set; } = 14;

        /// <summary>
        /// The font color.
        /// </summary>
        public Color FontColor { get; set; } = Color.White;

        /// <summary>
        /// The font stroke color.
        /// </summary>
        public Color FontStrokeColor { get; set; } = Color.White;

        /// <summary>
        /// The text to be displayed (optional, default: AssemblyTitle).
        /// </summary>
        public string Text { get; set; }

        /// <summary>
        /// Fade the splash image in.
        /// </summary>
        public bool FadeIn { get; set; } = true;

        /// <summary>
        /// Fade the splash image out.
        /// </summary>
        public bool FadeOut { get; set; } = true;

        /// <summary>
        /// The duration of the fade in ms.
        /// </summary>
        public int FadeInDurationMs { get; set; } = 250;

        /// <summary>
        /// The duration of the fade out ms.
        /// </summary>
        public int FadeOutDurationMs { get; set; } = 250;

        /// <summary>
        /// The amount of ms to display the splash image.
        /// </summary>
        public int DisplayDurationMs { get; set; } = int.MaxValue;

        /// <summary>
        /// Decide if the image background has to be pseudo transparent (default: true).
        /// </summary>
        public bool GetOpaqueContent { get; set; } = true;

        /// <summary>
        /// Decides how much of the real screen the splash screen should take up.
        /// </summary>
        public float SizeFactor { get; set; } = 2.5f;

        /// <summary>
        /// Decide if the splashscreen window has to be topmost.
        /// </summary>
        public bool IsTopMost { get; set; } = true;
    }
}

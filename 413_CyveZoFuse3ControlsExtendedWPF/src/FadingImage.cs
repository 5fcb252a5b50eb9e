using System.Windows.Controls;
using System.Windows.Media;

namespace CyveZo.Fuse3.Controls.Extended.WPF
{
    /// <summary>
    /// An image whose scaling and edge quality can be set for the whole program at start-up.
    /// </summary>
    public class FadingImage : Image
    {
        /// <summary>
        /// The scaling mode every fading image renders with; null keeps the default.
        /// </summary>
        public static BitmapScalingMode? OverrideBitmapScalingMode { get; set; }

        /// <summary>
        /// The edge mode every fading image renders with; null keeps the default.
        /// </summary>
        public static EdgeMode? OverrideEdgeMode { get; set; }

        public FadingImage()
        {
            if (OverrideBitmapScalingMode.HasValue)
            {
                RenderOptions.SetBitmapScalingMode(this, OverrideBitmapScalingMode.Value);
            }

            if (OverrideEdgeMode.HasValue)
            {
                RenderOptions.SetEdgeMode(this, OverrideEdgeMode.Value);
            }
        }
    }
}

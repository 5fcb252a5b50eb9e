/*
 * Reports the display's horizontal and vertical device scale factors. They are read once from a
 * temporary window source's device transform and cached in a static field for the life of the
 * process.
 */
namespace CyveZo.Fuse2.UICommon
{
    using System;
    using System.Windows;
    using System.Windows.Interop;
    using System.Windows.Media;

    public static class ScreenInfo
    {
        private static System.Tuple<double, double> _dpiFactors;
        private static System.Tuple<double, double> DpiFactors
        {
            get
            {
                if (_dpiFactors == null)
                {
                    // A window source is created only to read its CompositionTarget and is
                    // disposed straight after.
                    using (var source = new HwndSource(new HwndSourceParameters()))
                    {
                        // M11 and M22 are the x and y scale from device-independent units to
                        // pixels, for example 1.5 at 144 DPI. The values are read once and not
                        // refreshed if the DPI changes later.
                        _dpiFactors = System.Tuple.Create(source.CompositionTarget.TransformToDevice.M11, source.CompositionTarget.TransformToDevice.M22);
                    }
                }

                return _dpiFactors;
            }
        }
        public static double DpiXFactor
        {
            get
            {
                var scalarTuple = DpiFactors;
                if (scalarTuple == null)
                {
                    return 1;
                }

                return scalarTuple.Item1;
            }
        }
        
        public static double DpiYFactor
        {
            get
            {
                var scalarTuple = DpiFactors;
                if (scalarTuple == null)
                {
                    return 1;
                }

                return scalarTuple.Item2;
            }
        }

    }
}

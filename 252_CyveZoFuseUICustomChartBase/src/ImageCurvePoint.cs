/*
 * Read-only record of an image placed on the chart, with the frequency and intensity it stands at
 * and whether it is shown in grayscale; the constructor sets every field once and rejects a null
 * image.
 */
using System;
using System.Windows.Controls;

namespace CyveZo.Fuse.UI.CustomChartBase
{
    public class ImageCurvePoint
    {
        #region Private Members

        private Image _Image;
        /// <summary>
        /// The NaN starting values never survive, because the only constructor overwrites both with
        /// its arguments.
        /// </summary>
        private double _Freq = Double.NaN;
        private double _Intensity = Double.NaN;
        private bool _IsGrayscale;

        #endregion

        #region CTOR

        public ImageCurvePoint(Image image, bool isGrayscale, double frequency, double intensity)
        {
            if (image == null)
                throw new ArgumentNullException();

            _Image = image;
            _Freq = frequency;
            _Intensity = intensity;
            _IsGrayscale = isGrayscale;
        }

        #endregion

        #region Public Properties

        public Image Image
        {
            get { return _Image; }
        }

        public double Frequency
        {
            get { return _Freq; }
        }

        public double Intensity
        {
            get { return _Intensity; }
        }

        public bool IsGrayscale
        {
            get { return _IsGrayscale; }
        }

        #endregion

    }
}

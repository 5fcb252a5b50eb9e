/*
 * Places pictures of everyday sounds at fixed frequency and level points on the chart, and raises
 * ImageClick when one is clicked. The constructor loads sixteen images once: a colour copy and a
 * grayscale copy of each of eight pictures. Draw clears the canvas and lays out only the copies
 * whose IsGrayscale matches DisableImages. Mouse handlers are attached only while IsEventsEnabled
 * is true: after Draw on an enabled control, or when IsEventsEnabled or IsEnabled turns true. They
 * are detached before each redraw, or when either flag turns false.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using CyveZo.Fuse.Config;

namespace CyveZo.Fuse.UI.CustomChartBase
{
	public class FamiliarSoundsOverlay : ChartBaseCanvas
	{
		#region Dependency Properties

        /// <summary>
        /// Defaults to true, and each change goes through OnDependencyPropertyChanged to attach or
        /// detach the image handlers.
        /// </summary>
        public static readonly DependencyProperty IsEventsEnabledProperty = DependencyProperty.Register(
			"IsEventsEnabled",
			typeof(bool),
			typeof(FamiliarSoundsOverlay),
			new FrameworkPropertyMetadata(true, new PropertyChangedCallback(OnDependencyPropertyChanged))
			);

		#endregion

		#region Properties

		/// <summary>
		/// Plain property with no change notification: true selects the grayscale copies and false
		/// the colour ones, and a new value shows only at the next Draw.
		/// </summary>
		public bool DisableImages { get; set; }
		public bool IsEventsEnabled
		{
			get { return (bool)GetValue(IsEventsEnabledProperty); }
			set { SetValue(IsEventsEnabledProperty, value); }
		}

        /// <summary>
        /// Shared by IsEventsEnabled changes and IsEnabledChanged: a new value of true attaches the
        /// handlers, false removes them, and a value that is not a bool is ignored.
        /// </summary>
        private static void OnDependencyPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            FamiliarSoundsOverlay theOverlay = d as FamiliarSoundsOverlay;
            if (theOverlay != null && e.NewValue is bool)
            {
                if ((bool)e.NewValue)
                {
                    theOverlay.AddImageHandlers();
                }
                else
                {
                    theOverlay.RemoveImageHandlers();
                }
            }
        }
        #endregion

        private Collection<ImageCurvePoint> _Familiars;
		/// <summary>
		/// Delegates are built once in the constructor and kept in fields, so the same ones are
		/// passed to AddHandler and RemoveHandler on every image.
		/// </summary>
		private RoutedEventHandler ImageCurvePoint_MouseDown;
		private RoutedEventHandler ImageCurvePoint_MouseEnter;
		private RoutedEventHandler ImageCurvePoint_MouseLeave;

		public event EventHandler<FamiliarSoundEventArgs> ImageClick;

		public FamiliarSoundsOverlay()
		{
			// Must run first, because Draw and the handler methods iterate _Familiars, which stays
			// null until this returns.
			LoadFamiliarImages();

			this.IsEnabledChanged += new DependencyPropertyChangedEventHandler(FamiliarSoundsOverlay_IsEnabledChanged);
			this.ImageCurvePoint_MouseDown += new RoutedEventHandler(Overlay_ImageCurvePoint_MouseDown);
			this.ImageCurvePoint_MouseEnter += new RoutedEventHandler(Overlay_ImageCurvePoint_MouseEnter);
			this.ImageCurvePoint_MouseLeave += new RoutedEventHandler(Overlay_ImageCurvePoint_MouseLeave);
		}

        private void FamiliarSoundsOverlay_IsEnabledChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            OnDependencyPropertyChanged(this, e);
        }

        /// <summary>
        /// Pictures are only attached in Draw, and the handlers are added again here after a
        /// redraw while the control is enabled.
        /// </summary>
        public override void Draw(ChartCtrlProperties props)
		{
			// A zero-width chart returns before clearing, so the images from the last draw stay on
			// the canvas.
			if (props.MainChartWidth == 0)
				return;

            // Clearing comes before OkayToDraw, so a refused draw leaves the canvas empty and the
            // handlers detached.
            RemoveCurrentImages();
			if (!OkayToDraw())
				return;

			foreach (ImageCurvePoint icp in _Familiars)
			{
				if (icp.IsGrayscale == this.DisableImages)
				{
					// set Left and Right (X)
					double left = ChartMathLib.ConvertHzToX(icp.Frequency, props);

					// set Top and Bottom (Y)
					double top = ChartMathLib.ConvertdBToY(icp.Intensity, props);

					this.Children.Add(icp.Image);
					// The image's top-left corner, not its centre, is placed on the chart point.
					Canvas.SetLeft(icp.Image, left);
					Canvas.SetTop(icp.Image, top);
					Panel.SetZIndex(icp.Image, Int32.MaxValue - 1000);
				}
			}

			// RemoveCurrentImages detached every handler above, so they are attached again here;
			// on a disabled control they stay off until IsEnabled turns true.
			if (IsEnabled)
				AddImageHandlers();
		}

		private void RemoveCurrentImages()
		{
			RemoveImageHandlers();
			this.Children.Clear();
		}

		private void AddImageHandlers()
		{
			if (!IsEventsEnabled)
				return;

			foreach (ImageCurvePoint icp in _Familiars)
			{
				icp.Image.AddHandler(Mouse.MouseDownEvent, ImageCurvePoint_MouseDown);
				icp.Image.AddHandler(Mouse.MouseEnterEvent, ImageCurvePoint_MouseEnter);
				icp.Image.AddHandler(Mouse.MouseLeaveEvent, ImageCurvePoint_MouseLeave);
			}
		}

		private void RemoveImageHandlers()
		{
			// Walks all sixteen images, including those not on the canvas; removing a handler that
			// was never added does nothing.
			foreach (ImageCurvePoint icp in _Familiars)
			{
				icp.Image.RemoveHandler(Mouse.MouseDownEvent, ImageCurvePoint_MouseDown);
				icp.Image.RemoveHandler(Mouse.MouseEnterEvent, ImageCurvePoint_MouseEnter);
				icp.Image.RemoveHandler(Mouse.MouseLeaveEvent, ImageCurvePoint_MouseLeave);
			}
		}

		private void LoadFamiliarImages()
		{
			// The preference is joined to each file name by plain concatenation, so it needs its
			// trailing separator, and new Uri(string) throws unless the result is an absolute URI.
			string imgPath = ConfigMan.Instance.GetAppPreference("OverlayPicturePath");

			BitmapImage birds = new BitmapImage(new Uri(imgPath + ChartConstants.BIRDS));
			BitmapImage dog = new BitmapImage(new Uri(imgPath + ChartConstants.DOG));
			BitmapImage motorcycle = new BitmapImage(new Uri(imgPath + ChartConstants.MOTORCYCLE));
			BitmapImage piano = new BitmapImage(new Uri(imgPath + ChartConstants.PIANO));
			BitmapImage phone = new BitmapImage(new Uri(imgPath + ChartConstants.PHONE));
			BitmapImage talking = new BitmapImage(new Uri(imgPath + ChartConstants.TALKING));
			BitmapImage water = new BitmapImage(new Uri(imgPath + ChartConstants.WATER));
			BitmapImage whisper = new BitmapImage(new Uri(imgPath + ChartConstants.WHISPER));

			this._Familiars = new Collection<ImageCurvePoint>();
			// Each picture is listed twice with the same two numbers: here in colour, flagged
			// false, and below as a grayscale conversion, flagged true, so Draw can pick one set
			// by DisableImages.
			_Familiars.Add(new ImageCurvePoint(new Image() { Source = birds }, false, 6000, 10));
			_Familiars.Add(new ImageCurvePoint(new Image() { Source = dog }, false, 500, 75));
			_Familiars.Add(new ImageCurvePoint(new Image() { Source = motorcycle }, false, 170, 100));
			_Familiars.Add(new ImageCurvePoint(new Image() { Source = piano }, false, 1000, 80));
			_Familiars.Add(new ImageCurvePoint(new Image() { Source = phone }, false, 3000, 90));
			_Familiars.Add(new ImageCurvePoint(new Image() { Source = talking }, false, 1000, 45));
			_Familiars.Add(new ImageCurvePoint(new Image() { Source = water }, false, 150, 25));
			_Familiars.Add(new ImageCurvePoint(new Image() { Source = whisper }, false, 4000, 20));

			_Familiars.Add(new ImageCurvePoint(BitmapGrayscaleConverter.ConvertBitmapToGrayscaleImage(birds), true, 6000, 10));
			_Familiars.Add(new ImageCurvePoint(BitmapGrayscaleConverter.ConvertBitmapToGrayscaleImage(dog), true, 500, 75));
			_Familiars.Add(new ImageCurvePoint(BitmapGrayscaleConverter.ConvertBitmapToGrayscaleImage(motorcycle), true, 170, 100));
			_Familiars.Add(new ImageCurvePoint(BitmapGrayscaleConverter.ConvertBitmapToGrayscaleImage(piano), true, 1000, 80));
			_Familiars.Add(new ImageCurvePoint(BitmapGrayscaleConverter.ConvertBitmapToGrayscaleImage(phone), true, 3000, 90));
			_Familiars.Add(new ImageCurvePoint(BitmapGrayscaleConverter.ConvertBitmapToGrayscaleImage(talking), true, 1000, 45));
			_Familiars.Add(new ImageCurvePoint(BitmapGrayscaleConverter.ConvertBitmapToGrayscaleImage(water), true, 150, 25));
			_Familiars.Add(new ImageCurvePoint(BitmapGrayscaleConverter.ConvertBitmapToGrayscaleImage(whisper), true, 4000, 20));
		}

		private void Overlay_ImageCurvePoint_MouseDown(object sender, RoutedEventArgs e)
		{
			if (!IsEventsEnabled)
				return;

			if (ImageClick != null)
			{
				// The cast holds because these handlers are attached only to Images from
				// _Familiars; listeners receive the text from the image Source's ToString.
				FamiliarSoundEventArgs args = new FamiliarSoundEventArgs(((Image)sender).Source.ToString());
				ImageClick(this, args);
			}
		}

		private void Overlay_ImageCurvePoint_MouseLeave(object sender, RoutedEventArgs e)
		{
			if (!IsEventsEnabled)
				return;

			// The cursor is set on the overlay itself: Arrow when leaving a picture here, and Hand
			// when entering one below.
			this.Cursor = Cursors.Arrow;
		}

		private void Overlay_ImageCurvePoint_MouseEnter(object sender, RoutedEventArgs e)
		{
			if (!IsEventsEnabled)
				return;

			this.Cursor = Cursors.Hand;
		}

		~FamiliarSoundsOverlay()
		{
			// Finalizers run on the finalizer thread, so CheckAccess keeps the handler and
			// collection calls from running off this object's dispatcher thread.
			if (!CheckAccess())
				return;
			RemoveImageHandlers();
			_Familiars.Clear();
		}
	}
}

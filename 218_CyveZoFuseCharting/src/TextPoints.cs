namespace CyveZo.Fuse.Charting {
   using System.Collections.ObjectModel;
   using System.Collections.Specialized;
   using System.ComponentModel;
   using System.Globalization;
   using System.Linq;

   /// <summary>
   /// The text row under a chart: one TextPoint a frequency, whose Y shows the
   /// level of the series' point at that frequency (empty where the series has none), following the
   /// series as points are added or removed.
   /// </summary>
   public class TextPoints : ObservableCollection<TextPoint> {
      public TextPoints(double[] frequencies, double[] interOctaves) {
         foreach (double frequency in frequencies) {
            Add(new TextPoint { X = frequency.ToString(CultureInfo.CurrentCulture), IsInterOctave = interOctaves.Contains(frequency) });
         }
      }

      public SeriesPoints SeriesPoints {
         get { return _SeriesPoints; }
         set {
            if (_SeriesPoints != null) _SeriesPoints.CollectionChanged -= OnSeriesChanged;
            _SeriesPoints = value;
            if (_SeriesPoints != null) _SeriesPoints.CollectionChanged += OnSeriesChanged;
            Refresh();
            OnPropertyChanged(new PropertyChangedEventArgs("SeriesPoints"));
         }
      }
      private SeriesPoints _SeriesPoints;

      private void OnSeriesChanged(object sender, NotifyCollectionChangedEventArgs e) {
         Refresh();
      }

      private void Refresh() {
         foreach (TextPoint point in this) {
            double frequency;
            SeriesPoint seriesPoint = null;
            if (_SeriesPoints != null && double.TryParse(point.X, NumberStyles.Float, CultureInfo.CurrentCulture, out frequency)) {
               seriesPoint = _SeriesPoints.FirstOrDefault(p => p.X == frequency);
            }
            point.Y = seriesPoint == null ? string.Empty : seriesPoint.Y.ToString(CultureInfo.CurrentCulture);
         }
      }
   }
}

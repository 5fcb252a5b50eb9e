namespace CyveZo.Fuse.Charting {
   using System.Collections.ObjectModel;
   using System.ComponentModel;

   /// <summary>
   /// The points of one chart series, with the series' selection and the desaturation its effect
   /// binds to (1, full colour, at the start).
   /// </summary>
   public class SeriesPoints : ObservableCollection<SeriesPoint> {
      public bool Selected {
         get { return _Selected; }
         set {
            if (_Selected != value) {
               _Selected = value;
               OnPropertyChanged(new PropertyChangedEventArgs("Selected"));
            }
         }
      }
      private bool _Selected;

      public double DesaturationFactor {
         get { return _DesaturationFactor; }
         set {
            if (_DesaturationFactor != value) {
               _DesaturationFactor = value;
               OnPropertyChanged(new PropertyChangedEventArgs("DesaturationFactor"));
            }
         }
      }
      private double _DesaturationFactor = 1.0d;
   }
}

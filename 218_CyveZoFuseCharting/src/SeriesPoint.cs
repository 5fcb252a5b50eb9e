/*
 * Holds one chart data point: X/Y coordinates, a drawing alignment, connection, masking and
 * no-response flags, and an arbitrary Data payload, each raising PropertyChanged so bound views
 * can refresh. X, Y, DrawingAlignment and IsConnected notify only when the value actually changes,
 * while Data, IsMasked and IsNoResponse notify on every assignment. Setting IsNoResponse also
 * drives IsConnected to its opposite, so the two flags move together.
 */
namespace CyveZo.Fuse.Charting {
   using System.ComponentModel;
   using System.Diagnostics;

   [DebuggerDisplay("SeriesPoint: X:{X} Y:{Y}")]
   public class SeriesPoint : INotifyPropertyChanged {
      public SeriesPoint() : this(0, 0) {}
      public SeriesPoint(double x, double y) {
         X = x;
         Y = y;
      }
      /// <summary>
      /// Copies X and Y through the property setters, but writes the two flags straight to their
      /// backing fields, so no events fire for them. DrawingAlignment, IsConnected and Data keep
      /// their defaults, so IsConnected stays true even when the source has IsNoResponse set. A
      /// null argument throws when its X is read.
      /// </summary>
      public SeriesPoint(SeriesPoint pointToCopy) : this(pointToCopy.X, pointToCopy.Y) {
         _IsMasked = pointToCopy.IsMasked;
         _IsNoResponse = pointToCopy.IsNoResponse;
      }
      #region Properties

      public double X {
         get { return _X; }
         set {
            if (_X != value) {
               _X = value;
               OnPropertyChanged(_XEventArgs);
            }
         }
      }
      private double _X;
      /// <summary>
      /// Static and shared by every instance, so each X notification reuses one args object instead
      /// of allocating a new one.
      /// </summary>
      private static readonly PropertyChangedEventArgs _XEventArgs = new PropertyChangedEventArgs("X");

      public double Y {
         get { return _Y; }
         set {
            if (_Y != value) {
               _Y = value;
               OnPropertyChanged(_YEventArgs);
            }
         }
      }
      private double _Y;
      private static readonly PropertyChangedEventArgs _YEventArgs = new PropertyChangedEventArgs("Y");

      public DrawingAlignment DrawingAlignment {
         get { return _DrawingAlignment; }
         set {
            if (_DrawingAlignment != value) {
               _DrawingAlignment = value;
               OnPropertyChanged(_DrawingAlignmentEventArgs);
            }
         }
      }
      private DrawingAlignment _DrawingAlignment;
      private static readonly PropertyChangedEventArgs _DrawingAlignmentEventArgs = new PropertyChangedEventArgs("DrawingAlignment");

      public bool IsConnected {
         get { return _IsConnected; }
         set {
            if (_IsConnected != value) {
               _IsConnected = value;
               OnPropertyChanged(_IsConnectedEventArgs);
            }
         }
      }
      /// <summary>
      /// Starts true; it changes only through a direct set or through the IsNoResponse setter.
      /// </summary>
      bool _IsConnected = true;
      private static readonly PropertyChangedEventArgs _IsConnectedEventArgs = new PropertyChangedEventArgs("IsConnected");

      public object Data {
         get { return _Data; }
         set {
            _Data = value;
            OnPropertyChanged(_DataEventArgs);
         }
      }
      private object _Data;
      private static readonly PropertyChangedEventArgs _DataEventArgs = new PropertyChangedEventArgs("Data");

      public bool IsMasked {
         get { return _IsMasked; }
         set {
            _IsMasked = value;
            OnPropertyChanged(_IsMaskedEventArgs);
         }
      }
      bool _IsMasked;
      private static readonly PropertyChangedEventArgs _IsMaskedEventArgs = new PropertyChangedEventArgs("IsMasked");

      public bool IsNoResponse {
         get { return _IsNoResponse; }
         set {
            _IsNoResponse = value;
            // IsConnected is updated, raising its own event if it changed, before the IsNoResponse
            // event fires, so a handler for IsNoResponse already sees the new connection state.
            // Example: setting true makes IsConnected false; setting false makes it true again,
            // overwriting any earlier manual IsConnected value.
            IsConnected = !value;
            OnPropertyChanged(_IsNoResponseEventArgs);
         }
      }
      bool _IsNoResponse;
      private static readonly PropertyChangedEventArgs _IsNoResponseEventArgs = new PropertyChangedEventArgs("IsNoResponse");

      #endregion

      #region INotifyPropertyChanged

      public event PropertyChangedEventHandler PropertyChanged;
      /// <summary>
      /// Raises PropertyChanged with the cached static args, or does nothing when no handler is
      /// attached.
      /// </summary>
      protected void OnPropertyChanged(PropertyChangedEventArgs eventArgs) {
         if (PropertyChanged != null) PropertyChanged(this, eventArgs);
      }
      #endregion
   }
}

/*
 * Describes a text-labelled chart point: string X and Y, a tooltip, an enabled flag, an
 * inter-octave flag and a Minimum/Maximum pair, all bindable through PropertyChanged. Unlike
 * SeriesPoint, every setter raises its event on every assignment, even when the value is
 * unchanged. Strings start empty rather than null, Minimum starts at 0, Maximum at 120 and
 * IsEnabled at true.
 */
namespace CyveZo.Fuse.Charting {
   using System.ComponentModel;
   public class TextPoint : INotifyPropertyChanged {
      public string X {
         get { return _X; }
         set {
            _X = value;
            OnPropertyChanged(_XEventArgs);
         }
      }
      /// <summary>
      /// Starts as an empty string so readers get a non-null value until a caller assigns one; the
      /// setter accepts null without checks.
      /// </summary>
      string _X = string.Empty;
      static readonly PropertyChangedEventArgs _XEventArgs = new PropertyChangedEventArgs("X");

      public string Y {
         get { return _Y; }
         set {
            _Y = value;
            OnPropertyChanged(_YEventArgs);
         }
      }
      string _Y = string.Empty;
      static readonly PropertyChangedEventArgs _YEventArgs = new PropertyChangedEventArgs("Y");

      public bool IsInterOctave {
         get { return _IsInterOctave; }
         set {
            _IsInterOctave = value;
            OnPropertyChanged(_IsInterOctaveEventArgs);
         }
      }
      bool _IsInterOctave;
      static readonly PropertyChangedEventArgs _IsInterOctaveEventArgs = new PropertyChangedEventArgs("IsInterOctave");

      public double Minimum {
         get { return _Minimum; }
         set {
            _Minimum = value;
            OnPropertyChanged(_MinimumEventArgs);
         }
      }
      double _Minimum;
      static readonly PropertyChangedEventArgs _MinimumEventArgs = new PropertyChangedEventArgs("Minimum");

      public double Maximum {
         get { return _Maximum; }
         set {
            _Maximum = value;
            OnPropertyChanged(_MaximumEventArgs);
         }
      }
      /// <summary>
      /// The default pair is 0 to 120. Minimum and Maximum are set independently with no
      /// comparison, so nothing keeps Minimum at or below Maximum.
      /// </summary>
      double _Maximum = 120;
      static readonly PropertyChangedEventArgs _MaximumEventArgs = new PropertyChangedEventArgs("Maximum");

      public bool IsEnabled {
         get { return _IsEnabled; }
         set {
            _IsEnabled = value;
            OnPropertyChanged(_IsEnabledEventArgs);
         }
      }
      /// <summary>
      /// Starts true, so a new point is enabled until a caller clears it.
      /// </summary>
      bool _IsEnabled = true;
      static readonly PropertyChangedEventArgs _IsEnabledEventArgs = new PropertyChangedEventArgs("IsEnabled");

      public string ToolTip {
         get { return _ToolTip; }
         set {
            _ToolTip = value;
            OnPropertyChanged(_ToolTipEventArgs);
         }
      }
      string _ToolTip = string.Empty;
      static readonly PropertyChangedEventArgs _ToolTipEventArgs = new PropertyChangedEventArgs("ToolTip");

      #region INotifyPropertyChanged

      public event PropertyChangedEventHandler PropertyChanged;
      /// <summary>
      /// Same pattern as SeriesPoint: raises PropertyChanged with the cached static args, or does
      /// nothing when no handler is attached.
      /// </summary>
      protected void OnPropertyChanged(PropertyChangedEventArgs eventArgs) {
         if (PropertyChanged != null) PropertyChanged(this, eventArgs);
      }
      #endregion
   }
}

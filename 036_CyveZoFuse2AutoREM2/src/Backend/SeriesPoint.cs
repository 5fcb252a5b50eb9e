/*
 * Holds one plotted point whose X also serves as a Frequency and whose Y serves as an Intensity,
 * plus drawing and state flags, and reports changes through INotifyPropertyChanged so bound views
 * can redraw. Every setter routes through OnPropertyChanged; X and Y also announce their alias
 * names, and setting IsNoResponse sets IsConnected to the opposite value.
 */
using CyveZo.XPlatform.Curves;
using System;
using System.ComponentModel;
using System.Diagnostics;

namespace CyveZo.Fuse2.AutoREM2.Backend
{
    [DebuggerDisplay("SeriesPoint: X:{X} Y:{Y}")]
    public class SeriesPoint : IPoint, INotifyPropertyChanged
    {
        #region Delegate instantiations

        /// <summary>
        /// Shared, immutable argument objects let each notification reuse one instance; the alias
        /// names Frequency and Intensity are built fresh on each change.
        /// </summary>
        private static readonly PropertyChangedEventArgs _XEventArgs = new PropertyChangedEventArgs("X");
        private static readonly PropertyChangedEventArgs _YEventArgs = new PropertyChangedEventArgs("Y");
        private static readonly PropertyChangedEventArgs _DrawingAlignmentEventArgs = new PropertyChangedEventArgs("DrawingAlignment");
        private static readonly PropertyChangedEventArgs _IsConnectedEventArgs = new PropertyChangedEventArgs("IsConnected");
        private static readonly PropertyChangedEventArgs _DataEventArgs = new PropertyChangedEventArgs("Data");
        private static readonly PropertyChangedEventArgs _IsMaskedEventArgs = new PropertyChangedEventArgs("IsMasked");
        private static readonly PropertyChangedEventArgs _IsNoResponseEventArgs = new PropertyChangedEventArgs("IsNoResponse");

        #endregion // Delegate instantiations

        private double _X;
        private double _Y;
        private DrawingAlignment _DrawingAlignment;
        /// <summary>
        /// Points start connected; only the IsConnected and IsNoResponse setters change this.
        /// </summary>
        private bool _IsConnected = true;
        private Object _Data;
        private Boolean _IsMasked;
        private Boolean _IsNoResponse;

        /// <summary>
        /// The fields are already zero, so the X and Y setters see no change here and raise
        /// nothing.
        /// </summary>
        public SeriesPoint() : this(0.0, 0.0)
        {
        }

        public SeriesPoint(double x, double y)
        {
            this.X = x;
            this.Y = y;
        }

        public SeriesPoint(SeriesPoint pointToCopy) : this(pointToCopy.X, pointToCopy.Y)
        {
            // These fields are written directly, so no change events fire and the IsNoResponse
            // setter's link to IsConnected is skipped; DrawingAlignment, IsConnected and Data keep
            // their defaults.
            this._IsMasked = pointToCopy.IsMasked;
            this._IsNoResponse = pointToCopy.IsNoResponse;
        }

        public double X
        {
            get { return _X; }
            set
            {
                // Notifies only on a real change, for both X and Frequency; NaN compares unequal
                // to itself, so assigning NaN notifies every time.
                if (_X != value)
                {
                    _X = value;
                    this.OnPropertyChanged(_XEventArgs);
                    this.OnPropertyChanged(new PropertyChangedEventArgs("Frequency"));
                }
            }
        }

        public double Y
        {
            get { return _Y; }
            set
            {
                if (_Y != value)
                {
                    _Y = value;
                    this.OnPropertyChanged(_YEventArgs);
                    this.OnPropertyChanged(new PropertyChangedEventArgs("Intensity"));
                }
            }
        }
        /// <summary>
        /// Controls where this Point is drawn on the Canvas where it is being rendered (Bottom Left Corner or Center Of Circle).
        /// </summary>
        public DrawingAlignment DrawingAlignment
        {
            get { return _DrawingAlignment; }
            set
            {
                if (_DrawingAlignment != value)
                {
                    _DrawingAlignment = value;
                    this.OnPropertyChanged(_DrawingAlignmentEventArgs);
                }
            }
        }

        public Boolean IsConnected
        {
            get { return _IsConnected; }
            set
            {
                if (_IsConnected != value)
                {
                    _IsConnected = value;
                    this.OnPropertyChanged(_IsConnectedEventArgs);
                }
            }
        }

        public Object Data
        {
            get { return _Data; }
            set
            {
                // Unlike X, Y, DrawingAlignment and IsConnected, this setter and the two flag
                // setters below notify even when the value is unchanged.
                _Data = value;
                this.OnPropertyChanged(_DataEventArgs);
            }
        }

        public Boolean IsMasked
        {
            get { return _IsMasked; }
            set
            {
                _IsMasked = value;
                this.OnPropertyChanged(_IsMaskedEventArgs);
            }
        }

        public Boolean IsNoResponse
        {
            get { return _IsNoResponse; }
            set
            {
                _IsNoResponse = value;
                // A no-response point is drawn unconnected; IsConnected's own event fires first,
                // and only if its value actually changes.
                IsConnected = !value;
                this.OnPropertyChanged(_IsNoResponseEventArgs);
            }
        }

        public short Frequency
        {
            // The cast drops the fraction toward zero, e.g. X = 440.7 reads as 440 and -3.9 as -3.
            get { return (short)_X; }
            // Routed through X so the change check and both the X and Frequency notifications
            // apply.
            set { X = value; }
        }

        public double Intensity
        {
            get { return _Y; }
            set { Y = value; }
        }

        #region INotifyPropertyChange implementation

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(PropertyChangedEventArgs eventArgs)
        {
            // Copying to a local stops another thread that unsubscribes from nulling the delegate
            // between the check and the call.
            var handler = this.PropertyChanged;
            if (handler != null)
			{
                handler(this, eventArgs);
			}
        }

        #endregion // INotifyPropertyChange implementation
    }
}

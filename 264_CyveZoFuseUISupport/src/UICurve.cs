/*
 * Wraps a SysCurve for chart display, adding display flags and a stroke brush chosen from curve
 * type, input level and ear side. Reading UIPoints builds a fresh list of UICurvePoint wrappers
 * over cloned base points and subscribes to each one. When a wrapper's Intensity changes, the
 * handler writes the value back into the matching base point and raises a Reset CollectionChanged
 * so the chart redraws. Limits, interpolation and read-only curve data are forwarded to the
 * wrapped SysCurve.
 */
using System;
using System.ComponentModel;
using System.Collections.Specialized;
using System.Collections.Generic;
using System.Windows.Media;
using CyveZo.Fuse.Common;

namespace CyveZo.Fuse.UI.Support
{

    public class UICurve : INotifyCollectionChanged
    {
        #region CTORS

        public UICurve(SysCurve baseCurve, EarSide side, InputLevels level)
            :this(baseCurve, side)
        {
            _Level = level;
        }

        /// <summary>
        /// The base curve must be assigned before SetDefaultCurveDisplayOptions runs, because that
        /// method switches on its Type.
        /// </summary>
        public UICurve(SysCurve baseCurve, EarSide side)
        {
            _SysCurve = baseCurve;
            _Side = side;
            this.SetDefaultCurveDisplayOptions();
        }

        #endregion

        #region VARS

        private SysCurve _SysCurve;
        private EarSide _Side;
        /// <summary>
        /// Used only to pick the default stroke; it keeps the enum's default value when the
        /// two-argument constructor is used.
        /// </summary>
        private InputLevels _Level;
        private Brush _CurveStroke = null;
        /// <summary>
        /// Holds the list last returned by UIPoints, so its handlers can be detached when the list
        /// is rebuilt.
        /// </summary>
        private ObservableList<UICurvePoint> _Points;

        #endregion



        #region PROPS

        public bool DisplaySymbols { get; set; }

        public bool DisplayCurveLine { get; set; }

        public bool DisplayAsBarChart { get; set; }

        public bool IsVisible { get; set; }

        public string HeaderText { get; set; }

        public int CurveStrokeThickness { get; set; }

        public DoubleCollection CurveStrokeDashArray { get; set; }

        public SysCurve GetBaseSysCurve()
        {
            return _SysCurve;
        }


        #region LIMITS

        /// <summary>
        /// Write-only: assigning forwards the value to the base curve's ApplyMaxLimit, and
        /// ApplyMinLimit below does the same for the minimum.
        /// </summary>
        public double ApplyMaxLimit
        {

            set
            {
                _SysCurve.ApplyMaxLimit(value);
            }
        }



        public double ApplyMinLimit
        {
            set
            {
                _SysCurve.ApplyMinLimit(value);
            }
        }



        #endregion

        public List<double> AssignedFrequencies
        {
            get
            {
                return _SysCurve.AssignedFrequencies;
            }
        }

        public EarSide Side
        {
            get
            {
                return _Side;
            }
        }

        /// <summary>
        /// Reads the level from the base curve, not the _Level passed to the constructor.
        /// </summary>
        public InputLevels SoundInputLevel
        {
            get
            {
                return _SysCurve.SoundInputLevel;
            }

        }

        public CurveTypes Type
        {
            get
            {
                return _SysCurve.Type;
            }

        }

        public void Interpolate()
        {
            _SysCurve.Prepare();
        }
        #endregion


        public Brush CurveStroke
        {
            get
            {
                // Computed lazily and cached; assigning null through the setter makes the next
                // read recompute the default from type, level and side.
                if (_CurveStroke == null)
                {
                    _CurveStroke = ChartSymbols.GetDefaultCurveStroke(_SysCurve.Type, _Level, _Side);
                }
                return _CurveStroke;
            }
            set
            {
                _CurveStroke = value;
            }
        }

        private void SetDefaultCurveDisplayOptions()
        {
            DisplaySymbols = true;
            DisplayCurveLine = true;
            DisplayAsBarChart = false;
            IsVisible = true;


            // Only MPO curves change a default here: they show symbols without a connecting line.
            switch (_SysCurve.Type)
            {
                
                case CurveTypes.MPO:
                    DisplayCurveLine = false;
                    break;
            }



        }

        #region POINTS

        public ObservableList<UICurvePoint> UIPoints
        {
            get
            {
                // Each read returns a new list, and detaching first means points in an earlier
                // list no longer write back to the base curve.
                this.RemovePointHandlers();

                _Points = new ObservableList<UICurvePoint>();
                
                foreach (KeyValuePair<double, SysCurvePoint> pt in _SysCurve.Pairs)
                {
                    // Each wrapper gets a clone, so an edit changes the clone first and reaches
                    // the base point only through aPoint_PropertyChanged.
                    UICurvePoint aPoint = new UICurvePoint(this.Type, _Side, pt.Value.Clone());
                    aPoint.PropertyChanged += new PropertyChangedEventHandler(aPoint_PropertyChanged);
                    _Points.Add(aPoint);
                }

                return _Points;
            }
        }

        /// <summary>
        /// This is necessary otherwise an instance of a point's property changed handler will be left orphaned when assigning a new collection of points, as in the UIPoints property.
        /// </summary>
        private void RemovePointHandlers()
        {
            if (_Points != null) 
            {
                foreach (UICurvePoint aPoint in _Points)
                {
                    // Removal works with a freshly created delegate because delegates with the
                    // same target and method compare equal.
                    aPoint.PropertyChanged -= new PropertyChangedEventHandler(aPoint_PropertyChanged);
                }
            }
        }


        /// <summary>
        /// Example: a wrapper at frequency 1000 set to intensity 40 while the base point holds 35
        /// copies 40 into the base point and raises Reset; if the base already holds 40, nothing is
        /// raised.
        /// </summary>
        void aPoint_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            bool notify = false;
            // Exact type comparison, so senders of a type derived from UICurvePoint are ignored.
            if (sender.GetType() == typeof(UICurvePoint))
            {
                UICurvePoint uiPoint = (sender as UICurvePoint);

                SysCurvePoint sysCurvePoint = _SysCurve.Pairs[uiPoint.Frequency];

                if (sysCurvePoint != null)
                {
                    if (sysCurvePoint.Intensity != uiPoint.Intensity)
                    {
                        sysCurvePoint.Intensity = uiPoint.Intensity;//update base point, then notify
                        notify = true;
                    }
                }


            }

            if (notify)
            {
                Notify();
            }

        }

        #endregion


        /// <summary>
        /// Event raised when curve points are assigned/reassigned (responsible for updating a chart's visible curve)
        /// </summary>
        public event NotifyCollectionChangedEventHandler CollectionChanged;
  
        /// <summary>
        /// Method raises the CollectionChanged event
        /// </summary>
        /// <param name="e">Arguments of the event being raised</param>
        public void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            if (CollectionChanged != null)
                CollectionChanged(this, e);
        }

        private void Notify()
        {
            // Reset tells listeners to reread the whole curve rather than a single changed item.
            this.OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }
    }
}

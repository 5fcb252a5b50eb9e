/*
 * Holds the curve type, input level, curve name ID and SysCurve that together describe one curve.
 * It raises PropertyChanged for each property so that listeners learn of every change. The
 * constructors come in pairs, and the shorter form of each pair passes the shared default
 * frequency list to the longer form. Each long constructor sets the type and the level first. It
 * then keeps the given SysCurve, or builds one from the frequencies and those two values.
 */
using CyveZo.Fuse.Common;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;

namespace CyveZo.Fuse.UI.CustomControls
{
    public class CurveTypeName : INotifyPropertyChanged
    {
        /// <summary>
        /// These are the default frequencies for constructors that take no frequency list: 11
        /// values from 125 to 8000, shared by all instances. The constructors only read this list,
        /// through ToArray.
        /// </summary>
        private static readonly List<double> _Frequencies = new List<double> {125, 250, 500, 750, 1000, 1500, 2000, 3000, 4000, 6000, 8000};

        private List<double> _DisplayableFrequencies;
        private InputLevels _InputLevel;
        private CurveTypes _CurveType;
        private SysCurve _SysCurve;
        private string _CurveNameId;

        #region Properties
        /// <summary>
        /// Frequencies that have to be displayed
        /// </summary>
        public List<double> DisplayableFrequencies
        {
            get
            {
                return _DisplayableFrequencies;
            }
            set
            {
                _DisplayableFrequencies = value;
                // The event is raised on every assignment, even when the new value equals the old
                // one, so listeners may see repeated notifications.
                OnPropertyChanged(_DisplayableFrequenciesEventArgs);
            }
        }

        /// <summary>
        /// Input Level
        /// </summary>
        public InputLevels InputLevel
        {
            get
            {
                return _InputLevel;
            }
            set
            {
                _InputLevel = value;
                OnPropertyChanged(_InputLevelEventArgs);
            }
        }

        /// <summary>
        /// XMl curve type
        /// </summary>
        public CurveTypes CurveType
        {
            get
            {
                return _CurveType;
            }
            set
            {
                _CurveType = value;
                OnPropertyChanged(_CurveTypeEventArgs);
            }
        }

        /// <summary>
        /// System Curve
        /// </summary>
        public SysCurve SysCurve
        {
            get
            {
                return _SysCurve;
            }
            set
            {
                _SysCurve = value;
                OnPropertyChanged(_SysCurveEventArgs);
            }
        }

        /// <summary>
        /// Curve name ID
        /// </summary>
        public string CurveNameId
        {
            get
            {
                return _CurveNameId;
            }
            set
            {
                _CurveNameId = value;
                OnPropertyChanged(_CurveNameIdEventArgs);
            }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Constructor
        /// </summary>
        public CurveTypeName(CurveTypes curveType, SysCurve sysCurve, string curveNameId)
            : this(_Frequencies, curveType, sysCurve, curveNameId)
        {
            // nothing to do
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public CurveTypeName(List<double> displayableFrequencies, CurveTypes curveType, SysCurve sysCurve, string curveNameId)
        {
            // CurveType must be set before the SysCurve is built below, because that call reads
            // the property and not the parameter.
            CurveType = curveType;
            // Without an input level argument, the level is always the third (loud) level.
            InputLevel = InputLevels.DB80;
            CurveNameId = curveNameId;

            // A supplied SysCurve is kept as it is, and its type and level are not compared with
            // this object's. A new curve is built only when the argument is null. If
            // displayableFrequencies is also null, ToArray throws ArgumentNullException.
            if (sysCurve == null)
            {
                // ToArray copies the list, so later edits to the caller's list do not reach this
                // SysCurve.
                SysCurve = new SysCurve(displayableFrequencies.ToArray(), CurveType, InputLevel);
            }
            else
            {
                SysCurve = sysCurve;
            }
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public CurveTypeName(InputLevels inputLevel, SysCurve sysCurve, string curveNameId)
            : this(_Frequencies, inputLevel, sysCurve, curveNameId)
        {
            // nothing to do
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public CurveTypeName(List<double> displayableFrequencies, InputLevels inputLevel, SysCurve sysCurve, string curveNameId)
        {
            InputLevel = inputLevel;
            // This overload has no curve type argument, so the type is fixed to Nominal while the
            // level comes from the caller.
            CurveType = CurveTypes.Nominal;
            CurveNameId = curveNameId;

            if (sysCurve == null)
            {
                SysCurve = new SysCurve(displayableFrequencies.ToArray(), CurveType, InputLevel);
            }
            else
            {
                SysCurve = sysCurve;
            }
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public CurveTypeName(CurveTypes curveType, InputLevels inputLevel, SysCurve sysCurve, string curveNameId)
            : this(_Frequencies, curveType, inputLevel, sysCurve, curveNameId)
        {
            // nothing to do
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public CurveTypeName(List<double> displayableFrequencies, CurveTypes curveType, InputLevels inputLevel, SysCurve sysCurve, string curveNameId)
        {
            // Both the type and the level come from the caller here. They are assigned before
            // SysCurve so that a newly built curve uses them.
            CurveType = curveType;
            InputLevel = inputLevel;
            CurveNameId = curveNameId;

            if (sysCurve == null)
            {
                SysCurve = new SysCurve(displayableFrequencies.ToArray(), CurveType, InputLevel);
            }
            else
            {
                SysCurve = sysCurve;
            }
        }

        #endregion

        #region IPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Each argument object is created once per property and reused on every notification, so
        /// raising a change allocates nothing. Each string matches its property's name, which is
        /// how listeners tell the properties apart.
        /// </summary>
        public static readonly PropertyChangedEventArgs _DisplayableFrequenciesEventArgs = new PropertyChangedEventArgs("DisplayableFrequencies");
        public static readonly PropertyChangedEventArgs _InputLevelEventArgs = new PropertyChangedEventArgs("InputLevel");
        public static readonly PropertyChangedEventArgs _CurveTypeEventArgs = new PropertyChangedEventArgs("CurveType");
        public static readonly PropertyChangedEventArgs _SysCurveEventArgs = new PropertyChangedEventArgs("SysCurve");
        public static readonly PropertyChangedEventArgs _CurveNameIdEventArgs = new PropertyChangedEventArgs("CurveNameId");

        protected void OnPropertyChanged(PropertyChangedEventArgs eventArgs)
        {
            // With no subscribers the event is null and nothing happens. No handler can be
            // attached while a constructor runs, so the setters called from the constructors
            // notify no one.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, eventArgs);
            }
        }
        #endregion
    }
}

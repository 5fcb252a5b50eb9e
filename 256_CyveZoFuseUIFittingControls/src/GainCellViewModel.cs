using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using CyveZo.Fuse.UI.GainGridControl;
using CyveZo.Fuse.Common;
using CyveZo.Fuse.DeviceManager.UI.ViewModels;

namespace CyveZo.Fuse.UI.FittingControls
{
    public class GainCellViewModel : BaseNotifyViewModel, IGainCell
    {
        #region LocalConstants

        private static class LocalConstants
        {
            public static readonly string Intensity = nameof(SysCurvePoint.Intensity);
        }

        #endregion

        private object _Content = string.Empty;

        private bool _IsEnabled = true;

        private List<IGainCell> _Children = new List<IGainCell>();

        private string _AncestorsGroup = String.Empty;

        /// <summary>
        ///     Constructor
        /// </summary>
        public GainCellViewModel()
        {
        }

        /// <summary>
        ///     Bound point object
        /// </summary>
        public SysCurvePoint BoundPoint
        {
            get { return _BoundPoint; }
            set
            {
                // Detaching from the previous point means a replaced point can no longer change
                // this cell.
                UnassignPoint(_BoundPoint);
                _BoundPoint = value;
                SetupNewPoint(_BoundPoint);
            }
        }

        /// <summary>
        ///     Gets and sets the content of the cell
        /// </summary>
        public object Content
        {
            get { return _Content; }
            set
            {
                // Don't update the view when the new string content is equal
                // to the old content... Some of the conversions will lead to 
                // content that can not really be seen by the user due to rounding,
                // and therefore updating them will just generate flickering in the UI.
                if (_Content == null || value == null || _Content.ToString() != value.ToString())
                {
                    ChangeAndNotifyPropertyChanged(ref _Content, value, () => Content);
                }
            }
        }

        /// <summary>
        ///     Indicates if this is a header
        /// </summary>
        public bool IsHeader
        {
            get { return _IsHeader; }
            set { ChangeAndNotifyPropertyChanged(ref _IsHeader, value, () => IsHeader); }
        }

        /// <summary>
        ///     Indicates if this is enabled
        /// </summary>
        public bool IsEnabled
        {
            get { return _IsEnabled; }
            set { ChangeAndNotifyPropertyChanged(ref _IsEnabled, value, () => IsEnabled); }
        }

        /// <summary>
        ///     Indicates if the cell is readonly
        /// </summary>
        public bool IsReadOnly
        {
            get { return _IsReadOnly; }
            set { ChangeAndNotifyPropertyChanged(ref _IsReadOnly, value, () => IsReadOnly); }
        }

        /// <summary>
        ///     Gets and sets the row number where the cell is supposed to be located
        /// </summary>
        public int Row
        {
            get { return _Row; }
            set { ChangeAndNotifyPropertyChanged(ref _Row, value, () => Row); }
        }

        /// <summary>
        ///     Gets and sets the column number where the cell is supposed to be located
        /// </summary>
        public int Column
        {
            get { return _Column; }
            set { ChangeAndNotifyPropertyChanged(ref _Column, value, () => Column); }
        }

        /// <summary>
        ///     Child cells which should be accesible upon invoking 
        ///     this cell with a modifier...
        /// </summary>
        public List<IGainCell> Children
        {
            get { return _Children; }
            set { ChangeAndNotifyPropertyChanged(ref _Children, value, () => Children); }
        }

        /// <summary>
        ///     Identifies ancestors group, it is used to select all ancestors of the given group
        /// </summary>
        public string AncestorsGroup
        {
            get { return _AncestorsGroup; }
            set { ChangeAndNotifyPropertyChanged(ref _AncestorsGroup, value, () => AncestorsGroup); }
        }

        /// <summary>
        /// The value of the cell
        /// </summary>
        public double Value
        {
            get { return _Value; }
            set
            {
                _Value = value;
                // Header cells keep their own content, and the value is stored without changing
                // the text.
                if (!IsHeader) Content = GetStringFromValue();
            }
        }

        /// <summary>
        ///     Indicates if this cell is selected
        /// </summary>
        public bool IsSelected
        {
            get { return _IsSelected; }
            set { ChangeAndNotifyPropertyChanged(ref _IsSelected, value, () => IsSelected); }
        }

        /// <summary>
        ///     Indicates if the content is a number and has no decimals
        /// </summary>
        public bool HasIntValue
        {
            get { return _HasIntValue; }
            set
            {
                _HasIntValue = value;
                if (!IsHeader) Content = GetStringFromValue();
            }
        }

        /// <summary>
        ///     Specifies what kind of curve type this cell belongs to
        /// </summary>
        public CurveTypes CurveType
        {
            get { return _CurveType; }
            set { ChangeAndNotifyPropertyChanged(ref _CurveType, value, () => CurveType); }
        }

        /// <summary>
        ///     Specifies what kind of input level this cell belongs to
        /// </summary>
        public InputLevels InputLevel
        {
            get { return _InputLevel; }
            set { ChangeAndNotifyPropertyChanged(ref _InputLevel, value, () => InputLevel); }
        }

        #region Operation methods

        /// <summary>
        ///     Setup the cell with the new point
        /// </summary>
        private void SetupNewPoint(SysCurvePoint point)
        {
            // The value is read before the handler is attached. Removing first keeps a single
            // subscription if the same point is assigned again.
            Value = GetValue(point);
            UnassignPoint(point);
            AssignPoint(point);
        }

        /// <summary>
        ///     Assign handlers for the new point
        /// </summary>
        private void AssignPoint(SysCurvePoint point)
        {
            if (point != null)
            {
                point.PropertyChanged += OnPointPropertyChanged;
            }
        }

        /// <summary>
        ///     Unassign the handlers from the old point
        /// </summary>
        private void UnassignPoint(SysCurvePoint point)
        {
            if (point != null)
            {
                point.PropertyChanged -= OnPointPropertyChanged;
            }
        }

        /// <summary>
        ///     Calculates the string from the actual unrounded double value...
        /// </summary>
        /// <returns></returns>
        private string GetStringFromValue()
        {
            // Only text content is reformatted. Header or non-string content comes back unchanged,
            // and Content is reassigned to the same object.
            string result = Content as string;
            if (result != null)
            {
                if (HasIntValue)
                    result = Math.Round(Value, 0, MidpointRounding.AwayFromZero).ToString(CultureInfo.CurrentCulture);
                else
                    result = Math.Round(Value, 1, MidpointRounding.AwayFromZero).ToString("0.0", CultureInfo.CurrentCulture);
            }
            return result;
        }

        /// <summary>
        ///     Gets the intensity of the given point, or 0 if there is no point
        /// </summary>
        private double GetValue(SysCurvePoint point)
        {
            double result = 0;
            if (point != null)
                result = point.Intensity;
            return result;
        }

        #endregion

        #region Event handlers

        /// <summary>
        ///     Relays the point property changed notifications
        /// </summary>
        private void OnPointPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only Intensity changes refresh the cell. The value is read from the current
            // BoundPoint, not from the sender.
            if (e.PropertyName == LocalConstants.Intensity) Value = GetValue(BoundPoint);
        }

        #endregion

        #region Override of the BaseNotifyViewModel

        protected override void ClearResourses()
        {
            // Detaching the handler stops the point from keeping this cell alive after it is
            // disposed.
            UnassignPoint(BoundPoint);
            base.ClearResourses();
        }

        #endregion

        /// <summary>
        /// The value shown in the cell
        /// </summary>
        private double _Value;

        /// <summary>
        /// Indicates if the cell is selected
        /// </summary>
        private bool _IsSelected;

        /// <summary>
        /// Indicates if the cell has only integer values
        /// </summary>
        private bool _HasIntValue;

        /// <summary>
        /// Specifies the curve type this cell belongs to
        /// </summary>
        private CurveTypes _CurveType;

        /// <summary>
        /// Specifies the input level this cell belongs to
        /// </summary>
        private InputLevels _InputLevel;

        /// <summary>
        /// Indicates if the cell represents a header
        /// </summary>
        private bool _IsHeader;

        /// <summary>
        /// Indicates if the cell is readonly
        /// </summary>
        private bool _IsReadOnly;

        /// <summary>
        /// Indicates what row is the cell located in
        /// </summary>
        private int _Row;

        /// <summary>
        /// Indicates what column is the cell located in
        /// </summary>
        private int _Column;

        /// <summary>
        /// The bound point this cell is collecting data from
        /// </summary>
        private SysCurvePoint _BoundPoint;
    }
}

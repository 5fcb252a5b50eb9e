/*
 * Models one cell of a curve grid, keeping a numeric CellValue and its display string Text in step
 * according to DisplayType. Setting CellValue rebuilds the text through UpdateTextValue, and
 * setting Text reparses the number through UpdateCellValue. Each direction writes the other side's
 * backing field directly, so the two setters never call each other, and then raises both
 * notifications.
 */
using System;
using System.Runtime.CompilerServices;
using System.Globalization;
using CyveZo.Fuse.Common;

namespace CyveZo.Fuse.UI.CustomControls
{
    public class CurveCell : System.ComponentModel.INotifyPropertyChanged
    {
        public ObjectName Header { get; set; }

        public int Column { get; set; }

        public int Row { get; set; }

        public InputLevels CellInputLevel { get; set; }

        public CurveTypes CellCurveType { get; set; }

        public bool IsRowHeaderCell { get; set; }

        public bool IsColHeaderCell { get; set; }

        private Type _DisplayType;
        public Type DisplayType
        {
            get { return _DisplayType; }
            // Reformats the current value for the new type, but this setter raises only the
            // DisplayType notification.
            set
            {
                _DisplayType = value;
                OnPropertyChanged("DisplayType");
                UpdateTextValue();
            }
        }

        private double _CellValue;
        public double CellValue
        {
            get { return _CellValue; }
            // The equality check suppresses repeat notifications. With int display, 2.5 becomes
            // Text "3" and -2.5 becomes "-3".
            set
            {
                if (_CellValue != value)
                {
                    _CellValue = value;
                    OnPropertyChanged("CellValue");
                    UpdateTextValue();
                    OnPropertyChanged("Text");
                }
            }
        }

        private string _Text;
        public string Text
        {
            get { return _Text; }
            // The typed string is kept as entered, not reformatted. With int display, "4.7" fails
            // int.TryParse, so CellValue becomes 0 while Text stays "4.7".
            set
            {
                if (_Text != value)
                {
                    _Text = value;
                    OnPropertyChanged("Text");
                    UpdateCellValue();
                    OnPropertyChanged("CellValue");
                }
            }
        }

        private bool _IsSelected;
        public bool IsSelected
        {
            get { return _IsSelected; }
            set
            {
                _IsSelected = value;
                OnPropertyChanged("IsSelected");
            }
        }

        private bool _IsReadOnly;
        public bool IsReadOnly
        {
            get { return _IsReadOnly; }
            set
            {
                _IsReadOnly = value;
                OnPropertyChanged("IsReadOnly");
            }
        }

        private bool _IsEnabled;
        public bool IsEnabled
        {
            get { return _IsEnabled; }
            set
            {
                _IsEnabled = value;
                OnPropertyChanged("IsEnabled");
            }
        }

        public CurveCell()
        {
            this.IsEnabled = true;
            // Setting DisplayType here also formats the initial value 0, so a new cell starts with
            // Text "0".
            this.DisplayType = typeof(int);
            this.CellInputLevel = InputLevels.DB50;
            this.CellCurveType = CurveTypes.Gain;
        }

        /// <summary>
        /// With double display, 1.25 rounds away from zero to 1.3 and shows as "1.3". For any other
        /// DisplayType, _Text is left unchanged.
        /// </summary>
        public void UpdateTextValue()
        {
            if (DisplayType == typeof(int))
                _Text = Math.Round(_CellValue, 0, MidpointRounding.AwayFromZero).ToString(CultureInfo.CurrentCulture);
            else if (DisplayType == typeof(double))
                _Text = Math.Round(_CellValue, 1, MidpointRounding.AwayFromZero).ToString("0.0", CultureInfo.CurrentCulture);
        }

        /// <summary>
        /// Null or unparsable text gives 0. Parsing uses the current culture, matching the
        /// formatting in UpdateTextValue.
        /// </summary>
        public void UpdateCellValue()
        {
            if (DisplayType == typeof(int))
            {
                int i = 0;
                if (int.TryParse(Text, out i))
                    _CellValue = i;
                else
                    _CellValue = 0;
            }
            else if (DisplayType == typeof(double))
            {
                double d = 0.0;
                if (double.TryParse(Text, out d))
                    _CellValue = d;
                else
                    _CellValue = 0;
            }
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Does nothing when no handler is attached.
        /// </summary>
        public void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }
    }
}

using System;
using System.ComponentModel;
using System.Windows.Media;
using CyveZo.Fuse.Common;

namespace CyveZo.Fuse.ADLEVFTCommon
{
    /// <summary>
    /// One bar of a logged-data chart: its id and name, where it stands (X) and the share or value
    /// logged for it (Y).
    /// </summary>
    public class ADLDataPoint : ICloneable, INotifyPropertyChanged
    {
        private string _ID;
        private ObjectName _Name;
        private int _XValue;
        private int _YValue;
        private Color _Color;
        private double _Width;
        private double _Height;
        private int _HIPosition;
        private string _Description;

        /// <summary>
        /// Raised when a value changes, so a chart showing the point draws it again.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        public string ID { get { return _ID; } set { _ID = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("ID")); } }

        public ObjectName Name { get { return _Name; } set { _Name = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Name")); } }

        public int XValue { get { return _XValue; } set { _XValue = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("XValue")); } }

        public int YValue { get { return _YValue; } set { _YValue = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("YValue")); } }

        public Color Color { get { return _Color; } set { _Color = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Color")); } }

        public double Width { get { return _Width; } set { _Width = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Width")); } }

        public double Height { get { return _Height; } set { _Height = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Height")); } }

        /// <summary>
        /// Where the instrument logs this point.
        /// </summary>
        public int HIPosition { get { return _HIPosition; } set { _HIPosition = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("HIPosition")); } }

        public string Description { get { return _Description; } set { _Description = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Description")); } }

        public object Clone()
        {
            return Copy(this);
        }

        public static ADLDataPoint Copy(ADLDataPoint point)
        {
            return new ADLDataPoint { ID = point.ID, Name = point.Name, XValue = point.XValue, YValue = point.YValue, Color = point.Color, Width = point.Width, Height = point.Height, HIPosition = point.HIPosition, Description = point.Description };
        }

        /// <summary>
        /// One point for two classes: the first's place, name and colour, the two values summed.
        /// </summary>
        public static ADLDataPoint Combine(ADLDataPoint first, ADLDataPoint second)
        {
            ADLDataPoint point = Copy(first);
            point.YValue = first.YValue + second.YValue;
            return point;
        }
    }
}

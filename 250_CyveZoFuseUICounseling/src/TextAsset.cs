/*
 * Describes one formatted piece of text: its localized text, foreground brush, font weight and
 * size, margin, bullet visibility, row, column and span values, alignments and maximum width.
 * Parse reads these from XML attributes. It converts color, weight, visibility and alignment words
 * into WPF values and keeps the rest as the strings written. GetElement writes the text, weight,
 * size, margin, visibility, row, column, spans, alignments and max width back as attributes. Every
 * property setter raises PropertyChanged unconditionally, so each attribute that Parse applies
 * produces a notice.
 */
using System;
using System.Xml.Linq;

using System.Windows;
using System.Windows.Media;

using System.ComponentModel;

using CyveZo.Fuse.Common;
using CyveZo.Fuse.Config;
using CyveZo.Fuse.Library.StringService;

namespace CyveZo.Fuse.UI.Counseling
{
    public class TextAsset : INotifyPropertyChanged
    {
        private ObjectName _Text;
        private FontWeight _Weight = FontWeights.Normal;
        /// <summary>
        /// Size, Margin, Row, Column, the spans and MaxWidth are held as strings exactly as read
        /// and are not validated here; their defaults are 0, with the spans at 1.
        /// </summary>
        private string _Size = PropertyValues.Zero;
        private string _Margin = PropertyValues.Zero;
        private Visibility _BulletVisibility = Visibility.Collapsed;
        private string _Row = PropertyValues.Zero;
        private string _Column = PropertyValues.Zero;
        private string _RowSpan = PropertyValues.One;
        private string _ColumnSpan = PropertyValues.One;
        /// <summary>
        /// Unset alignments keep the enum defaults, Top and Left.
        /// </summary>
        private VerticalAlignment _VerticalAlignment;
        private HorizontalAlignment _HorizontalAlignment;
        private string _MaxWidth = PropertyValues.Zero;
        /// <summary>
        /// Black unless a Foreground attribute is parsed.
        /// </summary>
        private Brush _Foreground = Brushes.Black;
        private readonly IStringServiceManager _StringServiceManager;
        /// <summary>
        /// Lowercase words that Parse compares against lowercased attribute values, plus the
        /// default strings for the numeric fields.
        /// </summary>
        private static class PropertyValues
        {
            public const string Normal = "normal";
            public const string Visible = "visible";
            public const string Top = "top";
            public const string Bottom = "bottom";
            public const string Center = "center";
            public const string Stretch = "stretch";
            public const string Left = "left";
            public const string Right = "right";
            public const string One = "1";
            public const string Zero = "0";
        }
        /// <summary>
        /// Names passed with each change notice; they are public, so listeners can match them.
        /// </summary>
        public static class PropertyNames
        {
            public const string Text = "Text";
            public const string Size = "Size";
            public const string Weight = "Weight";
            public const string Margin = "Margin";
            public const string BulletVisibility = "BulletVisibility";
            public const string Row = "Row";
            public const string Column = "Column";
            public const string RowSpan = "RowSpan";
            public const string ColumnSpan = "ColumnSpan";
            public const string HorizontalAlignment = "HorizontalAlignment";
            public const string VerticalAlignment = "VerticalAlignment";
            public const string MaxWidth = "MaxWidth";
            public const string Foreground = "Foreground";
        }

        public TextAsset()
            : this(null)
        {
           
        }
        /// <summary>
        /// The string service comes from the ConfigMan singleton and is used by Parse to resolve
        /// Text.
        /// </summary>
        public TextAsset(ObjectName text)
        {
            _Text = text;
            _StringServiceManager = ConfigMan.Instance.StrServiceManager;
        }

        public ObjectName Text
        {
            get
            {
                return _Text;
            }
            set
            {
                _Text = value;
                NotifyChange(PropertyNames.Text);
            }
        }

        public Brush Foreground
        {
            get
            {
                return _Foreground;
            }
            set
            {
                _Foreground = value;
                NotifyChange(PropertyNames.Foreground);
            }
        }

        public FontWeight Weight
        {
            get
            {
                return _Weight;
            }
            set
            {
                _Weight = value;
                NotifyChange(PropertyNames.Weight);
            }
        }

        public string Size
        {
            get
            {
                return _Size;
            }
            set
            {
                _Size = value;
                NotifyChange(PropertyNames.Size);
            }
        }

        public string Margin
        {
            get
            {
                return _Margin;
            }
            set
            {
                _Margin = value;
                NotifyChange(PropertyNames.Margin);
            }
        }

        public Visibility BulletVisibility
        {
            get
            {
                return _BulletVisibility;
            }
            set
            {
                _BulletVisibility = value;
                NotifyChange(PropertyNames.BulletVisibility);
            }
        }

        public string Row
        {
            get
            {
                return _Row;
            }
            set
            {
                _Row = value;
                NotifyChange(PropertyNames.Row);
            }
        }

        public string Column
        {
            get
            {
                return _Column;
            }
            set
            {
                _Column = value;
                NotifyChange(PropertyNames.Column);
            }
        }

        public string RowSpan
        {
            get
            {
                return _RowSpan;
            }
            set
            {
                _RowSpan = value;
                NotifyChange(PropertyNames.RowSpan);
            }
        }

        public string ColumnSpan
        {
            get
            {
                return _ColumnSpan;
            }
            set
            {
                _ColumnSpan = value;
                NotifyChange(PropertyNames.ColumnSpan);
            }
        }

        public VerticalAlignment VerticalAlignment
        {
            get
            {
                return _VerticalAlignment;
            }
            set
            {
                _VerticalAlignment = value;
                NotifyChange(PropertyNames.VerticalAlignment);
            }
        }

        public HorizontalAlignment HorizontalAlignment
        {
            get
            {
                return _HorizontalAlignment;
            }
            set
            {
                _HorizontalAlignment = value;
                NotifyChange(PropertyNames.HorizontalAlignment);
            }
        }

        public string MaxWidth
        {
            get
            {
                return _MaxWidth;
            }
            set
            {
                _MaxWidth = value;
                NotifyChange(PropertyNames.MaxWidth);
            }
        }

        /// <summary>
        /// Attributes are matched by local name and unknown ones are ignored. A conversion that
        /// throws is reported and rethrown, and any attributes already applied stay in place.
        /// </summary>
        public virtual void Parse(XElement source)
        {          
            if (source == null)
            {
                return;
            }

            try
            {
                foreach (var attribute in source.Attributes())
                {
                    var attributeName = attribute.Name.LocalName;
                    switch (attributeName)
                    {
                        case "Text":
                            // The attribute holds a string ID that the string service resolves.
                            Text = _StringServiceManager.GetString(attribute.Value);
                            break;

                        case "Foreground":
                            // ColorConverter accepts named colors and hex forms such as #FF0000;
                            // an unrecognized value throws.
                            var objColor = (Color)System.Windows.Media.ColorConverter.ConvertFromString(attribute.Value);
                            Foreground = new SolidColorBrush(objColor);
                            break;

                        case "Weight":                          
                            // Only normal, in any case, gives Normal; every other value, light
                            // included, becomes Bold.
                            Weight = (attribute.Value.ToLower() == PropertyValues.Normal) ? FontWeights.Normal : FontWeights.Bold;
                            break;

                        case "Size":
                            Size = attribute.Value;
                            break;

                        case "Margin":
                            Margin = attribute.Value;
                            break;

                        case "BulletVisibility":
                            // Only visible, in any case, shows the bullet; anything else collapses
                            // it.
                            BulletVisibility = (attribute.Value.ToLower() == PropertyValues.Visible) ? Visibility.Visible : Visibility.Collapsed;
                            break;

                        case "Row":
                            Row = attribute.Value;
                            break;

                        case "Column":
                            Column = attribute.Value;
                            break;

                        case "RowSpan":
                            RowSpan = attribute.Value;
                            break;

                        case "ColumnSpan":
                            ColumnSpan = attribute.Value;
                            break;
                        case "VerticalAlignment":
                            // Values other than top, bottom, center or stretch leave the current
                            // alignment.
                            switch(attribute.Value.ToLower())
                            {
                                case PropertyValues.Top:
                                    VerticalAlignment = VerticalAlignment.Top;
                                    break;
                                case PropertyValues.Bottom:
                                    VerticalAlignment = VerticalAlignment.Bottom;
                                    break;
                                case PropertyValues.Center:
                                    VerticalAlignment = VerticalAlignment.Center;
                                    break;
                                case PropertyValues.Stretch:
                                    VerticalAlignment = VerticalAlignment.Stretch;
                                    break;
                            }
                            break;
                        case "HorizontalAlignment":
                            // Only left, right and center are recognized; any other value leaves
                            // the current alignment.
                            switch(attribute.Value.ToLower())
                            {
                                case PropertyValues.Left:
                                    HorizontalAlignment = HorizontalAlignment.Left;
                                    break;
                                case PropertyValues.Right:
                                    HorizontalAlignment = HorizontalAlignment.Right;
                                    break;
                                case PropertyValues.Center:
                                    HorizontalAlignment = HorizontalAlignment.Center;
                                    break;
                            }
                            break;
                        case "MaxWidth":
                            MaxWidth = attribute.Value;
                            break;
                    }
                }

            }
            catch (Exception ex)
            {
                CyveZo.Fuse.Support.ExceptionHandler.HandleException(ex);
                throw ex;
            }
          
        }

        /// <summary>
        /// The element name is the runtime type name, so subclasses write their own tag. Text is
        /// stored as its StringID, which Parse resolves again. Enum values are written with
        /// ToString, for example Bold, Collapsed or Center, and Parse lowercases them before
        /// comparing.
        /// </summary>
        protected virtual XElement GetElement()
        {
            string text = (Text == null) ? string.Empty : Text.StringID.ToString();
            // For the two weights Parse produces, ToString gives Normal or Bold, and both read
            // back as the same weight.
            string weight = Weight.ToString();
            string size = Size;
            string margin = Margin;
            string visibility = BulletVisibility.ToString();

            var element = new XElement(this.GetType().Name,
                new XAttribute("Text", text),
                new XAttribute("Weight", weight),
                new XAttribute("Size", size),
                new XAttribute("Margin", margin),
                new XAttribute("BulletVisibility", visibility),
                new XAttribute("Row", Row),
                new XAttribute("RowSpan",RowSpan),
                new XAttribute("Column",Column),
                new XAttribute("ColumnSpan",ColumnSpan),
                new XAttribute("HorizontalAlignment",HorizontalAlignment.ToString()),
                new XAttribute("VerticalAlignment",VerticalAlignment.ToString()),
                new XAttribute("MaxWidth",MaxWidth));

            return element;
        }

        /// <summary>
        /// Subclasses change the output by overriding GetElement.
        /// </summary>
        public virtual XElement ToXML()
        {
            return GetElement();
        }

        #region INotifyPropertyChanged
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged for propertyName; it does nothing without subscribers.
        /// </summary>
        protected void NotifyChange(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        #endregion INotifyPropertyChanged
    }
}

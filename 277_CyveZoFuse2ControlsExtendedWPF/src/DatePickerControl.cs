/*
 * Defines a date-entry control whose look comes from a default style keyed to its own type,
 * exposing the date, label, watermark, date range, editing and orientation settings as dependency
 * properties. Only CurrentLanguage has a change callback: when it changes while a date is set, the
 * date is written twice so that anything observing Value sees a fresh change. Validation errors
 * already attached to the control are reported back through IDataErrorInfo.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace CyveZo.Fuse2.Controls.Extended.WPF
{
    public class DatePickerControl : Control, System.ComponentModel.IDataErrorInfo
    {
        /// <summary>
        /// Value is nullable so that no date need be selected, and bindings on it are two-way
        /// unless the binding says otherwise, so edits flow back to the source.
        /// </summary>
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register("Value"
            ,                                 typeof(DateTime?)
            , typeof(DatePickerControl)
            , new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        /// <summary>
        /// Label and Watermark are typed object, so they can hold text or other content, and both
        /// default to an empty string.
        /// </summary>
        public static readonly DependencyProperty LabelProperty
            = DependencyProperty.Register("Label", typeof(object), typeof(DatePickerControl), new PropertyMetadata(string.Empty));

        public static readonly DependencyProperty WatermarkProperty
            = DependencyProperty.Register("Watermark", typeof(object), typeof(DatePickerControl), new PropertyMetadata(string.Empty));

        public static readonly DependencyProperty MinDateProperty
            = DependencyProperty.Register("MinDate", typeof(DateTime), typeof(DatePickerControl), new PropertyMetadata(new DateTime(1900, 4, 30)));

        public static readonly DependencyProperty MaxDateProperty
            = DependencyProperty.Register("MaxDate", typeof(DateTime), typeof(DatePickerControl), new PropertyMetadata(DateTime.MaxValue));

        public static readonly DependencyProperty IsEditableProperty
            = DependencyProperty.Register("IsEditable", typeof(bool), typeof(DatePickerControl), new PropertyMetadata(true));

        public static readonly DependencyProperty ClearIfMinProperty
            = DependencyProperty.Register("ClearIfMin", typeof(bool), typeof(DatePickerControl), new PropertyMetadata(true));

        public static readonly DependencyProperty OrientationProperty
            = DependencyProperty.Register("Orientation", typeof(System.Windows.Controls.Orientation), typeof(DatePickerControl), new PropertyMetadata(Orientation.Vertical));

        public static readonly DependencyProperty CurrentLanguageProperty
                   = DependencyProperty.Register("CurrentLanguage", typeof(string), typeof(DatePickerControl)
                   , new PropertyMetadata(null, new PropertyChangedCallback(OnCurrentLanguageChanged)));

        /// <summary>
        /// Sets DefaultStyleKey to this type so that WPF looks up the template in a style keyed by
        /// DatePickerControl rather than by a base class.
        /// </summary>
        static DatePickerControl() => DefaultStyleKeyProperty.OverrideMetadata(typeof(DatePickerControl), new FrameworkPropertyMetadata(typeof(DatePickerControl)));

        #region Properties
        public DateTime? Value { get => (DateTime?)GetValue(ValueProperty); set => SetValue(ValueProperty, value); }

        public object Label { get => GetValue(LabelProperty); set => SetValue(LabelProperty, value); }

        public object Watermark { get => GetValue(WatermarkProperty); set => SetValue(WatermarkProperty, value); }

        public DateTime MinDate { get => (DateTime)GetValue(MinDateProperty); set => SetValue(MinDateProperty, value); }

        public DateTime MaxDate { get => (DateTime)GetValue(MaxDateProperty); set => SetValue(MaxDateProperty, value); }

        public bool IsEditable { get => (bool)GetValue(IsEditableProperty); set => SetValue(IsEditableProperty, value); }

        public bool ClearIfMin { get => (bool)GetValue(ClearIfMinProperty); set => SetValue(ClearIfMinProperty, value); }

        public Orientation Orientation { get => (Orientation)GetValue(OrientationProperty); set => SetValue(OrientationProperty, value); }
        #endregion Properties
        public DatePickerControl() { }

        /// <summary>
        /// Runs on every CurrentLanguage change, and a null Value is left untouched.
        /// </summary>
        private static void OnCurrentLanguageChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var datePickerControl = (DatePickerControl)d;
            if (datePickerControl.Value.HasValue)
            {
                var oldValue = datePickerControl.Value.Value;
                // temporarily change it to min so that re rendering will happen
                datePickerControl.Value = DateTime.MinValue;
                // Restoring the saved date raises a second change. Writing the same date straight
                // back without the MinValue step would raise none, because a dependency property
                // only notifies when its value differs. For example, with 5 March set, observers
                // see 5 March, then MinValue, then 5 March.
                datePickerControl.Value = oldValue;
            }
        }

        public string CurrentLanguage { get => (string)GetValue(CurrentLanguageProperty); set => SetValue(CurrentLanguageProperty, value); }

        #region IDataErrorInfo Members
        /// <summary>
        /// The object-level error is always empty, so errors are reported only per property through
        /// the indexer.
        /// </summary>
        public string Error => string.Empty;

        /// <summary>
        /// Ignores columnName, so every property gets the same message: the ErrorContent of the
        /// first WPF validation error on this control, or null when there is no error or its
        /// content is not a string.
        /// </summary>
        public string this[string columnName] => Validation.GetHasError(this) ? Validation.GetErrors(this)[0].ErrorContent as string : null;
        #endregion IDataErrorInfo Members
    }
}

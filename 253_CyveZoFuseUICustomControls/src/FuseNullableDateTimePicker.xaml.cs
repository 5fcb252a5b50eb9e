/*
 * Wraps a date picker in a user control that exposes a nullable Value plus MinDate and MaxDate
 * dependency properties, and can show a chosen default date as empty. The DefaultDateTime and
 * EnableClearDate setters, and the loaded and focus handlers, all run
 * CheckForDefaultValueToClearDisplay. That check either nulls Value when the picker's day matches
 * the default's day, or, with clearing off, refills an empty picker from PreviousValue.
 * PreviousValue is shared state, written by the Value change callback and by the DefaultDateTime
 * setter.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace CyveZo.Fuse.UI.CustomControls
{
	/// <summary>
	/// Interaction logic for FuseNullableDateTimePicker.xaml
	/// </summary>
	public partial class FuseNullableDateTimePicker : UserControl
	{
		public readonly static DependencyProperty ValueProperty = DependencyProperty.Register("Value", typeof(DateTime?), typeof(FuseNullableDateTimePicker), new PropertyMetadata(null, OnValueChanged));
		public readonly static DependencyProperty MinDateProperty = DependencyProperty.Register("MinDate", typeof(DateTime), typeof(FuseNullableDateTimePicker), new PropertyMetadata(DateTime.MinValue));
		public readonly static DependencyProperty MaxDateProperty = DependencyProperty.Register("MaxDate", typeof(DateTime), typeof(FuseNullableDateTimePicker), new PropertyMetadata(DateTime.MaxValue));

		private const string StrId_Err_DateInPast = "4996";

		public DateTime? PreviousValue { get; private set; }

		public DateTime? Value
		{
			get { return (DateTime?)GetValue(ValueProperty); }
			set { SetValue(ValueProperty, value); }
		}

		/// <summary>
		/// Records only non-null old values, so clearing Value to null keeps the last real date
		/// available for the restore in CheckForDefaultValueToClearDisplay.
		/// </summary>
		private static void OnValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			DateTime? previousValue = (DateTime?)e.OldValue;
			var fuseDateTimePicker = d as FuseNullableDateTimePicker;
			if (fuseDateTimePicker != null && previousValue.HasValue)
				fuseDateTimePicker.PreviousValue = previousValue;
		}

		public DateTime MinDate
		{
			get { return (DateTime)GetValue(MinDateProperty); }
			set { SetValue(MinDateProperty, value); }
		}

		public DateTime MaxDate
		{
			get { return (DateTime)GetValue(MaxDateProperty); }
			set { SetValue(MaxDateProperty, value); }
		}

		private DateTime? _DefaultDateTime;

		public DateTime? DefaultDateTime
		{
			get
			{
				return _DefaultDateTime;
			}

			set
			{
				_DefaultDateTime = value;
				// Captures the current Value before it is overwritten; with clearing on, the check
				// below may then immediately null the new default.
				this.PreviousValue = this.Value;
				this.Value = this.DefaultDateTime;

				this.CheckForDefaultValueToClearDisplay();
			}
		}

		private bool _EnableClearDate;

		public bool EnableClearDate
		{
			get
			{
				return _EnableClearDate;
			}

			set
			{
				_EnableClearDate = value;

				this.CheckForDefaultValueToClearDisplay();
			}
		}

		private bool _EnableMinDefaultDate;
		public bool EnableMinDefaultDate
		{
			get { return _EnableMinDefaultDate; }
			set
			{
				if (value == true)
				{
					// Under the ar-SA culture the default minimum is 1900-04-30 instead of
					// 1900-01-01, both built on a Gregorian calendar. Setting false leaves MinDate
					// and DefaultDateTime as they were.
					var defaultMinDateTime = System.Threading.Thread.CurrentThread.CurrentCulture.Name == "ar-SA" ? new DateTime(1900, 04, 30, new System.Globalization.GregorianCalendar()) : new DateTime(1900, 01, 01, new System.Globalization.GregorianCalendar());
					this.MinDate = defaultMinDateTime;
					this.DefaultDateTime = defaultMinDateTime;
				}
				_EnableMinDefaultDate = value;
			}
		}

		public FuseNullableDateTimePicker()
		{
			this.InitializeComponent();
		}

		private void FuseNullableDateTimePicker_Loaded(object sender, RoutedEventArgs e)
		{
			// An unset (NaN) Width gives 100; otherwise the width is truncated, so 150.7 becomes
			// 150.
			this.dateTimePicker.Width = (double.IsNaN(this.Width)) ? 100 : (int)this.Width;
			this.CheckForDefaultValueToClearDisplay();
		}

		private void FuseNullableDateTimePicker_LostFocus(object sender, RoutedEventArgs e)
		{
			this.CheckForDefaultValueToClearDisplay();
		}

		private void FuseNullableDateTimePicker_GotFocus(object sender, RoutedEventArgs e)
		{
			this.CheckForDefaultValueToClearDisplay();
		}

		private void CheckForDefaultValueToClearDisplay()
		{
            if (this.EnableClearDate)
		    {
                // Only the day parts are compared, so a selected 1900-01-01 12:30 matches a
                // default of 1900-01-01 00:00.
                bool emptyObject = ((this.dateTimePicker.SelectedDate != null) && this.DefaultDateTime != null && (this.dateTimePicker.SelectedDate.Value.Date == this.DefaultDateTime.Value.Date));

                if (emptyObject)
                {
                    this.Value = null;
                }
            }
            else
            {
                if (this.dateTimePicker.SelectedDate == null)
                {
                    // If PreviousValue was never recorded, this assigns null and the picker stays
                    // empty.
                    this.dateTimePicker.SelectedDate = this.PreviousValue;
                }
            }
        }
	}
}

/*
 * Holds a numeric range with its step sizes and current value, plus a command and parameter for
 * changes to value, minimum and maximum. Minimum, Maximum, SmallChange, LargeChange and Value each
 * pass a validator to SetProperty. Each validator compares the new value with the current value of
 * its partner property and returns an error message string, or null when the value fits.
 */
using System.Windows.Input;
using CyveZo.Fuse3.Bindable.Interfaces;

namespace CyveZo.Fuse3.Bindable
{
    public class BindableRangeBaseViewModel : BindableControlViewModel, IBindableRangeBaseViewModel
    {
        private double _Minimum;
        private double _Maximum;
        private double _SmallChange;
        private double _LargeChange;
        private double _Value;
        private ICommand _ValueChangedCommand;
        private object _ValueChangedCommandParameter;
        private ICommand _MinimumChangedCommand;
        private object _MinimumChangedCommandParameter;
        private ICommand _MaximumChangedCommand;
        private object _MaximumChangedCommandParameter;

        public double Minimum
        {
            get { return _Minimum; }
            set { SetProperty(ref _Minimum, value, ValidateMinimum); }
        }

        public double Maximum
        {
            get { return _Maximum; }
            set { SetProperty(ref _Maximum, value, ValidateMaximum); }
        }

        public double SmallChange
        {
            get { return _SmallChange; }
            set { SetProperty(ref _SmallChange, value, ValidateSmallChange); }
        }

        public double LargeChange
        {
            get { return _LargeChange; }
            set { SetProperty(ref _LargeChange, value, ValidateLargeChange); }
        }

        public double Value
        {
            get { return _Value; }
            set { SetProperty(ref _Value, value, ValidateValue); }
        }

        public ICommand ValueChangedCommand
        {
            get { return _ValueChangedCommand; }
            set { SetProperty(ref _ValueChangedCommand, value); }
        }

        public object ValueChangedCommandParameter
        {
            get { return _ValueChangedCommandParameter; }
            set { SetProperty(ref _ValueChangedCommandParameter, value); }
        }

        public ICommand MinimumChangedCommand
        {
            get { return _MinimumChangedCommand; }
            set { SetProperty(ref _MinimumChangedCommand, value); }
        }

        public object MinimumChangedCommandParameter
        {
            get { return _MinimumChangedCommandParameter; }
            set { SetProperty(ref _MinimumChangedCommandParameter, value); }
        }

        public ICommand MaximumChangedCommand
        {
            get { return _MaximumChangedCommand; }
            set { SetProperty(ref _MaximumChangedCommand, value); }
        }

        public object MaximumChangedCommandParameter
        {
            get { return _MaximumChangedCommandParameter; }
            set { SetProperty(ref _MaximumChangedCommandParameter, value); }
        }

        /// <summary>
        /// Order matters, because each assignment is checked against fields already set: Minimum =
        /// 0 is checked while Maximum is still 0 (0 &lt;= 0 passes), Maximum = 1 then checks
        /// against Minimum 0, LargeChange 0.1 is at least SmallChange 0, and Value = 0 lies within
        /// [0, 1].
        /// </summary>
        protected internal BindableRangeBaseViewModel()
        {
            Minimum = 0;
            Maximum = 1;
            SmallChange = 0;
            LargeChange = 0.1;
            Value = 0;
        }

        /// <summary>
        /// Written as !(value &lt;= Maximum) rather than value &gt; Maximum, so NaN, which fails
        /// every comparison, also yields an error.
        /// </summary>
        private string ValidateMinimum(double value)
        {
            return !(value <= Maximum) ? "Minimum must less than or equal to Maximum" : null;
        }

        private string ValidateMaximum(double value)
        {
            return !(value >= Minimum) ? "Maximum must greater than or equal to Minimum" : null;
        }

        /// <summary>
        /// Checked against the current LargeChange. Starting from 0 and 0.1, SmallChange 0.5 fails
        /// until LargeChange is first raised to at least 0.5.
        /// </summary>
        private string ValidateSmallChange(double value)
        {
            return !(value <= LargeChange) ? "SmallChange must less than or equal to LargeChange" : null;
        }

        private string ValidateLargeChange(double value)
        {
            return !(value >= SmallChange) ? "LargeChange must greater than or equal to SmallChange" : null;
        }

        /// <summary>
        /// With Minimum 0 and Maximum 1, Value 1.5 fails the second test and 0.5 passes both.
        /// Minimum and Maximum are checked only against each other, so narrowing the range later
        /// does not recheck an existing Value.
        /// </summary>
        private string ValidateValue(double value)
        {
            return !(value >= Minimum) || !(value <= Maximum) ? "Value must greater than or equal to Minimum and less than or equal to Maximum" : null;
        }
    }
}

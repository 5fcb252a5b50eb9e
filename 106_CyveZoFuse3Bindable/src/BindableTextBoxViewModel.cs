/*
 * Text box view model holding text, line and length limits, and commands for text changes and
 * input. The Text, MinLines, MaxLines and MaxLength setters hand SetProperty a function that
 * returns null for an accepted value or an error message otherwise. Text uses
 * TextValidationFunction, which stays null until UpdateTextValidation supplies one and runs it
 * once on the current text.
 */
using CyveZo.Fuse3.Bindable.Interfaces;
using System;
using System.Threading.Tasks;
using System.Windows.Input;

namespace CyveZo.Fuse3.Bindable
{
    public class BindableTextBoxViewModel : BindableControlViewModel
                                    , IBindableTextBoxViewModel
    {
        private ICommand _TextChangedCommand;
        private object _TextChangedCommandParameter;
        private ICommand _TextInputCommand;
        private object _TextInputCommandParameter;
        private string _Text;
        private int _MinLines;
        private int _MaxLines;
        private int _MaxLength;
        private bool _IsShiftEnterForNewLineEnable;
        private bool? _FocusUpdate;

        public ICommand TextChangedCommand
        {
            get { return _TextChangedCommand; }
            set { SetProperty(ref _TextChangedCommand, value); }
        }

        public object TextChangedCommandParameter
        {
            get { return _TextChangedCommandParameter; }
            set { SetProperty(ref _TextChangedCommandParameter, value); }
        }

        public ICommand TextInputCommand
        {
            get { return _TextInputCommand; }
            set { SetProperty(ref _TextInputCommand, value); }
        }

        public object TextInputCommandParameter
        {
            get { return _TextInputCommandParameter; }
            set { SetProperty(ref _TextInputCommandParameter, value); }
        }

        /// <summary>
        /// While no validation function has been supplied, the null TextValidationFunction is what
        /// gets passed along.
        /// </summary>
        public string Text
        {
            get { return _Text; }
            set { SetProperty(ref _Text, value, TextValidationFunction); }
        }

        public int MinLines
        {
            get { return _MinLines; }
            set { SetProperty(ref _MinLines, value, ValidateMinLines); }
        }

        public int MaxLines
        {
            get { return _MaxLines; }
            set { SetProperty(ref _MaxLines, value, ValidateMaxLines); }
        }

        public int MaxLength
        {
            get { return _MaxLength; }
            set { SetProperty(ref _MaxLength, value, ValidateMaxLength); }
        }

        public bool IsShiftEnterForNewLineEnable
        {
            get { return _IsShiftEnterForNewLineEnable; }
            set { SetProperty(ref _IsShiftEnterForNewLineEnable, value); }
        }

        public bool? FocusUpdate
        {
            get { return _FocusUpdate; }
            set { SetProperty(ref _FocusUpdate, value); }
        }

        public Func<string, string> TextValidationFunction { get; private set; }

        /// <summary>
        /// Writes the backing fields directly, so no validator runs for the starting values: empty
        /// text, MinLines 1 and MaxLines int.MaxValue, which already satisfy the line checks.
        /// MaxLength starts at 0.
        /// </summary>
        protected internal BindableTextBoxViewModel() : base()
        {
            _Text = string.Empty;
            _MinLines = 1;
            _MaxLines = int.MaxValue;
        }

        /// <summary>
        /// Zero is accepted; only negative lengths produce an error.
        /// </summary>
        private static string ValidateMaxLength(int value)
        {
            if (value < 0)
            {
                return "MaxLength must greater than or equal to 0";
            }
            return null;
        }

        /// <summary>
        /// MinLines and MaxLines are each checked against the other's current value, so order
        /// matters. To move from 1..int.MaxValue to 5..10, set MaxLines = 10 first, then MinLines =
        /// 5. Setting MinLines = 20 while MaxLines is 10 returns the error.
        /// </summary>
        private string ValidateMinLines(int value)
        {
            if (value < 1 || value > MaxLines)
            {
                return "MinLines must greater than or equal to 1 and less than or equal to MaxLines";
            }
            return null;
        }

        /// <summary>
        /// Accepts values of at least 1 that are not below the current MinLines; for example, with
        /// MinLines 5, MaxLines 4 is rejected.
        /// </summary>
        private string ValidateMaxLines(int value)
        {
            if (value < 1 || value < MinLines)
            {
                return "MaxLines must greater than or equal to 1 and less than or equal to MinLines";
            }
            return null;
        }

        public async Task UpdateTextValidation(Func<string, string> textValidationFunction)
        {
            // Passing null clears the function and skips validation. Otherwise the current Text is
            // validated right away under the Text property name through the inherited
            // ValidateAsync.
            TextValidationFunction = textValidationFunction;
            // We should validate immediate after the view model has been initialized. 
            // This must be done because the view may be visible even before user interacts with the control. 
            if (TextValidationFunction != null)
                await ValidateAsync(Text, TextValidationFunction, nameof(Text));
        }
    }
}

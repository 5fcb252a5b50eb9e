/*
 * Holds one frequency row of an audiogram editor. The row keeps a display label, the in-situ and
 * conventional threshold and UCL values as text, editing, required and warning flags, and per-row
 * limits. The four value properties and IsEditingEnabled raise change notification through
 * SetProperty, while the remaining flags are plain properties. Two commands serve the text boxes:
 * one blocks typed characters other than digits and minus, and the other selects all text on
 * focus. EnforceLimits snaps the in-situ threshold or in-situ UCL text to a multiple of 5 inside
 * the limits, which SetRange can replace later.
 */
using Prism.Commands;
using Prism.Mvvm;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.Curves;
using System;
using System.Globalization;
using System.Text.RegularExpressions;
using System.Windows.Controls;
using System.Windows.Input;

namespace CyveZo.Fuse2.InSitu.ViewModels
{
    public class FrequencyEditorItem : BindableBase
    {
        private bool _IsEditingEnabled = true;
        private string _IntensityInSitu;
        private string _UncomfortableInSitu;
        private string _IntensityConventional;
        private string _UncomfortableConventional;


        /// <summary>
        /// The regex matches any run of characters other than digits and '-'. Setting Handled to
        /// true stops that input reaching the text box, so "5" or "-" is accepted and "a" or "." is
        /// blocked.
        /// </summary>
        private static void PreviewTextInput(TextCompositionEventArgs test)
        {
            var args = test as TextCompositionEventArgs;

            if (args != null)
            {
                var regex = new Regex("[^0-9-]+"); //regex that matches disallowed text
                args.Handled = regex.IsMatch(args.Text);
            }
        }
        public System.Windows.Input.ICommand PreviewTextInputCommand { get; private set; }
        public System.Windows.Input.ICommand SelectAllTextCommand { get; private set; }

        /// <summary>
        /// The raw frequency in Hz. Frequency holds the formatted label built from it in the
        /// constructor.
        /// </summary>
        public short FrequencyKey { get; set; }

        public bool IsRequired { get; set; }

        /// <summary>
        /// Like IsRequired, Frequency and IsModified, this is a plain property. Changing it after
        /// binding raises no PropertyChanged.
        /// </summary>
        public bool NeedsWarning { get; set; }

        public string Frequency { get; set; }

        public string IntensityInSitu
        {
            get { return _IntensityInSitu; }
            set { SetProperty<string>(ref this._IntensityInSitu, value); }
        }

        public string UncomfortableInSitu
        {
            get
            {
                return _UncomfortableInSitu;
            }
            set
            {
                SetProperty<string>(ref _UncomfortableInSitu, value);
            }
        }

        public string IntensityConventional
        {
            get
            {
                return _IntensityConventional;
            }
            set
            {
                SetProperty<string>(ref _IntensityConventional, value);
            }
        }

        public string UncomfortableConventional
        {
            get
            {
                return _UncomfortableConventional;

            }
            set
            {
                SetProperty<string>(ref _UncomfortableConventional, value);
            }
        }

        public bool IsEditingEnabled
        {
            get { return _IsEditingEnabled; }
            set { SetProperty<bool>(ref this._IsEditingEnabled, value); }
        }

        public bool IsModified { get; set; }

        public override string ToString()
        {
            return $"Frequency: {Frequency}, IsEditingEnabled: {IsEditingEnabled}, IsRequired: {IsRequired}, IntensityInSitu: {IntensityInSitu}, IntensityConventional: {IntensityConventional}, UncomfortableInSitu: {UncomfortableInSitu}, UncomfortableConventional: {UncomfortableConventional}, UpperLimit: {UpperLimit}, LowerLimit: {LowerLimit}";
        }

        public int LowerLimit { get; private set; }
        public int UpperLimit { get; private set; }

        public FrequencyEditorItem(short freq, bool editingEnabled, bool required, int min, int max, bool needsWarning = false)
        {
            FrequencyKey = freq;
            Frequency = freq.ToString(System.Globalization.CultureInfo.InvariantCulture); ;
            // Frequencies of 1000 and above are shown in kilo units, with one decimal only when
            // not a whole thousand. For example, 750 gives "750", 2000 gives "2K" and 1500 gives
            // "1.5K".
            if (freq >= 1000)
            {
                int remainder;
                Math.DivRem(freq, 1000, out remainder);
                if (remainder > 0)
                {
                    Frequency = string.Format(CultureInfo.InvariantCulture, "{0:0.0}K", freq / 1000.0);
                }
                else
                {
                    Frequency = string.Format(CultureInfo.InvariantCulture, "{0}K", freq / 1000);
                }
            }

            NeedsWarning = needsWarning;
            IsRequired = required;
            IsEditingEnabled = editingEnabled;
            // Values start empty rather than null. An untouched row run through EnforceLimits
            // fails to parse, is treated as 0, and is then clamped.
            IntensityInSitu = string.Empty;
            IntensityConventional = string.Empty;
            UncomfortableInSitu = string.Empty;
            UncomfortableConventional = string.Empty;
            UpperLimit = max;
            LowerLimit = min;
            // Each row gets its own command instances for the view to bind.
            PreviewTextInputCommand = new DelegateCommand<TextCompositionEventArgs>(PreviewTextInput);
            SelectAllTextCommand = new DelegateCommand<KeyboardFocusChangedEventArgs>(SelectAllText);
        }

        /// <summary>
        /// A workaround to select everything in a textbox when it receives focus
        /// </summary>
        private void SelectAllText(KeyboardFocusChangedEventArgs kfcea)
        {
            ((TextBox)kfcea.OriginalSource).SelectAll();
        }

        /// <summary>
        /// Only AC_insitu and UCL_insitu are handled. Every other type, including the conventional
        /// values, leaves the row unchanged.
        /// </summary>
        public void EnforceLimits(AudiogramCurveType acType)
        {
            int val = 0;
            switch (acType)
            {
                case AudiogramCurveType.AC_insitu:
                    if (int.TryParse(IntensityInSitu, out val))
                    {
                        // Rounds to the nearest multiple of 5, so 12 becomes 10 and 13 becomes 15.
                        // No integer lands exactly on a midpoint, and text that does not parse
                        // leaves val at 0.
                        val = 5 * (int)Math.Round(val / 5.0);
                    }

                    // The clamp compares the already rounded value. With UpperLimit 118, an input
                    // of 118 rounds to 120, exceeds the limit, and becomes 115, the largest
                    // multiple of 5 not above it.
                    if (val > UpperLimit)
                    {
                        int newVal = 5 * (int)Math.Floor(UpperLimit / 5.0);
                        IntensityInSitu = newVal.ToString(CultureInfo.InvariantCulture);
                    }
                    else if (val < LowerLimit)
                    {
                        // This gives the smallest multiple of 5 not below the limit. With
                        // LowerLimit -12, Ceiling(-2.4) is -2, so the value becomes -10.
                        int newVal = 5 * (int)Math.Ceiling(LowerLimit / 5.0);
                        IntensityInSitu = newVal.ToString(CultureInfo.InvariantCulture);
                    }
                    else
                    {
                        IntensityInSitu = val.ToString(CultureInfo.InvariantCulture);
                    }

                    break;
                // Applies the same rounding and clamping to the in-situ UCL text.
                case AudiogramCurveType.UCL_insitu:
                    if (int.TryParse(UncomfortableInSitu, out val))
                    {
                        val = 5 * (int)Math.Round(val / 5.0);
                    }

                    if (val > UpperLimit)
                    {
                        int newVal = 5 * (int)Math.Floor(UpperLimit / 5.0);
                        UncomfortableInSitu = newVal.ToString(CultureInfo.InvariantCulture);
                    }
                    else if (val < LowerLimit)
                    {
                        int newVal = 5 * (int)Math.Ceiling(LowerLimit / 5.0);
                        UncomfortableInSitu = newVal.ToString(CultureInfo.InvariantCulture);
                    }
                    else
                    {
                        UncomfortableInSitu = val.ToString(CultureInfo.InvariantCulture);
                    }

                    break;
            }
        }

        /// <summary>
        /// Only replaces the limits. Existing values are not re-clamped until EnforceLimits runs
        /// again.
        /// </summary>
        public void SetRange(int min, int max)
        {
            LowerLimit = min;
            UpperLimit = max;
        }
    }
}

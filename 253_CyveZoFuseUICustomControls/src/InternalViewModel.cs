/*
 * Turns an AccessorySlider, which may be split into left and right ranges with optional off slots,
 * into one flat range, tick list and value for binding, and pushes user edits back into it.
 * Assigning UserControl rebuilds Minimum, Maximum, TickFrequency, IsDirectionReversed and Ticks
 * from the slider. Value is then coerced against those bounds. OnUserControlValueChanged carries
 * the slider's values into Value, while setting IsUserChange to true carries Value back into the
 * slider and clears the flag again. Every setter goes through SetProperty, which fixes the order
 * of coercion, callbacks and notifications.
 */
using System.ComponentModel;
using System.Windows.Media;

namespace CyveZo.Fuse.UI.CustomControls
{
    internal class InternalViewModel : INotifyPropertyChanged, INotifyPropertyChanging
    {
        /* Properties */

        public AccessorySlider UserControl
        {
            get { return _UserControl; }
            set
            {
                // Clearing the field first makes SetProperty see a change whenever a non-null
                // slider is assigned, even the same one, so the layout is rebuilt each time.
                // Assigning null leaves the field null with no event and no rebuild.
                _UserControl = null;

                SetProperty(ref _UserControl, value, "UserControl", _OnUserControlChanged);
            }
        }

        public bool IsUserChange
        {
            get { return _IsUserChange; }
            set
            {
                // The write-back callback is passed only when setting true, and SetProperty runs
                // it only on a change from false to true. Setting true again while the flag is
                // already true does nothing, so each edit relies on _OnValueChanged having cleared
                // the flag.
                SetProperty(ref _IsUserChange, value, "IsUserChange", (value ? new System.Action(_OnValueChanged) : null));
            }
        }

        [Bindable(true)]
        public double Value
        {
            get { return _Value; }
            set
            {
                // Coercion runs before the equality check, so a blocked off slot is replaced by
                // its neighbour before anything is stored.
                SetProperty(ref _Value, value, "Value", null, null, _CoerceValue);
            }
        }

        [Bindable(true)]
        public bool IsDirectionReversed
        {
            get { return _IsDirectionReversed; }
            set
            {
                SetProperty(ref _IsDirectionReversed, value, "IsDirectionReversed");
            }
        }
        
        [Bindable(true)]
        public double Maximum
        {
            get { return _Maximum; }
            set
            {
                SetProperty(ref _Maximum, value, "Maximum");
            }
        }

        [Bindable(true)]
        public double Minimum
        {
            get { return _Minimum; }
            set
            {
                SetProperty(ref _Minimum, value, "Minimum");
            }
        }

        [Bindable(true)]
        public double TickFrequency
        {
            get { return _TickFrequency; }
            set
            {
                SetProperty(ref _TickFrequency, value, "TickFrequency");
            }
        }

        [Bindable(true)]
        public DoubleCollection Ticks
        {
            get { return _Ticks; }
            set
            {
                SetProperty(ref _Ticks, value, "Ticks");
            }
        }

        /* Methods */

        public void OnUserControlValueChanged()
        {
            if (UserControl == null) return;

            // Only dual range is mapped here; a single-range slider leaves Value unchanged.
            if (UserControl.IsDualRange)
            {
                if (!double.IsNaN(UserControl.LeftValue))
                {
                    // The left value shifts up by one TickFrequency when a left off slot is
                    // defined, matching the Minimum that _OnUserControlChanged lowers by the same
                    // step.
                    Value = (UserControl.IsLeftOffDefined ? UserControl.LeftValue + UserControl.TickFrequency : UserControl.LeftValue);
                }
                else if (!double.IsNaN(UserControl.RightValue))
                {
                    // A right value lands past the whole left span by its magnitude: LeftMinimum
                    // -10, LeftMaximum 0 and RightValue -3 give 10 + 3 = 13.
                    double value = (UserControl.LeftMaximum - UserControl.LeftMinimum) + System.Math.Abs(UserControl.RightValue);
                    Value = (UserControl.IsLeftOffDefined ? value + UserControl.TickFrequency : value);
                }
            }
        }

        /* INotifyPropertyChanged interface members */

        public event PropertyChangedEventHandler PropertyChanged;

        //--INotifyPropertyChanging interface members--

        public event PropertyChangingEventHandler PropertyChanging;

        //--PRIVATE-----------------------

        private AccessorySlider _UserControl;

        private void _OnUserControlChanged()
        {
            // Starts from a new collection, so Ticks always gets a new reference and raises a
            // change. With no slider the tick list comes out empty.
            DoubleCollection ticks = new DoubleCollection();

            AccessorySlider owner = UserControl;
            if (owner != null)
            {
                if (owner.IsDualRange)
                {
                    IsDirectionReversed = false;
                    Minimum = owner.LeftMinimum;
                    // Each assignment goes through its setter and raises its own notification. For
                    // example, LeftMinimum -10, RightMaximum 10 and TickFrequency 2 give Minimum
                    // -10 and Maximum 20.
                    Maximum = System.Math.Abs(owner.LeftMinimum) + System.Math.Abs(owner.RightMaximum);
                    TickFrequency = owner.TickFrequency;

                    if (owner.IsLeftOffDefined)
                    {
                        // TickFrequency was set on the line above, so the left off slot lies one
                        // step lower: -12 in the example.
                        Minimum -= TickFrequency;
                    }

                    if (owner.Ticks.Count == 0)
                    {
                        // With no slider ticks, one tick is made per step across the whole span,
                        // off slot included: -12, -10, ... 20.
                        for (double j = Minimum; j <= Maximum; j += TickFrequency)
                        {
                            ticks.Add(j);
                        }
                    }
                    else
                    {
                        // Minimum is always added first. LeftMinimum and Maximum are added only
                        // when the slider's own ticks lack them.
                        ticks.Add(Minimum);

                        if (!owner.Ticks.Contains(owner.LeftMinimum))
                        {
                            ticks.Add(owner.LeftMinimum);
                        }

                        foreach (double j in owner.Ticks)
                        {
                            ticks.Add(j);
                        }

                        if (!owner.Ticks.Contains(Maximum))
                        {
                            ticks.Add(Maximum);
                        }
                    }

                    if (owner.IsRightOffDefined)
                    {
                        // The right off slot lies one step past the end and is added last: 22 in
                        // the example.
                        Maximum += TickFrequency;
                        ticks.Add(Maximum);
                    }
                }
                else    //SINGLE RANGE
                {
                    // Single range runs reversed, and its generated ticks go from Maximum down to
                    // Minimum.
                    IsDirectionReversed = true;
                    Minimum = owner.Minimum;
                    Maximum = owner.Maximum;
                    TickFrequency = owner.TickFrequency;

                    if (owner.Ticks.Count == 0)
                    {
                        for (double j = Maximum; j >= Minimum; j -= TickFrequency)
                        {
                            ticks.Add(j);
                        }
                    }
                    else
                    {
                        if (!owner.Ticks.Contains(Maximum))
                        {
                            ticks.Add(Maximum);
                        }

                        foreach (double j in owner.Ticks)
                        {
                            ticks.Add(j);
                        }

                        if (!owner.Ticks.Contains(Minimum))
                        {
                            ticks.Add(Minimum);
                        }
                    }

                    // Only one off slot is added here; when both are defined, only the right one
                    // at Minimum - TickFrequency appears.
                    if (owner.IsRightOffDefined)
                    {
                        Minimum -= TickFrequency;
                        ticks.Add(Minimum);
                    }
                    else if (owner.IsLeftOffDefined)
                    {
                        Maximum += TickFrequency;
                        ticks.Add(Maximum);
                    }
                }
            }

            Ticks = ticks;
        }

        /// <summary>
        /// An end whose off slot is defined but not enabled cannot be reached: a value at or past
        /// it is pulled one TickFrequency inward, so Minimum -12 and TickFrequency 2 give -10.
        /// Anything else passes unchanged, including values beyond an allowed end. Single range
        /// mirrors the tick layout: its right off slot is at Minimum and its left one at Maximum.
        /// </summary>
        private double _CoerceValue(double value)
        {
            // Coercion reads this model's Minimum and Maximum, so it follows the layout built by
            // _OnUserControlChanged. With no slider every value passes unchanged.
            AccessorySlider slider = UserControl;
            if (slider == null)
            {
                return (value);
            }
                
            if (slider.IsDualRange)
            {
                if (value <= Minimum)
                {
                    if (slider.IsLeftOffDefined && !slider.IsLeftOffEnabled)
                    {
                        return (Minimum + TickFrequency);   //dont go all the way to 'Off'
                    }
                }

                if (value >= Maximum)
                {
                    if (slider.IsRightOffDefined && !slider.IsRightOffEnabled)
                    {
                        return (Maximum - TickFrequency);   //dont go all the way to 'Off'
                    }
                }
            }
            else    //SINGLE RANGE
            {
                if (value <= Minimum)
                {
                    if (slider.IsRightOffDefined && !slider.IsRightOffEnabled)
                    {
                        return (Minimum + TickFrequency);
                    }
                }

                if (value >= Maximum)
                {
                    if (slider.IsLeftOffDefined && !slider.IsLeftOffEnabled)
                    {
                        return (Maximum - TickFrequency);
                    }
                }
            }

            return (value);
        }

        private void _OnValueChanged()
        {
            // Runs from the IsUserChange setter after the flag is stored as true, and writes Value
            // back into the slider.
            AccessorySlider slider = UserControl;
            if (slider == null) return;

            double value = Value;

            if (slider.IsDualRange)
            {
                // Values past LeftMaximum belong to the right range and map to RightMaximum -
                // value: RightMaximum 10 and value 14 give RightValue -4, with the left part held
                // at LeftMaximum. IsLeftOff is left as it is in this branch.
                if (value > slider.LeftMaximum)
                {
                    if (slider.IsRightOffDefined && value == Maximum)
                    {
                        // Landing on the right off slot restores both defaults and sets
                        // IsRightOff.
                        slider.RightValue = slider.RightDefaultValue;
                        slider.LeftValue = slider.LeftDefaultValue;

                        slider.IsRightOff = true;
                    }
                    else
                    {
                        slider.LeftValue = slider.LeftMaximum;
                        slider.RightValue = slider.RightMaximum - value;

                        slider.IsRightOff = false;
                    }
                }
                else if (value == slider.LeftMaximum)
                {
                    // Exactly at LeftMaximum, both parts sit at their maxima.
                    slider.LeftValue = slider.LeftMaximum;
                    slider.RightValue = slider.RightMaximum;

                    slider.IsRightOff = false;
                }
                else if (slider.IsLeftOffDefined && value == Minimum)
                {
                    slider.RightValue = slider.RightDefaultValue;
                    slider.LeftValue = slider.LeftDefaultValue;

                    slider.IsLeftOff = true;
                }
                else
                {
                    // A value in the left range pins the right part at its maximum and clears both
                    // off flags.
                    slider.RightValue = slider.RightMaximum;
                    slider.LeftValue = value;

                    slider.IsRightOff = false;
                    slider.IsLeftOff = false;
                }
            }
            else    //SINGLE RANGE
            {
                // Single range uses the mirrored off slots, right at Minimum and left at Maximum,
                // and writes the slider's matching off value instead of the raw one.
                if (slider.IsRightOffDefined && value == Minimum)
                {
                    slider.Value = slider.RightOffValue;
                    slider.IsRightOff = true;
                    slider.IsLeftOff = false;
                }
                else if (slider.IsLeftOffDefined && value == Maximum)
                {
                    slider.Value = slider.LeftOffValue;
                    slider.IsRightOff = false;
                    slider.IsLeftOff = true;
                }
                else
                {
                    slider.Value = value;
                    slider.IsRightOff = false;
                    slider.IsLeftOff = false;
                }
            }

            // Clears the flag so that the next true triggers another write-back. This raises its
            // own notification before the outer setter raises its one, so listeners get two
            // IsUserChange notifications, both reading false.
            IsUserChange = false;
        }

        private bool _IsUserChange;

        private double _Value;

        private bool _IsDirectionReversed;

        private double _Maximum;

        private double _Minimum;

        private double _TickFrequency;

        private DoubleCollection _Ticks;


        //INotifyPropertyChanged

        protected void SetProperty<T>(
            ref T backingStore, T value,
            string propertyName,
            System.Action onChanged = null,
            System.Action<T> onChanging = null,
            System.Func<T, T> coerceValue = null)
        {
            T coercedValue = (coerceValue != null ? coerceValue(value) : value);

            // For example, with Minimum -12, TickFrequency 2 and -10 stored, setting -12 coerces
            // to -10. Nothing is stored and no callbacks run, but a notification is still raised
            // because the request differed.
            if (System.Collections.Generic.EqualityComparer<T>.Default.Equals(backingStore, coercedValue))
            {
                // inner value has NOT changed, but outer (coerced) value may have!
                if ((coerceValue != null) && !System.Collections.Generic.EqualityComparer<T>.Default.Equals(value, coercedValue))
                {
                    PropertyChangedEventManagerProxy.Instance.RaisePropertyChanged(this, propertyName);
                }

                return;
            }

            // The order is: onChanging sees the new value before anything changes, then
            // PropertyChanging, the store, onChanged (which can already read the new value through
            // the getter), and PropertyChanged.
            if (onChanging != null)
            {
                onChanging(coercedValue);
            }

            OnPropertyChanging(propertyName);

            backingStore = coercedValue;

            if (onChanged != null)
            {
                onChanged();
            }

            OnPropertyChanged(propertyName);
        }

        /// <summary>
        /// Calls to this method are removed from builds without the DEBUG symbol.
        /// </summary>
        [System.Diagnostics.Conditional("DEBUG")]
        private void VerifyCallerIsProperty(string propertyName)
        {
            var stackTrace = new System.Diagnostics.StackTrace();
            // Frame 0 is this method and frame 1 its caller, so frame 2 must be the setter named
            // set_ plus propertyName, or an InvalidOperationException is thrown.
            var frame = stackTrace.GetFrames()[2];
            var method = frame.GetMethod();
            // For hide-by-signature methods, only the text after the last dot of the name is
            // compared.
            var methodName = method.IsHideBySig ?
                method.Name.Substring(method.Name.LastIndexOf('.')
                + 1) : method.Name;

            if (!methodName.Equals(string.Concat("set_", propertyName),
                System.StringComparison.InvariantCulture))
            {
                throw new System.InvalidOperationException(string.Format(
                   "Called SetProperty for {0} from {1}",
                    propertyName, method.Name));
            }
        }

        protected virtual void OnPropertyChanged(string propertyName)
        {
            // Copied to a local so that an unsubscribe between the null check and the call cannot
            // leave a null handler.
            var handler = this.PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        protected virtual void OnPropertyChanging(string propertyName)
        {
            var handler = this.PropertyChanging;
            if (handler != null)
            {
                var args = new PropertyChangingEventArgs(propertyName);
                handler(this, args);
            }
        }
    }
}

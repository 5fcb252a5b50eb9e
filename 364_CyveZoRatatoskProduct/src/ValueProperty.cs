using CyveZo.Ratatosk.Product.Properties;
using System;
using System.Linq;

namespace CyveZo.Ratatosk.Product
{
    /// <summary>
    /// Implements a <see cref="BlackboardProperty"/> for values.
    /// </summary>
    internal class ValueProperty<T> : BlackboardProperty
    {
        /// <summary>
        /// Its initial value is default(T) until a value is assigned.
        /// </summary>
        private T value;

        /// <summary>
        /// Constructs a new instance of <see cref="ValueProperty"/>.
        /// </summary>
        /// <param name="name"></param>
        /// <param name="initialValue"></param>
        /// <param name="setValue"></param>
        internal ValueProperty(string name, T initialValue, bool setValue) : this(name)
        {
            if (setValue)
            {
                // Goes through the full setter, so validators and a Blackboard dirty mark apply.
                // DefaultValue then takes the stored value, which an adapter may have converted.
                Value = initialValue;
            }
            DefaultValue = value;
        }

        /// <summary>
        /// Constructs a new instance of <see cref="ValueProperty"/>.
        /// </summary>
        /// <param name="name">The name of the blackboard property.</param>
        /// <param name="type">The type of the blackboard property.</param>
        /// <exception cref="ArgumentException">In case the concrete type provided, <param name="type"/> is not compatible with the type parameter T.</exception>
        internal ValueProperty(string name, Type type) : base(name, type)
        {
            // A Type object is never an instance of T unless T is Type itself or one of its bases,
            // so in practice the exact-match test decides.
            if (!(type is T || type == typeof(T)))
                throw new ArgumentException(string.Format("Type provide: {0} and generic type T: {1} are not compatible", type, typeof(T)));

            DefaultValue = default(T);
        }

        /// <summary>
        /// Constructs a new instance of <see cref="ValueProperty"/>.
        /// </summary>
        /// <param name="name">Name of property.</param>
        internal ValueProperty(string name) : base(name, typeof(T))
        {
            DefaultValue = default(T);
        }

        public override object Value
        {
            get
            {
                return value;
            }

            set
            {
                Logger?.Trace($"ValueProperty.Value {ToShortString()}: value: {value}");

                if (!ShouldForceValueUpdate)
                {
                    // Only update the value if it is different.
                    if (this.value == null && value == null) { return; }
                    // Equal values are ignored, so setting the same value raises no event and
                    // triggers no recomputation unless ShouldForceValueUpdate is set.
                    if (this.value != null && this.value.Equals(value)) { return; }
                }

                // The dependency will be resolved as part of the blackboard set-dirty.
                // The purpose here is to break early if an exception should occur.
                SetValue(value);

                RaiseChangeEvent();

                try
                {
                    if (!ShouldValueSetterNotUpdateFully)
                    {
                        if (Blackboard != null && Blackboard.IsInitialized)
                        {
                            // Dependents are recomputed only once the blackboard is initialized;
                            // earlier assignments only store and notify.
                            Blackboard.SetDirty(this);
                        }
                    }
                }
                catch (GraphCycleException e)
                {
                    throw new GraphCycleException(e, Resources.DetectedCycleOnUpdate, Name);
                }
            }
        }

        internal override void SetValue(object valueToSet)
        {
            if (valueToSet != null && !Type.IsInstanceOfType(valueToSet))
            {
                throw new ArgumentException(string.Format(Resources.InvalidTypeForProperty, Name, Type.Name));
            }

            // Validation sees the adapted value, not the raw input.
            var convertedValue = ApplyAdapter(valueToSet);

            ValidateValue(convertedValue);
            // Null passes the type check, but for a value-type T the cast then throws
            // NullReferenceException.
            value = (T)convertedValue;

            AlertOthers();
        }

        internal override void AttachValidator(PropertyValidator validator)
        {
            if (validator is PropertyValidator<T>)
            {
                base.AttachValidator(validator);
                return;
            }

            throw new BlackboardException(Resources.NonValueTypeValidation, Name);
        }

        /// <summary>
        /// The bounds are stored only if building the validator succeeds; any failure is wrapped as
        /// BlackboardException.
        /// </summary>
        internal virtual void AttachRangeValidator(object minValue, object maxValue)
        {
            try
            {
                var rangeValidator = new PropertyRangeValidator<T>(minValue, maxValue) { PropertyName = Name };
                base.AttachValidator(rangeValidator);

                MinimumValue = minValue;
                MaximumValue = maxValue;
            }
            catch (Exception e)
            {
                throw new BlackboardException(e, "Could not attach range validator to {0}.", Name);
            }
        }

        internal override void ValidateValue(object value)
        {
            var strValue = value == null ? null : value.ToString();

            // Possible values are compared as ToString text, so "1.0" and "1" differ and the
            // result depends on the current culture's formatting.
            if (PossibleValues != null && strValue != null && !PossibleValues.Contains(strValue))
            {
                throw new PropertyValidationException(Resources.IllegalStringValue, value, Name);
            }

            // Validate the current value.
            foreach (PropertyValidator<T> validator in Validators)
            {
                // A validator with extra properties is skipped when they cannot be resolved from
                // the Blackboard. A null value with validators present throws
                // InvalidCastException.
                if (!validator.HasExtraProperties || validator.SetExtraProperties(Blackboard))
                {
                    if (value is T)
                    {
                        var val = (T) value;
                        validator.Validate(val);
                    }
                    else
                        throw new InvalidCastException(string.Format("Value cannot be cast to type {0}.", typeof(T)));
                }
            }
        }

        /// <summary>
        /// Compares by held value, not identity: another ValueProperty&lt;T&gt; compares by its
        /// value, and a raw T compares directly. GetHashCode is not value-based, so equal instances
        /// may hash differently.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null)
                return value == null;

            if (obj.GetType() == typeof(ValueProperty<T>))
            {
                return Equals(((ValueProperty<T>)obj).value);
            }

            return obj.GetType() == typeof(T) && value != null && value.Equals((T)obj);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }
}

/*
 * Holds a blackboard property whose value is a one- or two-dimensional array of T, given either as
 * an array or as text. Text is parsed and printed by ArrayStringSerializer, through the optional
 * element serializer when one is set. Every assignment runs SetValue, which checks the rank,
 * applies the adapter, runs the validators and alerts others. The public Value setter also marks
 * the blackboard dirty and raises the change event.
 */
using System;
using System.Globalization;
using NLog;
using CyveZo.Ratatosk.Product.Properties;

namespace CyveZo.Ratatosk.Product
{
    class ArrayValueProperty<T> : BlackboardProperty
    {
        /// <summary>
        /// Optional per-element serializer; when set, parsing, printing and element comparison all
        /// go through it instead of the default conversions.
        /// </summary>
        internal IStringSerializer<T> Serializer { get; set; }

        private Array value;
        public override object Value
        {
            get { return value; }
            set
            {
                var logger = BlackboardProperty.Logger;
                if (logger != null && logger.IsTraceEnabled)
                {
                    BlackboardProperty.Logger.Trace(
                        string.Format("{0}.{1} {2}: value: {3}", "ArrayValueProperty", "Value", ToShortString(), value));
                }
                // A string goes to SetValue, which parses it and assigns the array back through
                // this setter, so a text assignment passes through this setter twice.
                this.SetValue((object)value);
                // The blackboard is marked dirty only when one is attached and the flag does not
                // ask for a partial update; the change event fires either way.
                if (!ShouldValueSetterNotUpdateFully && Blackboard != null)
                {
                    Blackboard.SetDirty((BlackboardProperty)this);
                }
                RaiseChangeEvent();
            }
        }

        private int rank;
        internal int Rank
        {
            get { return rank; }
            set
            {
                // Only 1 and 2 are accepted because Type, string conversion and Equals handle just
                // T[] and T[,].
                if (value != 1 && value != 2)
                {
                    throw new ArgumentException(Resources.OnlyOneOrTwoDimArrays);
                }
                rank = value;
            }
        }

        public override Type Type
        {
            get { return rank == 1 ? typeof(T[]) : typeof(T[,]); }
            protected set { base.Type = value; }
        }

        internal override bool IsCustom
        {
            get { return Serializer != null; }
        }

        public override object DefaultValue
        {
            get { return base.DefaultValue; }
            internal set
            {
                var txt = value as string;
                // A string default is parsed and assigned again, so it reaches the array branch
                // below; any other value must be null or an array of matching rank, such as an
                // int[,] for rank 2.
                if (txt != null)
                {
                    DefaultValue = GetFromString(txt);
                }
                else if ((value == null) || (value.GetType().IsArray && (((Array) value).Rank == rank)))
                {
                    base.DefaultValue = value;
                }
                else
                {
                    throw new ArgumentException();
                }
            }
        }

        internal override void SetValue(object valueToSet)
        {
            if (valueToSet != null)
            {
                var txt = valueToSet as string;
                if (txt != null)
                {
                    // The parsed array is routed through the Value setter, which calls back into
                    // this method with it.
                    Value = GetFromString(txt);
                    return;
                }
                if (!valueToSet.GetType().IsArray)
                {
                    throw new ArgumentException();
                }
            }

            var valueToSetArr = valueToSet as Array;
            // Null passes this check, so the property can be cleared; a non-null array must match
            // Rank, so an int[] given to a rank-2 property throws.
            if ((valueToSetArr != null) && (valueToSetArr.Rank != rank))
            {
                throw new ArgumentException(
                    string.Format(CultureInfo.InvariantCulture, Resources.WrongRank, rank));
            }
            var applyAdapter = ApplyAdapter(valueToSetArr);
            // If a validator throws, the field keeps its previous array and AlertOthers is not
            // reached.
            ValidateValue(applyAdapter);
            value = applyAdapter as Array;
            AlertOthers();
        }

        internal ArrayValueProperty(string name, int rank, object initialValue, IStringSerializer<T> serializer, bool setValue)
            : base(name, typeof(Array))
        {
            // Rank and Serializer are set before Value, because assigning Value checks the rank
            // and parses strings with the serializer.
            Rank = rank;
            Serializer = serializer;
            if (setValue)
            {
                Value = initialValue;
            }
            // The default is copied from the current value, so it is the initial value when
            // setValue is true.
            DefaultValue = Value;
        }

        public override string ToString()
        {
            return GetStringValue();
        }

        public override void SetFromString(string value)
        {
            Value = value;
        }

        internal override void AttachValidator(PropertyValidator validator)
        {
            if (!(validator is PropertyValidator<Array>))
            {
                throw new BlackboardException("Array type property needs an array type validator.");
            }
            Validators.Add(validator);
        }

        internal void AttachRangeValidator(object minValue, object maxValue)
        {
            MinimumValue = minValue;
            MaximumValue = maxValue;
            Validators.Add(new ArrayPropertyRangeValidator<T>(MinimumValue, MaximumValue, Rank)
                                 {PropertyName = Name});
        }

        internal override void AttachLengthValidator(int reqLen)
        {
            // Length checks apply only to rank-1 arrays; a rank-2 property rejects them with a
            // BlackboardException.
            if (Rank != 1)
            {
                throw new BlackboardException("Only arrays of rank 1 can have a length validation.");
            }
            Validators.Add(new ArrayPropertyLengthValidator<T>(reqLen));
        }

        internal override void ValidateValue(object value)
        {
            foreach (var propertyValidator in Validators)
            {
                // A validator that needs extra properties runs only if SetExtraProperties succeeds
                // against the blackboard; otherwise it is skipped for this value.
                if (!propertyValidator.HasExtraProperties || propertyValidator.SetExtraProperties(Blackboard))
                {
                    propertyValidator.Validate((Array) value);
                }
            }
        }

        public override bool Equals(object obj)
        {
            // A null argument counts as equal only when no array is stored.
            if (obj == null)
            {
                return value == null;
            }

            // Another property with the same element type is compared by its stored array, through
            // the null case or the Array branch below.
            if (obj.GetType() == typeof(ArrayValueProperty<>).MakeGenericType(typeof(T)))
            {
                return Equals((object)((ArrayValueProperty<T>)obj).value);
            }

            if (obj is Array && value != null)
            {
                var other = (Array) obj;
                if (other.Rank != value.Rank)
                {
                    return false;
                }
                var r = other.Rank;
                var len1 = other.GetLength(0);
                if (value.GetLength(0) != len1)
                {
                    return false;
                }

                // Rows are compared one at a time, and for rank 2 the column counts are checked
                // inside the loop: an int[2,3] against an int[2,4] passes the row check, then
                // fails on the first row's column count.
                for (var i = 0; i < len1; i++)
                {
                    if (r == 1)
                    {
                        if (!ElementsAreEqual((T) other.GetValue(i), (T) value.GetValue(i)))
                        {
                            return false;
                        }
                    }
                    else
                    {
                        var len2 = other.GetLength(1);
                        if (value.GetLength(1) != len2)
                        {
                            return false;
                        }

                        for (var j = 0; j < len2; j++)
                        {
                            if (!ElementsAreEqual((T) other.GetValue(i, j), (T) value.GetValue(i, j)))
                            {
                                return false;
                            }
                        }
                    }
                }
                return true;
            }
            return false;
        }

        private bool ElementsAreEqual(T o1, T o2)
        {
            // With a serializer, elements are equal when they serialize to the same text; without
            // one, T.Equals decides.
            return IsCustom ? Serializer.ToString(o1) == Serializer.ToString(o2) : o1.Equals(o2);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        private string GetStringValue()
        {
            if (Serializer == null)
            {
                return rank == 1
                           ? ArrayStringSerializer<T>.ToString((T[]) value)
                           : ArrayStringSerializer<T>.ToString((T[,]) value);
            }
            return rank == 1 ? ArrayStringSerializer<T>.ToString((T[]) value, Serializer) : ArrayStringSerializer<T>.ToString((T[,]) value, Serializer);
        }

        private Array GetFromString(string txt)
        {
            if (Serializer != null)
            {
                return ArrayStringSerializer<T>.FromString(txt, Serializer);
            }
            return ArrayStringSerializer<T>.FromString(txt);
        }
    }
}

using System;

namespace CyveZo.Ratatosk.Product
{
    /// <summary>
    /// Checks every element of a one- or two-dimensional array of T against one min/max range. Any
    /// other rank or element type is rejected as the wrong type.
    /// </summary>
    internal class ArrayPropertyRangeValidator<T> : PropertyValidator<Array>
    {
        /// <summary>
        /// Gets the minimum value passed to the constructor.
        /// </summary>
        /// <value>The min.</value>
        public object MinValue { get; private set; }

        /// <summary>
        /// Gets the maximum value passed to the constructor.
        /// </summary>
        /// <value>The max.</value>
        public object MaxValue { get; private set; }

        private readonly int Rank;

        private readonly PropertyRangeValidator<T> rangeValidator;

        /// <summary>
        /// Initializes a new instance of the <see cref="ArrayPropertyRangeValidator{T}"/> class.
        /// </summary>
        /// <param name="minValue">The min value for the array elements.</param>
        /// <param name="maxValue">The max value for the array elements.</param>
        /// <param name="rank">The rank of the validated arrays.</param>
        public ArrayPropertyRangeValidator(object minValue, object maxValue, int rank)
        {
            this.MinValue = minValue;
            this.MaxValue = maxValue;
            this.rangeValidator = new PropertyRangeValidator<T>(minValue, maxValue);
            this.Rank = rank;
        }

        /// <summary>
        /// Called when a value needs to be validated.
        /// </summary>
        /// <param name="value">The value that needs to be validated.</param>
        /// <exception cref="PropertyValidationException">Indicates that the value that was provided is not a
        /// valid value for the property in question.</exception>
        public override void Validate(object value)
        {
            if (value == null)
            {
                throw new PropertyValidationException("must not be null");
            }

            // The element type must be exactly T; an array of a derived or convertible type fails
            // the type check.
            if (value.GetType().IsArray && value.GetType().GetElementType() == typeof(T) && this.Rank == value.GetType().GetArrayRank())
            {
                // Any rank other than 2 is treated as one-dimensional. The rank is compared above,
                // so this cast only runs for T[] values.
                if (this.Rank == 2)
                {
                    T[,] array = (T[,]) value;
                    int maxX = array.GetUpperBound(0);
                    int maxY = array.GetUpperBound(1);
                    // Looping from GetLowerBound to GetUpperBound also covers arrays whose indices
                    // do not start at zero.
                    for (int x = array.GetLowerBound(0); x <= maxX; x++)
                    {
                        for (int y = array.GetLowerBound(1); y <= maxY; y++)
                        {
                            T t = array[x, y];
                            // Validation stops at the first element out of range, and the range
                            // validator's exception passes through unchanged.
                            this.rangeValidator.Validate(t);
                        }
                    }
                }
                else
                {
                    T[] array = (T[]) value;
                    for (int i = 0; i < array.Length; i++)
                    {
                        T t = array[i];
                        this.rangeValidator.Validate(t);
                    }
                }

            }
            else
            {

                throw new PropertyValidationException("Wrong type. Expected {0} but got {1}.", typeof(T).Name, value.GetType().Name);
            }
        }
    }
}

/*
 * Rejects any value that is not a T[] of exactly the length fixed at construction, by throwing
 * PropertyValidationException.
 */
using System;

namespace CyveZo.Ratatosk.Product
{
    internal class ArrayPropertyLengthValidator<T> : PropertyValidator<T>
    {
        private readonly int requiredLength;

        public ArrayPropertyLengthValidator(int length)
        {
            this.requiredLength = length;
        }

        public override void Validate(object arg)
        {
            // A value that cannot be cast to T[] also becomes null here and is reported with the
            // null message.
            var array = arg as T[];
            if (array == null)
            {
                throw new PropertyValidationException("Array must not be null.");
            }
            if (array.Length != this.requiredLength)
            {
                throw new PropertyValidationException("Array must have length exactly {0}, had {1}.", this.requiredLength, array.Length);
            }
        }

    }
}

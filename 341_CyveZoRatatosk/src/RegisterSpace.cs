using System;
using CyveZo.Ratatosk.Communication.Properties;

namespace CyveZo.Ratatosk
{
    /// <summary>
    /// Defines an individual register space
    /// </summary>
    [Serializable]
    public class RegisterSpace
    {
        /// <summary>
        /// Initialize a 'RegisterSpace'
        /// </summary>
        public RegisterSpace(string name, int wordSize)
        {
            // Applies the same argument rules as MemorySpace. There is no upper limit on word
            // size.
            if (name == null)
            {
                throw new ArgumentNullException(nameof(name));
            }
            if (name.Length == 0)
            {
                throw new ArgumentException(Resources.NonEmptyStringRequired, nameof(name));
            }
            if (wordSize <= 0)
            {
                throw new ArgumentOutOfRangeException(nameof(wordSize), wordSize, Resources.PositiveNumberRequired);
            }

            Name = name;
            WordSize = wordSize;
        }

        /// <summary>
        /// Gets the name of the register space
        /// </summary>
        public string Name { get; private set; }

        /// <summary>
        /// Gets the word size of the register space
        /// </summary>
        /// <remarks>
        /// This is a number from 1 to 8. The value 0 is reserved for the case when size is undefined.
        /// </remarks>
        public int WordSize { get; private set; }
    }
}

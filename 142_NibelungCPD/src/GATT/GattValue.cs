/*
 * Wraps a GATT value as a byte array copied from the input, with indexed access and a hex string
 * form.
 */
namespace Nibelung.CPD.GATT
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;
    using System.Linq;
    using CyveZo.Nibelung.Core;

    public class GattValue
    {
        public IReadOnlyCollection<byte> Data { get; }

        /// <summary>
        /// ElementAt on the stored array throws ArgumentOutOfRangeException for an index outside
        /// the data.
        /// </summary>
        public byte this[int index] => Data.ElementAt(index);

        public GattValue(IEnumerable<byte> data)
        {
            if (data == null)
            {
                throw new ArgumentNullException(nameof(data));
            }

            // Copied with ToArray, so later changes to the caller's sequence do not affect Data.
            Data = data.ToArray();
        }

        [ExcludeFromCodeCoverage]
        public override string ToString()
        {
            return Data.ToHexString(false);
        }
    }
}

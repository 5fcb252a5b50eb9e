/*
 * Wraps a raw byte payload as an SMP response; a null payload throws ArgumentNullException.
 */
using System;

namespace CyveZo.Nibelung.SMP.Domain
{
    internal class GenericDataResponse : SmpResponseBase
    {
        public byte[] Value { get; }

        public GenericDataResponse(byte[] value)
        {
            Value = value ?? throw new ArgumentNullException(nameof(value));
        }
    }
}

/*
 * Immutable response to a prepare-write request, holding the attribute handle, offset and value
 * bytes it reports. A null value throws, and the array is kept by reference. ToString prints only
 * the value length, so 20 bytes show as Data length: 20.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using CyveZo.Nibelung.Core.Domain;

namespace CyveZo.Nibelung.Communication.Base.ATT.Response
{
    public class PrepareWriteResponse : AttResponseBase
    {
        #region Properties

        public AttributeHandle AttributeHandle { get; }
        public ushort Offset { get; }
        public byte[] Value { get; }

        #endregion

        #region Constructors

        public PrepareWriteResponse(AttributeHandle attributeHandle, ushort offset, byte[] value)
        {
            AttributeHandle = attributeHandle;
            Offset = offset;
            Value = value ?? throw new ArgumentNullException(nameof(value));
        }

        #endregion

        #region Overrides
        
        [ExcludeFromCodeCoverage]
        public override string ToString()
        {
            return $"AttributeHandle: {AttributeHandle}, Offset: {Offset}, Data length: {Value.Length}";
        }
        #endregion
    }
}

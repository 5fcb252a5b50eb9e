/*
 * Declares a disposable GATT descriptor, identified by UUID and handle, whose value can be read
 * and written either blocking or as a Task, with or without a write response.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace CyveZo.Nibelung.Communication.Base.GATT
{
    public interface IDescriptor : IGattEntityBase
                                    , IEquatable<IDescriptor>
    {
        byte[] ReadValue();

        Task<byte[]> ReadValueAsync();

        void WriteValue(byte[] value);

        /// <summary>
        /// The IEnumerable overloads accept any byte sequence rather than only an array.
        /// </summary>
        void WriteValue(IEnumerable<byte> value);

        Task WriteValueAsync(byte[] value);

        Task WriteValueAsync(IEnumerable<byte> value);

        void WriteValueWithoutResponse(byte[] value );

        void WriteValueWithoutResponse(IEnumerable<byte> value);

        Task WriteValueWithoutResponseAsync(byte[] value);

        Task WriteValueWithoutResponseAsync(IEnumerable<byte> value);
    }
}

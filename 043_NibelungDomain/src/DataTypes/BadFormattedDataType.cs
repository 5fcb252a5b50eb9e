/*
 * Keeps a field that failed to decode, with its type, raw bytes and error text, so it can still be
 * reported and packed.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace Nibelung.Domain.DataTypes
{
    public class BadFormattedDataType : BaseDataType
    {
        public string ErrorMessage { get; }

        public BadFormattedDataType(DataFieldType dataFieldType, byte[] rawData, string errorMessage)
            : base(dataFieldType, rawData)
        {
            // A null message throws instead of being stored.
            ErrorMessage = errorMessage ?? throw new ArgumentNullException(nameof(errorMessage));
        }

        [ExcludeFromCodeCoverage]
        public override string ToString()
        {
            return $"Badly formatted data type: {Name}, Error: {ErrorMessage}";
        }
    }
}

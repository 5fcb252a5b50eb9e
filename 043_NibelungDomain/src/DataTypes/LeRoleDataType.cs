/*
 * Decodes the one-byte LE role field into LeRole. Byte values that LeRole does not define map to
 * Reserved.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace Nibelung.Domain.DataTypes
{
    public class LeRoleDataType : BaseDataType
    {
        /// <summary>
        /// Keeps the original byte so that a Reserved role can still show which value arrived.
        /// </summary>
        private readonly byte _rawRoleValue;

        public LeRole Role { get; }

        public LeRoleDataType(byte[] rawData)
            : base(DataFieldType.LERole, rawData)
        {
            if (rawData.Length != 1)
            {
                throw new DecodeDataTypeException("Incorrect size: {0}", rawData.Length);
            }

            _rawRoleValue = rawData[0];

            if (Enum.IsDefined(typeof(LeRole), _rawRoleValue))
            {
                Role = (LeRole) _rawRoleValue;
            }
            else
            {
                Role = LeRole.Reserved;
            }
        }

        [ExcludeFromCodeCoverage]
        public override string ToString()
        {
            if (Role != LeRole.Reserved)
            {
                return Role.ToString();
            }

            // An undefined byte n prints as "Reserved (n)" instead of the enum name.
            return $"Reserved ({_rawRoleValue})";
        }
    }
}

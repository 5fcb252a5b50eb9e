/*
 * Wraps the decoded data types of one advertisement, starting from an empty type map when none is
 * given and rejecting null otherwise, and derives its hash code from the wrapped data types.
 */
using CyveZo.Nibelung.Communication.Base.HCI.Advertising;
using Nibelung.Domain;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace Nibelung.CPD.Device
{
    /// <summary>
    /// The contents of the last received advertisement
    /// </summary>
    internal class AdData : IAdData
    {
        public DecodedDataTypes DataTypes { get; }

        public AdData()
        {
            DataTypes = new DecodedDataTypes(new Dictionary<string, Domain.DataTypes.BaseDataType[]>());
        }

        public AdData(DecodedDataTypes dataTypes)
        {
            // Both constructors set DataTypes, so it is never null after construction.
            DataTypes = dataTypes ?? throw new ArgumentNullException(nameof(dataTypes));
        }

        public override int GetHashCode() => DataTypes.GetHashCode();

        [ExcludeFromCodeCoverage]
        public override string ToString() => string.Format("DataTypes: {0}", DataTypes);
    }
}

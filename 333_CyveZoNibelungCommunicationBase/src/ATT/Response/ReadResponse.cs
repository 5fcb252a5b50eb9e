/*
 * Wraps the bytes returned by read, blob read and multiple read requests, as the IAttController
 * return types show. A null array throws, and a non-null one is kept by reference. GetDataAsString
 * renders it with the ToHexString extension for ToString.
 */
using System;
using System.Diagnostics.CodeAnalysis;

using CyveZo.Nibelung.Core;

namespace CyveZo.Nibelung.Communication.Base.ATT.Response
{
    public class ReadResponse : AttResponseBase
    {
        #region Properties

        public byte[] Data { get; }

        #endregion

        #region Constructors

        public ReadResponse(byte[] value)
        {
            Data = value ?? throw new ArgumentNullException(nameof(value));
        }

        #endregion

        #region Enablers
        public string GetDataAsString()
        {
            return Data.ToHexString();
        }

        #endregion

        #region Overrides

        [ExcludeFromCodeCoverage]
        public override string ToString()
        {
            return $"Values: {GetDataAsString()}";
        }

        #endregion
    }
}

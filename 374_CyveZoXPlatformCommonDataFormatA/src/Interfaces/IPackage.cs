using System.Collections.Generic;

namespace CyveZo.XPlatform.CommonDataFormatAPI.Interfaces
{
    /// <summary>
    /// The Data object that is to be tacked in between the header and the signature.
    /// </summary>
    public interface IPackage
    {
        /// <summary>
        /// Hashes are produced when instruments are built from deserialized data, so these may be
        /// empty before that.
        /// </summary>
        List<string> MetaDataHashes { get; }

        List<string> PayloadDataHashes { get; }

        /// <summary>
        /// Deserializes signed data into NonStaticIntrument fields. 
        /// <para>
        /// Note that hashes are calculated, when NonstaticIntruments are created 
        /// based on the data propagated by this method.
        /// </para>
        /// </summary>
        /// <param name="jsonPackageData">Serialized package data. Typically an instance of <seealso cref="CyveZo.XPlatform.CommonDataFormatAPI.Models.SignedPackage"/>.</param>
        void DeSerializeData(string jsonPackageData);
    }
}

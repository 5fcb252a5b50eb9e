/*
 * Parses a fixed 46-byte authentication record into typed fields. GetDataFromBytes first checks
 * the array length against Size. It then reads each field at the start offset listed in the
 * private enum. Short integers are read with BitConverter in the machine's byte order, single
 * bytes are read directly, and the challenge and certificate bytes become Base64 strings.
 * RFTInitialAuthenticationPackageDataModel.GetAuthenticationData calls it with decoded bytes.
 */
using System;

namespace CyveZo.XPlatform.CloudCommonData.Models
{
    public class RFTAuthenticationDataModel
    {
        /// <summary>
        /// Each member is the start offset of a field, and the gap to the next member is that
        /// field's width. Index and Type take 2 bytes each. Challenge runs from 4 to 20, which is
        /// 16 bytes. The certificate size is 2 bytes at offset 22, and certificate bytes run from
        /// 24 up to Size.
        /// </summary>
        private enum RFTAuthenticationDataModelDataOffset : int
        {
            IndexOffset = 0,
            TypeOffset = 2,
            ChallengeOffset = 4,
            KeyGenerationTypeOffset = 20,
            SharedIndexOffset = 21,
            EncryptedCertificateSizeOffset = 22,
            EncryptedCertificateOffset = 24,
            Size = 46
        }

        public Int16 Index { get; set; }
        public Int16 Type { get; set; }
        public string Challenge { get; set; }

        public byte KeyGenerationType { get; set; }

        public byte SharedIndex { get; set; }
        public Int16 EncryptedCertificateSize { get; set; }
        public string EncryptedCertificate { get; set; } 

        #region Public Methods

        public static RFTAuthenticationDataModel GetDataFromBytes(byte[] value)
        {
            RFTAuthenticationDataModel result = null; 
            // Any length other than exactly 46 bytes, including an empty array, returns null with
            // no field read.
            if (value.Length == (int)RFTAuthenticationDataModelDataOffset.Size)
            {
                result = new RFTAuthenticationDataModel();
                result.Index = BitConverter.ToInt16(value, (int)RFTAuthenticationDataModelDataOffset.IndexOffset);
                result.Type = BitConverter.ToInt16(value, (int)RFTAuthenticationDataModelDataOffset.TypeOffset);
                // The challenge width is computed as KeyGenerationTypeOffset minus
                // ChallengeOffset, 20 - 4 = 16 bytes.
                result.Challenge = Convert.ToBase64String(value, (int)RFTAuthenticationDataModelDataOffset.ChallengeOffset, ((int)RFTAuthenticationDataModelDataOffset.KeyGenerationTypeOffset - (int)RFTAuthenticationDataModelDataOffset.ChallengeOffset));
                result.KeyGenerationType = value[(int)RFTAuthenticationDataModelDataOffset.KeyGenerationTypeOffset];
                result.SharedIndex = value[(int)RFTAuthenticationDataModelDataOffset.SharedIndexOffset];
                result.EncryptedCertificateSize = BitConverter.ToInt16(value, (int)RFTAuthenticationDataModelDataOffset.EncryptedCertificateSizeOffset);

                // The start is 22 + 2 = 24, which leaves at most 22 bytes before the end. The
                // count comes from the record itself. Convert.ToBase64String throws
                // ArgumentOutOfRangeException for a negative count or one above 22.
                result.EncryptedCertificate = Convert.ToBase64String(value, ((int)RFTAuthenticationDataModelDataOffset.EncryptedCertificateSizeOffset + sizeof(Int16)), (int)result.EncryptedCertificateSize);                
            }

            return result;
        } 
        #endregion
    }
}

/*
 * Decodes a 78-byte initial authentication package, supplied as raw bytes or as a Base64 string,
 * into typed fields. Both parsing constructors go through InitializeMembers. That method leaves
 * every property at its default when the input is null, empty or not exactly 78 bytes. Text fields
 * are decoded as UTF-8 slices, and integers are read with BitConverter in the machine's byte
 * order. GetAuthenticationData turns the stored Base64 data back into bytes and passes them to
 * RFTAuthenticationDataModel.GetDataFromBytes, which returns null unless it gets exactly 46 bytes.
 */
using System;
using CyveZo.XPlatform.CloudCommonData;

namespace CyveZo.XPlatform.CloudCommonData.Models
{
    public class RFTInitialAuthenticationPackageDataModel
    {
        #region Constructors

        /// <summary>
        /// Field widths follow from consecutive offsets. The timestamp is 6 bytes and RFTID is a
        /// 4-byte int. HIID is 20 bytes, the Bluetooth address 6 bytes and the data length 2 bytes.
        /// Authentication data may fill 78 - 40 = 38 bytes.
        /// </summary>
        private enum RFTInitialAuthenticationPackageDataModelOffset : int
        {
            PackageTypeOffset = 0,
            HSMTimeStampOffset = 2,
            RFTIDOffset = 8,
            HIIDOffset = 12,
            BlueToothAddressOffset = 32,
            AuthenticationDataLengthOffset = 38,
            AuthenticationDataOffset = 40,
            Size = 78
        }

        public RemoteFineTuningAuthPackageType Type { get; set; }
        public string HSMTimeStamp { get; set; }
        public int RFTID { get; set; }
        public string HIID { get; set; }
        public string BlueToothAddress { get; set; }
        public Int16 AuthenticationDataLength { get; set; }
        public string AuthenticationData { get; set; }

        /// <summary>
        /// Leaves every property at its default (null strings, zero numbers), for callers that fill
        /// the properties themselves.
        /// </summary>
        public RFTInitialAuthenticationPackageDataModel()
        {

        }

        public RFTInitialAuthenticationPackageDataModel(byte[] modelData)
        {
            InitializeMembers(modelData);
        }

        public RFTInitialAuthenticationPackageDataModel(string modelDataInBase64string)
        {
            // A null or empty string skips parsing entirely. A string that is not valid Base64
            // makes Convert.FromBase64String throw FormatException before InitializeMembers runs.
            if (!string.IsNullOrEmpty(modelDataInBase64string))
            {
                InitializeMembers(Convert.FromBase64String(modelDataInBase64string));
            }
        }

        #endregion
        #region InitializeMembers

        private void InitializeMembers(byte[] modelData)
        {
            if ((modelData != null) && (modelData.Length == (int)RFTInitialAuthenticationPackageDataModelOffset.Size))
            {
                // The cast from the two-byte value does not check that it is a defined member of
                // RemoteFineTuningAuthPackageType.
                this.Type = (RemoteFineTuningAuthPackageType)BitConverter.ToInt16(modelData, (int)RFTInitialAuthenticationPackageDataModelOffset.PackageTypeOffset);
                // UTF-8 decoding keeps any zero padding bytes as '\0' characters, so the string
                // always covers the full 6-byte slice. HIID and BlueToothAddress below behave the
                // same way.
                this.HSMTimeStamp = System.Text.Encoding.UTF8.GetString(modelData, (int)RFTInitialAuthenticationPackageDataModelOffset.HSMTimeStampOffset, (int)RFTInitialAuthenticationPackageDataModelOffset.RFTIDOffset - (int)RFTInitialAuthenticationPackageDataModelOffset.HSMTimeStampOffset);
                this.RFTID = BitConverter.ToInt32(modelData, (int)RFTInitialAuthenticationPackageDataModelOffset.RFTIDOffset);
                this.HIID = System.Text.Encoding.UTF8.GetString(modelData, (int)RFTInitialAuthenticationPackageDataModelOffset.HIIDOffset, (int)RFTInitialAuthenticationPackageDataModelOffset.BlueToothAddressOffset - (int)RFTInitialAuthenticationPackageDataModelOffset.HIIDOffset);
                this.BlueToothAddress = System.Text.Encoding.UTF8.GetString(modelData, (int)RFTInitialAuthenticationPackageDataModelOffset.BlueToothAddressOffset, (int)RFTInitialAuthenticationPackageDataModelOffset.AuthenticationDataLengthOffset - (int)RFTInitialAuthenticationPackageDataModelOffset.BlueToothAddressOffset);
                this.AuthenticationDataLength = BitConverter.ToInt16(modelData, (int)RFTInitialAuthenticationPackageDataModelOffset.AuthenticationDataLengthOffset);
                // The length comes from the package itself. A value above 38, or a negative one,
                // leaves AuthenticationData unset.
                if ((AuthenticationDataLength >= 0) && (AuthenticationDataLength <= (int)RFTInitialAuthenticationPackageDataModelOffset.Size - (int)RFTInitialAuthenticationPackageDataModelOffset.AuthenticationDataOffset))
                {
                    // For example, a length of 38 encodes bytes 40 to 77, the whole tail. A length
                    // of 0 stores an empty string, which GetAuthenticationData treats the same as
                    // no data.
                    this.AuthenticationData = Convert.ToBase64String(modelData, (int)RFTInitialAuthenticationPackageDataModelOffset.AuthenticationDataOffset, (int)AuthenticationDataLength);
                }
            }
        }
        #endregion

        #region Public Methods

        public RFTAuthenticationDataModel GetAuthenticationData()
        {
            RFTAuthenticationDataModel result = null;

            // Unset or empty data returns null without decoding.
            if (!string.IsNullOrEmpty(this.AuthenticationData))
            {
                byte[] value = Convert.FromBase64String(this.AuthenticationData);

                // The decoded byte count must equal the stored length field. When properties were
                // set by hand and disagree, the result is null.
                if (value.Length == this.AuthenticationDataLength)
                {
                    result = RFTAuthenticationDataModel.GetDataFromBytes(value);
                }
            }

            return result;
        }
        #endregion
    }
}

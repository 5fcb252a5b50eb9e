/*
 * Keeps one in-memory PatientConsentData record and exposes its fields as typed properties,
 * converting between strings and the record's raw byte fields. The constructor calls
 * ResetToDefault, LoadPatientConsentData replaces the record from a device byte array, and
 * GetConsentDataByteArray turns it back into bytes, with VERSION stamped in along the way. Getters
 * go through GetData, which catches and logs conversion errors and then returns an empty string.
 * Setters go through SetData, whose validation and parse exceptions reach the caller. Hex
 * identifiers are converted at two characters per byte.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using CyveZo.Fuse2.DeviceAccessLayer.Common;
using CyveZo.Fuse2.DeviceAccessLayer.Interfaces;
using CyveZo.Fuse3.Logging;

namespace CyveZo.Fuse2.DeviceAccessLayer
{
    /// <summary>
    /// Provides access to Patient Consent data within the Fitting device.
    /// </summary>
    public class PatientConsentDataStorage : IPatientConsentDataStorage
    {
      #region Constants

        /// <summary>
        /// Sixteen hex characters at two characters per byte fill exactly ID_SIZE (8) bytes, which
        /// is the store ID size.
        /// </summary>
        private const int MAX_ID_STR_LEN = 16;
        private const int MAX_COUNTRY_CODE_LEN = 2;
        private const int GUID_LEN = 16;
        private const int ID_SIZE = 8;
        private const byte VERSION = 0x1;     // Stores must initialize to this version.

      #endregion

      #region Fields

        private PatientConsentData _Data;
        /// <summary>
        /// Set from Marshal.SizeOf of the record in ResetToDefault. Loading data does not change
        /// it.
        /// </summary>
        private int _BytesAvailable;   // CONSTANT_SIZE
        private int _BytesUsed;        // Always update when data is loaded from storage.

      #endregion

      #region Constructors

        public PatientConsentDataStorage()
        {
            ResetToDefault();
        }

      #endregion
      
      #region Properties

        public int BytesAvailable
        {
            get { return _BytesAvailable; }
        }

        public int BytesUsed
        {
            get { return _BytesUsed; }
        }

        public byte Version
        {
            get { return _Data.Version; }
        }

        public HcpIdType HcpIdType
        {
            get
            {
                HcpIdType type;
                // GetData returns the stored byte as a decimal string, such as "1", and
                // Enum.TryParse reads that number back into the enum. If parsing fails, the result
                // is the enum's zero value.
                Enum.TryParse(GetData(PatientConsentIdentifier.HcpIdType), out type);
                return type;
            }
            set { SetData(PatientConsentIdentifier.HcpIdType,(byte) value); }
        }

        public string HcpId
        {
            get { return GetData(PatientConsentIdentifier.HcpId); }
            set { SetData(PatientConsentIdentifier.HcpId, value); }
        }

        public string StoreId
        {
            get { return GetData(PatientConsentIdentifier.StoreId); }
            set { SetData(PatientConsentIdentifier.StoreId, value); }
        }

        public string PatientGuid
        {
            get { return GetData(PatientConsentIdentifier.PatientGUID); }
            set { SetData(PatientConsentIdentifier.PatientGUID, value); }
        }

        public string CountryCode
        {
            get { return GetData(PatientConsentIdentifier.CountryCode); }
            set { SetData(PatientConsentIdentifier.CountryCode, value); }
        }

        public bool IsNoahPatient
        {
            // GetData yields "True" or "False", which Convert.ToBoolean parses back. An empty
            // string from a caught error would make this call throw.
            get { return Convert.ToBoolean(GetData(PatientConsentIdentifier.IsNoahPatient)); }
            set { SetData(PatientConsentIdentifier.IsNoahPatient, value); }
        }

        public string JALLERIXPatientId
        {
            get { return GetData(PatientConsentIdentifier.JALLERIXPatientId); }
            set { SetData(PatientConsentIdentifier.JALLERIXPatientId, value); }
        }
      #endregion

      #region Public Methods
        
        public byte[] GetConsentDataByteArray()
        {
            // The record is always written out with the current VERSION, whatever was loaded.
            if (_Data.Version != VERSION)
            {
                _Data.Version = VERSION;
            }
            return MarshalHelper.CastToArray(_Data);
        }

        public void LoadPatientConsentData(byte[] data)
        {
            // A null or empty array is ignored, so the current record and byte counts stay as they
            // were.
            if ((data != null) && (data.Length > 0))
            {
                _Data = MarshalHelper.CastToStruct<PatientConsentData>(data);
                // A zero version, as in blank storage, is treated as the current version.
                if (_Data.Version == 0)
                {
                    _Data.Version = VERSION;
                }
                // Bytes used is the whole record size minus the length of its UnusedData field.
                _BytesUsed = _BytesAvailable - _Data.UnusedData.Length;
            }
        }

        /// <summary>
        /// Restores the storage to default values.
        /// </summary>
        public void ResetToDefault()
        {
            _Data = new PatientConsentData();

            // This must be set to same value.
            _Data.Version = VERSION;

            // Marshal.SizeOf gives the unmanaged size of the record, so BytesAvailable matches the
            // byte layout that is exchanged with the device.
            _BytesAvailable = Marshal.SizeOf(_Data);
            _BytesUsed = 0;
        }

      #endregion
      
      #region Private Methods

        private string GetData(PatientConsentIdentifier identifier)
        {
            // Any exception below is logged and the method still returns this value. Callers
            // therefore get an empty string both for unset fields and for bad data.
            string returnValue = string.Empty;
            try
            {
                switch (identifier)
                {
                    case PatientConsentIdentifier.HcpIdType:
                        returnValue = Convert.ToByte(_Data.HcpIdType).ToString();
                        break;
                    case PatientConsentIdentifier.HcpId:
                        returnValue = GetStoredHcpId();
                        break;
                    case PatientConsentIdentifier.StoreId:
                        // An all-zero store ID reads as empty. Otherwise each byte becomes two
                        // uppercase hex digits, so bytes 0x00,0xA1 read as "00A1".
                        returnValue = _Data.StoreId.All(b => b == 0x0) ? string.Empty : BytesToHexString(_Data.StoreId, 2);
                        break;
                    case PatientConsentIdentifier.PatientGUID:
                        // An all-zero GUID block means unset. Otherwise Guid formats it in the
                        // default hyphenated lowercase form.
                        if (!_Data.PatientGUID.All(b => b == 0x0))
                        {
                            var guid = new Guid(_Data.PatientGUID);
                            returnValue = guid.ToString();
                        }
                        break;
                    case PatientConsentIdentifier.CountryCode:
                        returnValue = _Data.CountryCode.All(b => b == 0x0) ? string.Empty : Encoding.UTF8.GetString(_Data.CountryCode);
                        break;
                    case PatientConsentIdentifier.IsNoahPatient:
                        returnValue = Convert.ToBoolean(_Data.IsNoahPatient).ToString();
                        break;
                    case PatientConsentIdentifier.JALLERIXPatientId:
                        // Reads 8 bytes from offset 0 in the machine's byte order, matching
                        // BitConverter.GetBytes in SetData. An array shorter than 8 bytes throws
                        // and is handled by the catch.
                        returnValue = BitConverter.ToInt64(_Data.JALLERIXPatientId, 0).ToString();
                        break;
                }
            }
            catch (Exception ex)
            {
                CyveZoLogger.Instance.Log("Unable to retrieve patient consent data. Message: " + ex.Message,
                    XPlatform.Logging.Interfaces.Category.Exception);

            }
            return returnValue;
        }

        private string GetStoredHcpId()
        {
            string hcpStoredId = string.Empty;
            // The HcpIdType property is read again here, which parses the stored type byte through
            // GetData. A type that is neither HexString nor Guid gives an empty string.
            if (HcpIdType == HcpIdType.HexString)
            {
                // Trailing zero bytes are dropped, so a short ID padded with zeros comes back
                // without its padding, while zero bytes inside the ID are kept.
                var hcpIdBytes = _Data.HcpId.Take(ID_SIZE).Reverse().SkipWhile(b => b == 0x0).Reverse().ToArray();
                hcpStoredId = hcpIdBytes != null ? BytesToHexString(hcpIdBytes) : string.Empty;
            }
            else if (HcpIdType == HcpIdType.Guid)
            {
                // All 16 bytes are passed to the Guid constructor, which requires exactly 16
                // bytes; an all-zero block reads as empty.
                var hcpIdBytes = _Data.HcpId.Take(GUID_LEN).ToArray();
                // Sixteen zero bytes mean no ID was stored, so they read as empty rather than as
                // an all-zero GUID.
                if (hcpIdBytes.Any(b => b != 0x0))
                {
                    var hcpGuid = new Guid(hcpIdBytes);
                    hcpStoredId = hcpGuid.ToString();
                }
                else
                {
                    hcpStoredId = string.Empty;
                }
            }

            return hcpStoredId;
        }

        private bool SetData(PatientConsentIdentifier identifier, object dataValue)
        {
            var returnStatus = true;
            // There is no catch, so argument and format exceptions from the cases below propagate
            // to the property setter.
            try
            {
                switch (identifier)
                {
                    case PatientConsentIdentifier.HcpIdType:
                        // The value is converted via its string form. The HcpIdType setter passes
                        // the enum cast to a byte, so "1" becomes 1, and a null value gives an
                        // empty string, which Convert.ToByte rejects.
                        var idType = Convert.ToByte(dataValue != null ? dataValue.ToString() : string.Empty);
                        _Data.HcpIdType = idType;
                        break;
                    case PatientConsentIdentifier.HcpId:
                        var hcpIdBytes = new byte[GUID_LEN];
                        var idValue = dataValue != null ? dataValue.ToString() : string.Empty;
                        if (string.IsNullOrEmpty(idValue))
                        {
                            hcpIdBytes = new byte[GUID_LEN];
                            Array.Clear(hcpIdBytes, 0, hcpIdBytes.Length);
                        }
                        else
                        {
                            Guid guidValue;
                            // A value that parses as a GUID is stored as its 16 Guid bytes.
                            // Anything else is treated as hex, such as "1234" becoming 0x12,0x34
                            // followed by zero padding. More than 32 hex characters yields over 16
                            // bytes and BlockCopy throws.
                            var isGuid = Guid.TryParse(idValue, out guidValue);
                            var id = isGuid ? guidValue.ToByteArray() : HexStringToBytes(idValue, 2);
                            Buffer.BlockCopy(id, 0, hcpIdBytes, 0, id.Length);
                        }

                        _Data.HcpId = hcpIdBytes;
                        break;
                    case PatientConsentIdentifier.StoreId:
                        var sValue = dataValue != null ? dataValue.ToString() : string.Empty;
                        // The limit counts characters. At two per byte, 16 characters give at most
                        // 8 bytes.
                        if (sValue.Length > MAX_ID_STR_LEN)
                        {
                            throw new ArgumentException("String length cannot be greater than " + MAX_ID_STR_LEN + " characters", identifier.ToString());
                        }
                        var storeIdBytes = new byte[ID_SIZE];
                        if (string.IsNullOrEmpty(sValue))
                        {
                            Array.Clear(storeIdBytes, 0, storeIdBytes.Length);
                        }
                        else
                        {
                            var idStr = dataValue != null ? dataValue.ToString() : string.Empty;
                            // The array is only as long as the hex string allows, so "00A1" stores
                            // 2 bytes rather than ID_SIZE. An odd-length string drops its last
                            // character: "ABC" stores only 0xAB.
                            storeIdBytes = HexStringToBytes(idStr, 2);
                        }
                        _Data.StoreId = storeIdBytes;
                        break;
                    case PatientConsentIdentifier.PatientGUID:
                        var patientGuidStr = dataValue != null ? dataValue.ToString() : string.Empty;
                        var patientGuidBytes = new byte[GUID_LEN];
                        if (string.IsNullOrEmpty(patientGuidStr))
                        {
                            Array.Clear(patientGuidBytes, 0, patientGuidBytes.Length);
                        }
                        else
                        {
                            // Guid.Parse throws on a non-empty string that is not a GUID, and the
                            // exception propagates.
                            var guild = Guid.Parse(patientGuidStr);
                            patientGuidBytes = guild.ToByteArray();
                        }
                        _Data.PatientGUID = patientGuidBytes;
                        break;
                    case PatientConsentIdentifier.CountryCode:
                        var countryCode = dataValue != null ? dataValue.ToString() : string.Empty;
                        // The check counts characters, not encoded bytes, so a two-character code
                        // with non-ASCII letters encodes to more than two bytes.
                        if (countryCode.Length > MAX_COUNTRY_CODE_LEN)
                        {
                            throw new ArgumentException("String length cannot be greater than " + MAX_COUNTRY_CODE_LEN +" characters", identifier.ToString());
                        }

                        var ccBytes = new byte[MAX_COUNTRY_CODE_LEN];
                        if (string.IsNullOrEmpty(countryCode))
                        {
                            Array.Clear(ccBytes, 0, ccBytes.Length);
                        }
                        else
                        {
                            ccBytes = Encoding.UTF8.GetBytes(countryCode);
                        }
                        _Data.CountryCode = ccBytes;
                        break;
                    case PatientConsentIdentifier.IsNoahPatient:
                        // Convert.ToByte maps true to 1 and false to 0. A null value stores 0.
                        var isNoahPatient = dataValue != null ? Convert.ToByte(dataValue) : (byte)0;
                        _Data.IsNoahPatient = isNoahPatient;
                        break;
                    case PatientConsentIdentifier.JALLERIXPatientId:
                        var jallerixPatientId = dataValue != null ? Convert.ToInt64(dataValue) : 0;
                        // GetBytes always returns 8 bytes for a long, in machine byte order.
                        _Data.JALLERIXPatientId = BitConverter.GetBytes(jallerixPatientId);
                        break;
                }
            }
            finally
            {
                returnStatus = false;
            }

            return returnStatus;
        }

        private byte[] HexStringToBytes(string dataValue, int numberCharsPerByte)
        {
            if (string.IsNullOrEmpty(dataValue) )
            {
                throw new ArgumentNullException("dataValue");
            }

            // A string shorter than one byte's worth of characters is rejected, so a single hex
            // digit such as "A" throws here.
            if (numberCharsPerByte <= 0 || numberCharsPerByte > dataValue.Length)
            {
                throw new ArgumentOutOfRangeException("numberCharsPerByte");
            }

            // Integer division drops any leftover characters. With 5 characters at 2 per byte, the
            // length is 2 and the fifth character is ignored.
            var byteArrayLength = dataValue.Length / numberCharsPerByte;

            var byteData = new byte[byteArrayLength];
            for (int dataIndex = 0, byteIndex = 0; dataIndex < dataValue.Length && byteIndex < byteArrayLength; dataIndex = dataIndex + numberCharsPerByte)
            {
                // Convert.ToByte with base 16 throws a FormatException on any non-hex pair, such
                // as "ZZ".
                byteData[byteIndex++] = Convert.ToByte(dataValue.Substring(dataIndex, numberCharsPerByte), 16);
            }
            return byteData;
        }

        private string BytesToHexString(byte[] hexBytes, int numberFormatChars = 2)
        {
            if (hexBytes == null)
            {
                return string.Empty;
            }
            // Any width other than 2 uses four digits per byte, so 0x0A becomes "000A" instead of
            // "0A".
            var hexFormat = numberFormatChars == 2 ? "X2" : "X4";
            return string.Join(string.Empty, hexBytes.Select(b=> ((int)b).ToString(hexFormat)));
        }

      #endregion
    }
}

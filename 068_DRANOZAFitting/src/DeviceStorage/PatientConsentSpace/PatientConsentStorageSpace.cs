/*
 * Holds a patient consent record on top of the generic DeviceStorageSpace base, keyed by
 * PatientConsentKeys, and exposes its fields as typed properties. Every field property goes
 * through the private GetData and SetData, which branch on the key to turn stored bytes into text
 * and values back into bytes. InitializeData fills each key with a zeroed value of its declared
 * type, and LoadPatientConsentData takes a raw byte array; both update the byte counters.
 * GetConverters supplies byte decoders for the value types the keys declare.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using DRANOZA.Fitting.DeviceAccess.PatientConsent;
using DRANOZA.Fitting.DeviceStorage.Common;
using DRANOZA.Fitting.DeviceStorage.PatientConsentSpace.Interfaces;
 
namespace DRANOZA.Fitting.DeviceStorage.PatientConsentSpace
{
    public class PatientConsentStorageSpace : DeviceStorageSpace<PatientConsentKeys>, IPatientConsentStorageSpace
    {
        #region Constants

        /// <summary>
        /// Caps the length of a StoreId string, and is the HcpId read length for every HcpIdType
        /// other than Ssid.
        /// </summary>
        private const int MAX_ID_STR_LEN = 16;

        /// <summary>
        /// Caps the length of a CountryCode string, and is also passed as the second argument of
        /// the hex string helpers for HcpId and StoreId.
        /// </summary>
        private const int COUNTRY_CODE_LEN = 2;
    
        /// <summary>
        /// The read length for an Ssid HcpId, and the pad length when a written HcpId is not a
        /// GUID.
        /// </summary>
        private const byte HCP_ID_SIZE = 8;
    
        /// <summary>
        /// The pad length when a written HcpId parses as a GUID, matching the 16 bytes from
        /// Guid.ToByteArray.
        /// </summary>
        private const byte HCP_GUID_SIZE = 16;
    
        private const byte VERSION = 1;

        /// <summary>
        /// Sum of all key sizes, 96 for the current layout.
        /// </summary>
        private int _BytesAvailable;
    
        /// <summary>
        /// The total minus UnusedData: 96 - 43 = 53.
        /// </summary>
        private int _BytesUsed;

        /// <summary>
        /// Convert.ToByte returns 0 when GetValue gives null.
        /// </summary>
        public byte Version => Convert.ToByte(this.GetValue(PatientConsentKeys.Version));

        public int BytesAvailable => this._BytesAvailable;

        public int BytesUsed => this._BytesUsed;
    
        public HcpIdType HcpIdType
        {
            get
            {
                HcpIdType hcpIdType;
                // GetData yields the stored byte as text, such as "2". Enum.TryParse reads that as
                // enum value 2 even when no member defines it. An empty string fails the parse and
                // leaves the default 0.
                Enum.TryParse(this.GetData(PatientConsentKeys.HcpIdType), out hcpIdType);
                return hcpIdType;
            }
            // Passing the value as int makes SetData store its number, so 2 becomes the single
            // byte 2.
            set => this.SetData(PatientConsentKeys.HcpIdType, (int)value);
        }
        #endregion      

        /// <summary>
        /// The getter decodes according to HcpIdType, while the setter picks a format from the
        /// string alone. A value reads back as written only when HcpIdType matches it.
        /// </summary>
        public string HcpId
        {
            get => this.GetData(PatientConsentKeys.HcpId);
            set => this.SetData(PatientConsentKeys.HcpId, value);
        }
  
        public string StoreId
        {
            get => this.GetData(PatientConsentKeys.StoreId);
            set => this.SetData(PatientConsentKeys.StoreId, value);
        }

        public string PatientGuid
        {
            get => this.GetData(PatientConsentKeys.PatientGUID);
            set => this.SetData(PatientConsentKeys.PatientGUID, value);
        }

        public string CountryCode
        {
            get => this.GetData(PatientConsentKeys.CountryCode);
            set => this.SetData(PatientConsentKeys.CountryCode, value);
        }

        public bool IsNoahPatient
        {
            get => Convert.ToBoolean(this.GetData(PatientConsentKeys.IsNoahPatient));
            // Stores the one byte from BitConverter.GetBytes(bool). The getter parses the "True"
            // or "False" text that GetData builds.
            set => this.SetData(PatientConsentKeys.IsNoahPatient, value);
        }

        public long PatientId
        {
            // GetData returns the number as text, and Convert.ToInt64 parses it back.
            get => Convert.ToInt64(this.GetData(PatientConsentKeys.PatientId));
            set => this.SetData(PatientConsentKeys.PatientId, value);
        }

        /// <summary>
        /// Gives each key a zero value of its declared type and adds its size to the running total.
        /// </summary>
        public override void InitializeData()
        {
            var enumList = PatientConsentKeys.ToList();
            foreach (var keyInfo in enumList)
            {
                var type = keyInfo.Type;
                object byteVal;
                if (type.IsArray)
                {
                    var eleSize = keyInfo.Size;
                    var eleType = type.GetElementType();
                    // The element count is the byte size divided by the element width; for HcpId,
                    // 16 / 1 = 16 bytes.
                    var unitSize = eleSize / Marshal.SizeOf(eleType);
                    byteVal = Array.CreateInstance(eleType, unitSize);
                }
                else
                {
                    // Scalar keys here are byte or long, so this creates a boxed 0.
                    byteVal = Activator.CreateInstance(type);
                }

                this.SetValue(keyInfo, byteVal);
                this._BytesAvailable += keyInfo.Size;
            }
            this._BytesUsed = this._BytesAvailable - PatientConsentKeys.UnusedData.Size;
        }

        public override Dictionary<Type, Func<byte[], object>> GetConverters()
        {
            var converters = new Dictionary<Type, Func<byte[], object>>();
            converters.Add(typeof(byte), (byteArray) => byteArray[0]);
            // Reads 8 bytes from offset 0 in machine byte order, the same order
            // BitConverter.GetBytes uses when PatientId is written.
            converters.Add(typeof(long), (byteArray) => BitConverter.ToInt64(byteArray, 0));
            converters.Add(typeof(byte[]), (byteArray) => byteArray);
            return converters;
        }

        public void ResetToDefault()
        {
            // Calls the base version directly, bypassing the override above and its counter
            // updates.
            base.InitializeData();
            // Set after the base reset, so the reset record reads version 1.
            this.SetValue(PatientConsentKeys.Version, VERSION);
        }

        public byte[] GetConsentDataByteArray() => this.GetStorageSpaceData();
        
        public void LoadPatientConsentData(byte[] data)
        {
            var enumList = PatientConsentKeys.ToList();
            SetStorageSpaceData(enumList, data);
            // Recomputed from the key sizes, not from the data length: 96 available and 53 used.
            this._BytesAvailable = enumList?.Select(x => x.Size).Sum() ?? 0;
            this._BytesUsed = this._BytesAvailable - PatientConsentKeys.UnusedData.Size;
        }

        #region Storage Key get/set
        /// <summary>
        /// Turns a stored value into text per key. A null value, or a key with no branch, returns
        /// an empty string.
        /// </summary>
        private string GetData(PatientConsentKeys key)
        {
            var retVal = string.Empty;
            
            var _value = this.GetValue(key);
            if (_value != null)
            {
                if (key.Equals(PatientConsentKeys.HcpIdType))
                {
                    retVal = Convert.ToByte(_value).ToString();
                }
                else if (key.Equals(PatientConsentKeys.HcpId))
                {
                    // Ssid ids are read as 8 bytes; all other types are read as 16.
                    var maxLen = ((HcpIdType) this.HcpIdType == Common.HcpIdType.Ssid) ? HCP_ID_SIZE : MAX_ID_STR_LEN;
                    var hcpData = this.GetVariableDataValue(PatientConsentKeys.HcpId, maxLen);

                    // An all-zero buffer, as InitializeData leaves it, reads as no id.
                    var isEmpty = hcpData.All(x => x == 0);
                    if (isEmpty)
                    {
                        retVal = string.Empty;
                    }
                    else if (this.HcpIdType == Common.HcpIdType.Guid)
                    {
                        // The Guid constructor needs exactly 16 bytes and throws otherwise.
                        var guid = new Guid(hcpData);
                        retVal = guid.ToString();
                    }
                    else if ((HcpIdType) this.HcpIdType == Common.HcpIdType.Ssid)
                    {
                        // Any HcpIdType other than Guid or Ssid leaves the result empty.
                        retVal = hcpData?.BytesToHexString(COUNTRY_CODE_LEN) ?? string.Empty;
                    }
                }
                else if (key.Equals(PatientConsentKeys.StoreId))
                {
                    var dataInBytes = _value.ObjectToByteArray();
                    var isEmpty = dataInBytes.All(x => x == 0);
                    retVal = !isEmpty ? dataInBytes?.BytesToHexString(COUNTRY_CODE_LEN) ?? string.Empty : string.Empty;
                }
                else if (key.Equals(PatientConsentKeys.PatientGUID))
                {
                    var dataInBytes = _value.ObjectToByteArray();
                    if (dataInBytes != null)
                    {
                        var guid = new Guid(dataInBytes);
                        // The all-zero GUID that InitializeData leaves reads as empty.
                        retVal = guid == Guid.Empty ? string.Empty : guid.ToString();
                    }
                }
                else if (key.Equals(PatientConsentKeys.CountryCode))
                {
                    var dataInBytes = _value.ObjectToByteArray();
                    // Non-zero bytes are decoded as UTF-8 text.
                    retVal = dataInBytes.All(x => x == 0) ? string.Empty : Encoding.UTF8.GetString(dataInBytes);
                }
                else if (key.Equals(PatientConsentKeys.IsNoahPatient))
                {
                    retVal = Convert.ToBoolean(_value).ToString();
                }
                else if (key.Equals(PatientConsentKeys.PatientId))
                {
                    retVal = Convert.ToInt64(_value).ToString();
                }
            }

            return retVal;
        }

        /// <summary>
        /// Converts a value to bytes for the given key and writes it. The try has no catch, so any
        /// exception thrown here leaves through the property setter.
        /// </summary>
        private bool SetData(PatientConsentKeys key, object dataValue)
        {
            var retVal = true;

            try
            {
                if (key.Equals(PatientConsentKeys.HcpIdType))
                {
                    // A null value becomes an empty string, which Convert.ToByte rejects with a
                    // FormatException.
                    byte setData = Convert.ToByte(dataValue?.ToString() ?? string.Empty);
                    this.SetDataValue(key, new[] { setData });
                }
                else if (key.Equals(PatientConsentKeys.HcpId))
                {
                    var str = dataValue?.ToString() ?? string.Empty;
                    // The format comes from the string itself. A GUID string is written as 16
                    // bytes; any other text goes through the hex helper and is padded to 8.
                    var isGuid = Guid.TryParse(str, out Guid g);
                    byte padLength = isGuid ? HCP_GUID_SIZE : HCP_ID_SIZE;

                    byte[] data = isGuid ? g.ToByteArray() : str.HexStringToBytes(COUNTRY_CODE_LEN);
                    this.SetVariableDataValue(key, data, padLength);
                }
                else if (key.Equals(PatientConsentKeys.StoreId))
                {
                    var str = dataValue?.ToString() ?? string.Empty;
                    // More than 16 characters throws ArgumentException before any bytes are
                    // written.
                    if (str.Length > MAX_ID_STR_LEN)
                    {
                        throw new ArgumentException($"String length cannot be greater than {MAX_ID_STR_LEN} characters",
                            key.Name);
                    }

                    this.SetDataValue(key, str.HexStringToBytes(COUNTRY_CODE_LEN));
                }
                else if (key.Equals(PatientConsentKeys.PatientGUID))
                {
                    // Guid.Parse throws FormatException for null, empty or malformed text, so
                    // PatientGuid cannot be cleared by assigning null.
                    var g = Guid.Parse(dataValue?.ToString() ?? string.Empty);
                    this.SetDataValue(key, g.ToByteArray());
                }
                else if (key.Equals(PatientConsentKeys.CountryCode))
                {
                    var str = dataValue?.ToString() ?? string.Empty;
                    // Codes longer than 2 characters throw; shorter ones are passed on as given.
                    if (str.Length > COUNTRY_CODE_LEN)
                    {
                        throw new ArgumentException($"String length cannot be greater than {COUNTRY_CODE_LEN} characters",
                            key.Name);
                    }

                    this.SetDataValue(key, str.ObjectToByteArray());
                }
                else if (key.Equals(PatientConsentKeys.IsNoahPatient))
                {
                    var setData = dataValue != null ? Convert.ToBoolean(dataValue) : false;
                    this.SetDataValue(key, BitConverter.GetBytes(setData));
                }
                else if (key.Equals(PatientConsentKeys.PatientId))
                {
                    // Null stores 0, and the 8 bytes from GetBytes fill the long key.
                    var setData = dataValue != null ? Convert.ToInt64(dataValue) : 0;
                    this.SetDataValue(key, BitConverter.GetBytes(setData));
                }
            }
            finally
            {
                retVal = false;
            }

            return retVal;
        }
        #endregion      
    }
}

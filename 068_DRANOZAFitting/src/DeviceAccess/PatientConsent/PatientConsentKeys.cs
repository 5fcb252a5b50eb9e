/*
 * Defines the fields of the patient consent record as singleton keys. Each key carries a name, a
 * byte size, a value type and a sequence number. ToList gathers the keys by reflection and sorts
 * them, so callers can walk the fields in a fixed sequence.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using DRANOZA.Fitting.DeviceStorage.Common;

namespace DRANOZA.Fitting.DeviceAccess.PatientConsent
{
    public class PatientConsentKeys : DeviceStorageKeys
    {
        #region Constants

        private const int ID_ARRAY_SIZE = 8;

        private const int GUID_ARRAY_SIZE = 16;

        private const int CODE_ARRAY_SIZE = 2;

        #endregion

        private PatientConsentKeys(string name, int size, Type type, int order) : base(name, size, type, order)
        {
        }

        public static List<PatientConsentKeys> ToList()
        {
            var list = new List<PatientConsentKeys>();
            // Every public static property must hold a key of this type. For a property of any
            // other type, the as cast yields null, and that null is added to the list.
            var properties = typeof(PatientConsentKeys).GetProperties(BindingFlags.Static | BindingFlags.Public);

            foreach (var item in properties)
            {
                list.Add(item.GetValue(null, null) as PatientConsentKeys);
            }

            // Reflection does not promise a property order, so this sort, using the base type's
            // comparison, is what fixes the sequence.
            list.Sort();
            return list;
        }

        /// <summary>
        /// Static initializers run top to bottom, so Version gets 0, HcpIdType 1 and UnusedData 8.
        /// Inserting a key renumbers every key after it.
        /// </summary>
        private static int _Order = 0;

        public static PatientConsentKeys Version { get; } = new PatientConsentKeys(nameof(Version), 1, typeof(byte), _Order++);

        public static PatientConsentKeys HcpIdType { get; } = new PatientConsentKeys(nameof(HcpIdType), 1, typeof(byte), _Order++);

        public static PatientConsentKeys HcpId { get; } = new PatientConsentKeys(nameof(HcpId), GUID_ARRAY_SIZE, typeof(byte[]), _Order++);

        public static PatientConsentKeys StoreId { get; } = new PatientConsentKeys(nameof(StoreId), ID_ARRAY_SIZE, typeof(byte[]), _Order++);

        public static PatientConsentKeys PatientGUID { get; } = new PatientConsentKeys(nameof(PatientGUID), GUID_ARRAY_SIZE, typeof(byte[]), _Order++);

        public static PatientConsentKeys CountryCode { get; } = new PatientConsentKeys(nameof(CountryCode), CODE_ARRAY_SIZE, typeof(byte[]), _Order++);

        public static PatientConsentKeys IsNoahPatient { get; } = new PatientConsentKeys(nameof(IsNoahPatient), 1, typeof(byte), _Order++);

        public static PatientConsentKeys PatientId { get; } = new PatientConsentKeys(nameof(PatientId), 8, typeof(long), _Order++);
        
        /// <summary>
        /// Fills the record to 96 bytes. The other keys take 1+1+16+8+16+2+1+8 = 53, which leaves
        /// 43, so resizing any key needs the matching change here.
        /// </summary>
        public static PatientConsentKeys UnusedData { get; } = new PatientConsentKeys(nameof(UnusedData), 96-(1 + 1 + 16 + 8 + 16 + 2 + 1 + 8), typeof(byte[]), _Order++);
        
    }

}

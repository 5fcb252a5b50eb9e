/*
 * Builds a patient first-name string that fits a fixed byte limit by trying localized templates
 * from the string service in order of preference. The constructor takes the string service from
 * the configuration manager and prepares the English fallback, and ValidateAndReturnName checks
 * each candidate with IByteString.
 */
using System;
using CyveZo.Fuse.Common;
using CyveZo.Fuse.Config;
using CyveZo.Fuse.Domain.Interfaces;
using CyveZo.Fuse.Library.StringService;
using System.Text;

namespace CyveZo.Fuse.FrameWorkController
{
    public class PatientNameValidation
    {
        #region Private Vars

        private readonly ISession _Session;
        private readonly IConfigMan _ConfigMan;
        private readonly IStringServiceManager _StringServiceManager;
        private readonly IByteString _ByteString;
        private readonly int FIRST_NAME_BYTE_COUNT = 42;
        private readonly string IPhoneUserEnglish = "IPhone User's HAs";
        #endregion

        #region Constructor

        public PatientNameValidation(ISession session, IConfigMan configMan)
        {
            _Session = session;
            _ConfigMan = configMan;
            _StringServiceManager = _ConfigMan.StrServiceManager;
            _ByteString = new ByteString();

            // Round-trips the literal through Encoding.Default bytes and UTF-8 decoding; this
            // all-ASCII text comes back unchanged.
            byte[] utf8Bytes = Encoding.Default.GetBytes(IPhoneUserEnglish);
            IPhoneUserEnglish = Encoding.UTF8.GetString(utf8Bytes);
        }

        #endregion

        /// <summary>
        /// Returns the first candidate within the limit, and the final English fallback is returned
        /// without a size check. A missing template yields the NOT FOUND text, which has no format
        /// item, so it is tested like any other candidate.
        /// </summary>
        public string ValidateAndReturnName(string name)
        {
            string patientFirstName = string.Format(GetStringValueByID("7812"), name);
            if (_ByteString.IsStringWithinByteLimit(patientFirstName, FIRST_NAME_BYTE_COUNT))
                return patientFirstName;

            patientFirstName = string.Format(GetStringValueByID("7813"), name);

            if (_ByteString.IsStringWithinByteLimit(patientFirstName, FIRST_NAME_BYTE_COUNT))
                return patientFirstName;

            patientFirstName = GetStringValueByID("7529");
            if (_ByteString.IsStringWithinByteLimit(patientFirstName, FIRST_NAME_BYTE_COUNT))
                return patientFirstName;

            patientFirstName = IPhoneUserEnglish;
            return patientFirstName;
        }
 
        string GetStringValueByID(string ID)
        {

            Int32 id;
            // Only numeric IDs reach the lookup, and the original string, not the parsed value, is
            // passed on.
            if (Int32.TryParse(ID, out id) == true)
            {
                ObjectName stringByID = _StringServiceManager.GetString(ID);
                if (stringByID != null)
                    return stringByID.StringValue;
            }
            return ("STRING " + ID + " NOT FOUND.");
        }
    }
}

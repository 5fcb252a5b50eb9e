namespace CyveZo.Fuse.Common
{
    /// <summary>
    /// Provides constants for the OSGattDatabase
    /// </summary>
    public class OSGattDatabaseIDs
    {
        /// <summary>
        /// It is the object id for the Gatt DataBase from FC
        /// </summary>
        public const string GattDataBase = "GattDataBase";

        /// <summary>
        /// Patient information, if the LayoutModified event fire we need to update OSDI with the new patient name
        /// </summary>
        public const string GattPatientName = "PatientName";

        /// <summary>
        /// BLE programs 
        /// </summary>
        public const string GattBLEDevices = "BLELayoutItems";
    }

    /// <summary>
    /// Provides E-compliant constants
    /// </summary>
    public class EnglishFallBackNamesForBLE
    {
        /// <summary>
        /// Provides the fall-back SAS programs names for E-compliant programs
        /// </summary>
        public const string ENGLISH_SAS_NAMES = "TV/MiniMic A;TV/MiniMic B;TV/MiniMic C";

        /// <summary>
        /// Provides the fall-back BTB programs names for E-compliant programs
        /// </summary>
        public const string ENGLISH_BTB_NAMES = "Smart Device;Phone Clip+";

        /// <summary>
        /// Provides the fall-back USB programs name for E-compliant programs
        /// </summary>
        public const string ENGLISH_GENERIC_PROGRAM_NAME = "Program";

        /// <summary>
        /// Provides the fall-back name for iPhoneUserA
        /// </summary>
        public const string IPhoneUserEnglish = "IPhone User's HAs";
    }
}

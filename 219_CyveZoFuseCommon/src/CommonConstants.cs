/*
 * Holds shared compile-time constants: type-name texts, true/false texts and numbers, bit-mask
 * extremes, accessory status codes, opacity levels, display-name limits, and version and migration
 * values. Because they are const, each value is copied into every assembly that reads it when that
 * assembly compiles, so a change here reaches that assembly only after it is rebuilt.
 */
using System;

namespace CyveZo.Fuse.Common
{
    public static class CommonConstants
    {
        public const string ALL_TEXT = "All";
        public const string BOOLEAN_TEXT = "Boolean";
        public const string DOUBLE_TEXT = "Double";
        public const string ENUM_TEXT = "Enum";
        public const string INT_TEXT = "Int";
        public const string SINGLE_TEXT = "Single";
        public const string STRING_TEXT = "String";
        public const string NULL_TEXT = "null";
        public const string INT_16 = "Int16";
        public const string INT_32 = "Int32";
        public const string INT_64 = "Int64";
        public const string INT_32_ARRAY = "Int32[]";
        /// <summary>
        /// These match Type.FullName, for example typeof(bool).FullName is "System.Boolean". INT_16
        /// to INT_32_ARRAY above match Type.Name instead, for example typeof(int[]).Name is
        /// "Int32[]".
        /// </summary>
        public const string SYS_BOOLEAN = "System.Boolean";
        public const string SYS_STRING = "System.String";
        public const string SYS_BYTE = "System.Byte";
        public const string SYS_SINGLE = "System.Single";
        public const string SYS_DOUBLE = "System.Double";
        public const string SYS_INT16 = "System.Int16";
        public const string SYS_INT32 = "System.Int32";
        public const string SYS_INT64 = "System.Int64";
        public const string SYS_ARRAY = "System.Array";
        public const string TRUE_TEXT = "True";
        public const string FALSE_TEXT = "False";
        /// <summary>
        /// These are the string and Int32 forms of true and false, so the text "1" parses to
        /// TRUE_INT_VALUE and "0" to FALSE_INT_VALUE.
        /// </summary>
        public const string TRUE_INT_STRING = "1";
        public const string FALSE_INT_STRING = "0";
        public const Int32 TRUE_INT_VALUE = 1;
        public const Int32 FALSE_INT_VALUE = 0;
        /// <summary>
        /// BitwiseZero and NO_VALUES are both 0. ALL_VALUES is -1, which has all 64 bits set in
        /// two's complement, so value &amp; ALL_VALUES returns value unchanged.
        /// </summary>
        public const Int64 BitwiseZero = 0L;
        public const Int64 ALL_VALUES = -1L;    
        public const Int64 NO_VALUES = 0L;      // No bits set is 0000 0000
        public const string MIN_TEXT = "Min";
        public const string MAX_TEXT = "Max";
        public const string MIN_CAPS_TEXT = "MIN";
        public const string MAX_CAPS_TEXT = "MAX";
        public const string NAME_TEXT = "Name";
        public const string OPEN_TEXT = "open";
        public const string STRING_FILES_PATH_TEXT = "StringFilesPath";
        public const string MAIN_PICTURES_PATH_TEXT = "MainPicturesPath";
        public const string DOME_PICTURES_PATH = "DomePicturesPath";
        public const string IN_EAR_PICTURES_PATH_TEXT = "InEarPicturesPath";
        public const string SOUND_PATH_TEXT = "SoundPath";
        public const string SOUND_PICTURE_PATH_TEXT = "PicturePath";
        public const string DEFAULT_LANGUAGE_TEXT = "DefaultLanguage";
        public const string FUSE_OBJECT_NAME = "ObjectName";        

        public const string DATATYPE_EVFT = "EVFT";
        public const string DATA_PATH_TEXT = "DataPath";
        public const string MULTIMEDIA_PATH = "MultiMediaFilePath";

        public const int AccessoryUnpaired = 0;
        public const int AccessoryInvalid = -1;
        /// <summary>
        /// This differs from AccessoryUnpaired (0) and AccessoryInvalid (-1), so the three codes
        /// can be told apart within one Int32.
        /// </summary>
        public const Int32 AccessoryStatusPairingFailed = unchecked((Int32)0x55_55_55_55);
        public const double OPACITY_NONE = 1;
        public const double OPACITY_EFFECT = 0.75;
        public const string IGNORE_PLCODE_CHECK = "IgnorePrivateLabelCheck";
        public const string AccessoryUpdater = "AccessoryUpdater";
        public const string JALLERIX = "JALLERIX";                                              // JALLERIX
        public const string JALLERIXData = "FittingSoftwareData";                          // FittingSoftwareData
        public const double maxCompressorFrequency = 7812.0;
        /// <summary>
        /// Maximum length of character in Display Name.
        /// </summary>
        public const int MAX_DISPLAY_NAME_CHAR_LENGTH = 10;


        /// <summary>
        /// The byte cap and the character limits are separate constants, so a name can be held to 3
        /// to 27 characters and to 58 bytes independently.
        /// </summary>
        public const int MAX_DISPLAY_NAME_MFI_BYTE_LENGTH =      58;
        public const int MAX_DISPLAY_NAME_MFI_CHAR_LENGTH_27 =   27;
        public const int MIN_DISPLAY_NAME_MFI_CHAR_LENGTH = 3;
        public const int XFITTING_DATA_VERSION_CURRENT = 2;

        // info space version
        public const int ALLAROUND_INFOSPACE_VERSION = 0x0003;

        // migration checks
        public const Int64 ALLAROUND_MIGRATION_BASIC = 0x0001;
        /// <summary>
        /// The migration values are distinct bits, 0x0001 and 0x1000, so both fit in one Int64 with
        /// | and each can be tested with &amp;.
        /// </summary>
        public const Int64 ALLAROUND_MIGRATION_BASICPLUSSOFTSWITCHING = 0x1000;
    }
}

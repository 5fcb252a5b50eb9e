namespace CyveZo.Ratatosk.Properties {

    internal class Resources {

        internal static string AddingDuplicateMember {
            get {
                return "A member with the same name \'{0}\' has already been added to the collection.";
            }
        }

        internal static string AttrDisplayName {
            get {
                return "DisplayName";
            }
        }

        internal static string AttrNvramSize {
            get {
                return "NvramSize";
            }
        }

        internal static string AttrPlatform {
            get {
                return "Platform";
            }
        }

        internal static string BadLoaderFormat {
            get {
                return "Bad or corrupted loader format.";
            }
        }

        internal static string CollectionIsReadOnly {
            get {
                return "Collection is read-only.";
            }
        }

        internal static string ConstraintFileNotFound {
            get {
                return "The XML file defining the constraints could not be found.";
            }
        }

        internal static string CorruptedLayout {
            get {
                return "Layout has been corrupted.";
            }
        }

        internal static string Coyote3Machine {
            get {
                return "C3";
            }
        }

        internal static string DeviceNameInvalidLength {
            get {
                return "\'{0}\' is either too short or too long. A DeviceName must be exactly {1} characters.";
            }
        }

        internal static string DuplicateLayoutItem {
            get {
                return "The LayoutItem named = \'{0}\' appears more than once. ";
            }
        }

        internal static string ElfFileNotFound {
            get {
                return "Elf/Dwarf file \'{0}\' could not be found.";
            }
        }

        internal static string ElfInvalidIOVariable {
            get {
                return "Word size of IO/Peripheral Register type variables must be equal to two. Variable \'{0}\' had word size {1}.";
            }
        }

        internal static string ElfParserIllegalCastInt16 {
            get {
                return "The value {0} cannot be cast to 16 bit signed integer (short).";
            }
        }

        internal static string ElfParserIllegalCastInt32 {
            get {
                return "The value {0} cannot be cast to 32 bit signed integer (int).";
            }
        }

        internal static string ElfParserStringTableNotFound {
            get {
                return "String table not found.";
            }
        }

        internal static string ElfParserUnknownMemoryspace {
            get {
                return "Unknown memory space \'{0}\' read in Target Memory Names string table \'{1}\'.";
            }
        }

        internal static string ElfParserUnsupportedPlatform {
            get {
                return "The Machine Id from the Elf Header is not supported. Supported Machine Ids are: {0}.";
            }
        }

        internal static string EndianBinaryReaderBigEndianNotSupported {
            get {
                return "Big Endian format is not supported (implemented).";
            }
        }

        internal static string FailedLoad {
            get {
                return "Loading Elf file \'{0}\' failed.";
            }
        }

        internal static string GuidChecksumMismatch {
            get {
                return "The checksum of the Guid read for \'{0}\' did not match the calculated checksum.";
            }
        }

        internal static string GuidMismatch {
            get {
                return "The Guid found in the Configuration system \'{0}\' did not match the one defined in the type \'{1}\'.";
            }
        }

        internal static string IllegalConstraintValue {
            get {
                return "Property cannot be set to this value.";
            }
        }

        internal static string IllegalPropertyValue {
            get {
                return "Value \'{0}\' is an illegal value for Property \'{1}\' on LayoutItem \'{2}\'.";
            }
        }

        internal static string IllegalvalueFor {
            get {
                return "Illegal value for {0}.";
            }
        }

        internal static string IllegalValueLayoutFormat {
            get {
                return "Layout has been corrupted. The item named \'{0}\' had an attribute \'{1}\' with illegal value.";
            }
        }

        internal static string IncompatibleLayoutFile {
            get {
                return "Xml file \'{0}\'  is incompatible with LayoutItem \'{1}\'.";
            }
        }

        internal static string InvalidArrayOffset {
            get {
                return "Offset were out of bounds for the array.";
            }
        }

        internal static string InvalidArrayOffsetLength {
            get {
                return "Offset and length were out of bounds for the array or count is greater than the number of elements from index to the end of the source collection.";
            }
        }

        internal static string InvalidElfEnumValue {
            get {
                return "Invalid enum value \'0x{0:X2}\' read for {1}.";
            }
        }

        internal static string InvalidElfIdentification {
            get {
                return "Invalid Eld/Dwarf identification values. The first 4 bytes must be \'\u007F\', \'E\', \'L\', \'F.\'";
            }
        }

        internal static string InvalidMemorySpaceMarker {
            get {
                return "Invalid memory space marker \'{0}\'.";
            }
        }

        internal static string InvalidStorageIdentifierInStorageLayout {
            get {
                return "StorageIdentifier can not be added to LayoutItems";
            }
        }

        internal static string InvalidValue {
            get {
                return "Invalid value \'{0}\' read for {1}. Expected \'{2}\'.";
            }
        }

        internal static string InvalidValueType {
            get {
                return "The type of the value object did not match the specified type {0}.";
            }
        }

        internal static string LayoutItemNotFound {
            get {
                return "LayoutItem {0} was not found in XML file";
            }
        }

        internal static string LayoutItemNotInTable {
            get {
                return "LayoutItem \'{0}\' does not exist in table.";
            }
        }

        internal static string LayoutItemsOverlap {
            get {
                return "LayoutItem \'{0}\' overlaps with \'{1}\'.";
            }
        }

        internal static string LayoutSizeTooBig {
            get {
                return "LayoutItem size \'{0}\' is too big, it must be at most \'{1}\'.";
            }
        }

        internal static string LayoutSizeTooSmall {
            get {
                return "LayoutItem size \'{0}\' is too small. It must be at least \'{1}\' bytes.";
            }
        }

        internal static string LengthMismatch {
            get {
                return "The length of the data provided must be equal to {0}.";
            }
        }

        internal static string LengthPositiveForProperty {
            get {
                return "Length must be positive for property {0}.";
            }
        }

        internal static string MemorySpaceNotSupported {
            get {
                return "MemorySpace of type \'{0}\' is not supported by platform.";
            }
        }

        internal static string MissingFirmware {
            get {
                return "FirmwareItem \'{0}\' has no firmware associated to it.";
            }
        }

        internal static string MissingLayoutItemAttribute {
            get {
                return "Layout has been corrupted. The item named \'{0}\' has no attribute named \'{1}\'.";
            }
        }

        internal static string MissingLayoutNode {
            get {
                return "Layout has been corrupted. The item named \'{0}\' has no child node named \'{1}\'.";
            }
        }

        internal static string MissingProperty {
            get {
                return "LayoutItem \'{0}\' does not have a property named \'{1}\'.";
            }
        }

        internal static string MissingPropertyValue {
            get {
                return "Property \'{0}\'  lacks a value.";
            }
        }

        internal static string MissingXmlElement {
            get {
                return "Missing {0} element in Xml file.";
            }
        }

        internal static string ModifiedListSize {
            get {
                return "{0} is corrupted. It should have had {1} elements but {2} were found.";
            }
        }

        internal static string MustNotBeNvram {
            get {
                return "MemorySpace must not be NVRAM.";
            }
        }

        internal static string NonEmptyStringRequired {
            get {
                return "Non-empty string required.";
            }
        }

        internal static string NonNegativeNumberRequired {
            get {
                return "Non-negative number required.";
            }
        }

        internal static string NotAnElfFile {
            get {
                return "The file \"{0}\" does not appear to be a  valid Elf/Dwarf file";
            }
        }

        internal static string NotCoyote {
            get {
                return "The detected platform was not Coyote. This operation only makes sense for Coyote platforms.";
            }
        }

        internal static string NullIsNotValid {
            get {
                return "Null is not a valid value.";
            }
        }

        internal static string NumberMismatch {
            get {
                return "The number of elements read ({0}) does not match the number of elements found in the table ({1}).";
            }
        }

        internal static string NumberNotHex {
            get {
                return "Number not in hex in Data block for LayoutItem.";
            }
        }

        internal static string NvramSizeTooSmall {
            get {
                return "Size of Nvram must be at least \'{0}\'.";
            }
        }

        internal static string ObjectMustBeOfType {
            get {
                return "Object must be of type {0}.";
            }
        }

        internal static string OverlappingChunks {
            get {
                return "Chunk in {0} at {1} overlaps with chunk at {2}.";
            }
        }

        internal static string PlatformNotSetOnChannel {
            get {
                return "The platform has not been set on channel. Probably the channel has not been booted successfully.";
            }
        }

        internal static string SerialNumberAllDigits {
            get {
                return "Serial-number has to be all digits.";
            }
        }

        internal static string SerialNumberTooLong {
            get {
                return "\'{0}\' is too long to be a valid Serial-number.";
            }
        }

        internal static string SizeTooBig {
            get {
                return "Value must be no greater than {0}.";
            }
        }

        internal static string SizeTooSmall {
            get {
                return "Value must be larger then {0} for current state.";
            }
        }

        internal static string SourceArrayToLarge {
            get {
                return "The source-array is to large (size={0}), must not be larger that {1}.";
            }
        }

        internal static string StructValueDictionaryMissingMember {
            get {
                return "The supplied struct value dictionary is missing a member: {0}.";
            }
        }

        internal static string TableSizeNotMultipleOfEntrySize {
            get {
                return "Table size must be a multiple of {0} size: {1}";
            }
        }

        internal static string TagNameMismatch {
            get {
                return "Name of Tag \'{0}\' did not match the expected value of \'{1}\'.";
            }
        }

        internal static string UnknownFirmware {
            get {
                return "Firmware \'{0}\' is not known to this configuration.";
            }
        }

        internal static string UnknownMachine {
            get {
                return "Unknown Machine";
            }
        }

        internal static string UnknownProperty {
            get {
                return "LayoutItems of type \'{0}\' does not have a property names \'{1}\'.";
            }
        }

        internal static string ValueCanOnlyBeSetTo {
            get {
                return "Value of property {0} can only be set to {1}.";
            }
        }

        internal static string VariableSymbolInvalidValueType {
            get {
                return "The value of the variable symbol is not the expected type.";
            }
        }

        internal static string WrongChecksum {
            get {
                return "Layout item ({2}): The calculated checksum {0} does not match the one read {1}.";
            }
        }

        internal static string WrongLayoutValue {
            get {
                return "Layout has been corrupted. The item named \'{0}\' has an  illegal value.";
            }
        }

        internal static string WrongNumberOfBytes {
            get {
                return "Wrong number of bytes in Data block. The number must match exactly the size of the LayoutItem.";
            }
        }

        internal static string WrongPlatform {
            get {
                return "The architecture specified in the ELF file does not agree with the one detected by the Channel.";
            }
        }

        internal static string WrongStorageIdSize {
            get {
                return "Layout has been corrupted. Size of StorageIdentifier was not 20";
            }
        }

        internal static string XmlItemName {
            get {
                return "LayoutItem";
            }
        }

        internal static string XmlRootName {
            get {
                return "NvramLayout";
            }
        }

        internal static string XpathLayoutItem {
            get {
                return "//{0}[@{1}=\'{2}\']";
            }
        }
    }
}

namespace CyveZo.Ratatosk.Core.Properties {
    using System;
    
    
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "16.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal static class Resources {
        internal static string ArgumentUnhandledDimensionsFail {
            get {
                return "Only one and two dimensional arrays are supported.";
            }
        }
        /// <summary>
        ///   Looks up a localized string similar to The name of the array element configuration item is invalid..
        /// </summary>
        internal static string ArrayElementInvalidName {
            get {
                return "The name of the array element configuration item is invalid.";
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The array element configuration item does not match the type of the array it is contained in..
        /// </summary>
        internal static string ArrayElementTypeMismatch {
            get {
                return "The array element configuration item does not match the type of the array it is contained i" +
                    "n.";
            }
        }
        /// <summary>
        ///   Looks up a localized string similar to Bad data was encountered..
        /// </summary>
        internal static string BadDataException {
            get {
                return "Bad data was encountered.";
            }
        }
        /// <summary>
        ///   Looks up a localized string similar to Collection is read-only..
        /// </summary>
        internal static string CollectionIsReadOnly {
            get {
                return "Collection is read-only.";
            }
        }
        /// <summary>
        ///   Looks up a localized string similar to Failed to configure Ratatosk..
        /// </summary>
        internal static string ConfigurationException {
            get {
                return "Failed to configure Ratatosk.";
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Failed to create item named &apos;{0}&apos;.
        /// </summary>
        internal static string FailedToCreateItem {
            get {
                return "Failed to create item named \'{0}\'";
            }
        }
        /// <summary>
        ///   Looks up a localized string similar to Types &apos;{0}&apos; and &apos;{1}&apos; are incompatible..
        /// </summary>
        internal static string IncompatibleTypes {
            get {
                return "Types \'{0}\' and \'{1}\' are incompatible.";
            }
        }
        /// <summary>
        ///   Looks up a localized string similar to Object must be of type {0}..
        /// </summary>
        internal static string InvalidObjectType {
            get {
                return "Object must be of type {0}.";
            }
        }
        /// <summary>
        ///   Looks up a localized string similar to The value &apos;{0}&apos; is not in the list of allowed values..
        /// </summary>
        internal static string InvalidStringValue {
            get {
                return "The value \'{0}\' is not in the list of allowed values.";
            }
        }
        /// <summary>
        ///   Looks up a localized string similar to The version number &apos;{0}&apos; has an invalid format..
        /// </summary>
        internal static string InvalidVersion {
            get {
                return "The version number \'{0}\' has an invalid format.";
            }
        }
        /// <summary>
        ///   Looks up a localized string similar to The versioned ID &apos;{0}&apos; has an invalid format..
        /// </summary>
        internal static string InvalidVersionedId {
            get {
                return "The versioned ID \'{0}\' has an invalid format.";
            }
        }
        /// <summary>
        ///   Looks up a localized string similar to Key is Ambiguous {0}..
        /// </summary>
        internal static string KeyIsAmbiguous {
            get {
                return "Key is Ambiguous {0}.";
            }
        }
        /// <summary>
        ///   Looks up a localized string similar to The key &quot;{0}&quot; did not exist in the dictionary..
        /// </summary>
        internal static string KeyNotFound {
            get {
                return "The key \"{0}\" did not exist in the dictionary.";
            }
        }
        /// <summary>
        ///   Looks up a localized string similar to Minimum value should be less than or equal to maximum value..
        /// </summary>
        internal static string MaxLessThanMin {
            get {
                return "Minimum value should be less than or equal to maximum value.";
            }
        }
        /// <summary>
        ///   Looks up a localized string similar to Modulus must be non-negative..
        /// </summary>
        internal static string ModulusNonNegative {
            get {
                return "Modulus must be non-negative.";
            }
        }
        /// <summary>
        ///   Looks up a localized string similar to Must be an array type..
        /// </summary>
        internal static string MustBeArray {
            get {
                return "Must be an array type.";
            }
        }
        /// <summary>
        ///   Looks up a localized string similar to At least one rank is required to define an array..
        /// </summary>
        internal static string NeedAtLeastOneRank {
            get {
                return "At least one rank is required to define an array.";
            }
        }
        /// <summary>
        ///   Looks up a localized string similar to Item &apos;{0}&apos; has no children..
        /// </summary>
        internal static string NoChildren {
            get {
                return "Item \'{0}\' has no children.";
            }
        }
        /// <summary>
        ///   Looks up a localized string similar to Non-negative number required..
        /// </summary>
        internal static string NonNegativeNumberRequired {
            get {
                return "Non-negative number required.";
            }
        }
        /// <summary>
        ///   Looks up a localized string similar to Object of type {0} doesn&apos;t have name property.
        /// </summary>
        internal static string ObjectMissingProperty {
            get {
                return "Object of type {0} doesn\'t have name property";
            }
        }
        /// <summary>
        ///   Looks up a localized string similar to The products of the individual lengths must match the total length..
        /// </summary>
        internal static string ProductOfLengthsMustMatch {
            get {
                return "The products of the individual lengths must match the total length.";
            }
        }
        /// <summary>
        ///   Looks up a localized string similar to Tuples must start and end with a bracket..
        /// </summary>
        internal static string TuplesMustStartEndWithBracket {
            get {
                return "Tuples must start and end with a bracket.";
            }
        }
        /// <summary>
        ///   Looks up a localized string similar to Tuple values must be separated by semi-colon..
        /// </summary>
        internal static string TupleValuesMustUseSemiColon {
            get {
                return "Tuple values must be separated by semi-colon.";
            }
        }
        /// <summary>
        ///   Looks up a localized string similar to Unable to cast object of type &apos;{0}&apos; to type &apos;{1}&apos;..
        /// </summary>
        internal static string UnableToCast {
            get {
                return "Unable to cast object of type \'{0}\' to type \'{1}\'.";
            }
        }
        /// <summary>
        ///   Looks up a localized string similar to Value does not fall within the expected range {0}-{1}..
        /// </summary>
        internal static string ValueOutOfRange {
            get {
                return "Value does not fall within the expected range {0}-{1}.";
            }
        }
        /// <summary>
        ///   Looks up a localized string similar to Wrong type of array. Must have element type {0}..
        /// </summary>
        internal static string WrongArrayType {
            get {
                return "Wrong type of array. Must have element type {0}.";
            }
        }
    }
}

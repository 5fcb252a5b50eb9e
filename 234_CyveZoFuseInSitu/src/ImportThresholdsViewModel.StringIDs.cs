/*
 * Holds the string-service keys for the import-thresholds dialog in two parallel sets. The
 * design-time set pairs each key name with an ObjectName built from -1L and literal English text.
 * The run-time set holds the IDs that are passed to GetString. The constructor hands one of the
 * two nested types to AddStrings, chosen by IsInDesignMode.
 */
using CyveZo.Fuse.Common;
using System;

namespace CyveZo.Fuse.InSitu
{
    partial class ImportThresholdsViewModel
    {
        /// <summary>
        /// Each field is a tuple of its own field name as a string and an ObjectName holding
        /// literal text. Its eleven field names mirror the eleven in RunTimeStringIDs one for one,
        /// so a new string needs an entry in both classes.
        /// </summary>
        internal static class DesignTimeStringIDs
        {
            #region strings

            /// <summary>
            /// The first tuple item repeats the field name, and the ObjectName carries the text
            /// used in design mode.
            /// </summary>
            public static readonly Tuple<String, ObjectName> ImportThresholdsCaption = new Tuple<String, ObjectName>("ImportThresholdsCaption", new ObjectName(-1L, "Import Thresholds"));
            public static readonly Tuple<String, ObjectName> ImportThresholdsMessage = new Tuple<String, ObjectName>("ImportThresholdsMessage", new ObjectName(-1L, "Choose the conventional audiogram source for importing thresholds."));
            public static readonly Tuple<String, ObjectName> ThresholdsBeingImported = new Tuple<String, ObjectName>("ThresholdsBeingImported", new ObjectName(-1L, "* = Thresholds being imported"));
            public static readonly Tuple<String, ObjectName> ImportAndFit = new Tuple<String, ObjectName>("ImportAndFit", new ObjectName(-1L, "Import & Fit"));
            public static readonly Tuple<String, ObjectName> NoAudiogram = new Tuple<String, ObjectName>("NoAudiogram", new ObjectName(-1L, "None (In-situ thresholds only)"));
            public static readonly Tuple<String, ObjectName> ConventionalNOAH = new Tuple<String, ObjectName>("ConventionalNOAH", new ObjectName(-1L, "Conventional (NOAH)"));
            public static readonly Tuple<String, ObjectName> PreviousInsitu = new Tuple<String, ObjectName>("PreviousInsitu", new ObjectName(-1L, "Previous In-Situ (In-Situ)"));
            public static readonly Tuple<String, ObjectName> Cancel = new Tuple<String, ObjectName>("Cancel", new ObjectName(-1L, "Cancel"));
            public static readonly Tuple<String, ObjectName> RightEar = new Tuple<String, ObjectName>("RightEar", new ObjectName(-1L, "RightEar"));
            public static readonly Tuple<String, ObjectName> LeftEar = new Tuple<String, ObjectName>("LeftEar", new ObjectName(-1L, "LeftEar"));
            public static readonly Tuple<String, ObjectName> Fit = new Tuple<String, ObjectName>("Fit", new ObjectName(-1L, "Fit"));
            #endregion
        }

        /// <summary>
        /// These IDs are kept as text constants, and GetString is called with them while the option
        /// lists and the button label are built. Changing a value changes which text the dialog
        /// shows.
        /// </summary>
        internal static class RunTimeStringIDs
        {
            #region strings

            public const String ImportThresholdsCaption = "5848";
            public const String ImportThresholdsMessage = "5849";
            public const String ThresholdsBeingImported = "5850";
            public const String ImportAndFit = "5851";
            public const String NoAudiogram = "5852";
            public const String ConventionalNOAH = "5853";
            public const String PreviousInsitu = "5854";
            /// <summary>
            /// Cancel, RightEar, LeftEar and Fit use IDs outside the consecutive run of the
            /// dialog-specific entries above.
            /// </summary>
            public const String Cancel = "2190";
            public const String RightEar = "2913";
            public const String LeftEar = "2914";
            public const String Fit = "1572";
            #endregion
        }
    }
}

/*
 * Declares the constants, flag sets, one marshalable struct and the callback signatures that
 * managed code uses to exchange integer values and layouts with the native installer API. Nothing
 * here runs. Each type only gives names to numbers or fixes a memory layout. The enums marked
 * [Flags] combine by bitwise OR, and some of their members are masks or ready-made composites
 * rather than single bits.
 */
using System;
using System.Runtime.InteropServices;
using System.Security;
using System.ComponentModel;
using Microsoft.Win32.SafeHandles;

namespace MinoNex.Interop
{
    public static partial class Msi
    {
        /// <summary>
        /// No explicit values, so None is 0 and IgnoreMachineState is 1, and reordering the members
        /// changes what is sent.
        /// </summary>
        public enum OpenPackageOption
        {
            None,

            IgnoreMachineState,
        }

        [MsiVersion("3.0")]
        [Flags]
        public enum PatchState
        {
            Invalid = 0,

            Applied       = (1 << 0),
            Superseded    = (1 << 1),
            Obsoleted     = (1 << 2),
            Registered    = (1 << 3),

            /// <summary>
            /// Composite of the four bits: 1 | 2 | 4 | 8 = 15.
            /// </summary>
            All           = (Applied | Superseded | Obsoleted | Registered),
        }

        [MsiVersion("1.5")]
        [Flags]
        public enum SignatureOption
        {
            None = 0,

            InvalidHashIsFatal = (1 << 0),
        }

        public enum PersistMode
        {
            ReadOnly = 0,
            Transact = 1,
            Direct = 2,
            Create = 3,
            CreateDirect = 4,
            ListScript = 5,
            /// <summary>
            /// The values 16 and 32 share no bits with 0 through 5, so OR-ing either with one of
            /// those values keeps both readable.
            /// </summary>
            PatchFile = 16,
            PatchFileA = 32,
        }

        /// <summary>
        /// The short underlying type keeps every value within 16 bits.
        /// </summary>
        [Flags]
        public enum SourceFileImageType : short
        {
            Default = 0,
            ShortFileNames = 1,
            SourceCompressed = 2,
            AdministrativeImage = 4,
            NoAdminRequired = 8,
        }

        /// <summary>
        /// Members 0 to -4 are single values. Members from Repair on are the distinct bits 1 to
        /// 1024 and combine by OR, for example Repair | FileMissing = 3.
        /// </summary>
        public enum ReinstallMode
        {
            Default = 0,
            Existing = -1,
            NoDetection = -2,
            NoSourceResolution = -3,
            [MsiVersion("1.5")]
            NoDetectionAny = -4,
            Repair  = (1 << 0),
            FileMissing = (1 << 1),
            FileOlderVersion  = (1 << 2),
            FileEqualVersion    = (1 << 3),
            FileExact = (1 << 4),
            FileVerify = (1 << 5),
            FileReplace = (1 << 6),
            MachineData = (1 << 7),
            UserData = (1 << 8),
            Shortcut = (1 << 9),
            Package = (1 << 10),
        }

        public enum RunMode
        {
            Admin = 0,
            Advertise = 1,
            Maintenance = 2,
            RollbackEnabled = 3,
            LogEnabled = 4,
            Operations = 5,
            RebootAtEnd = 6,
            RebootNow = 7,
            Cabinet = 8,
            SourceShortNames = 9,
            TargetShortNames = 10,
            /// <summary>
            /// Reserved11, Reserved14 and Reserved15 fill gaps so that the numbering runs without
            /// holes from 0 to 18.
            /// </summary>
            Reserved11 = 11,
            Windows9X = 12,
            ZAWEnabled = 13,
            Reserved14 = 14,
            Reserved15 = 15,
            Scheduled = 16,
            Rollback = 17,
            Commit = 18,
        }

        [MsiVersion("3.0")]
        public struct PatchSequenceInfo
        {
            /// <summary>
            /// Marshalled as a pointer to a null-terminated string whose character width follows
            /// the platform default.
            /// </summary>
            [MarshalAs(UnmanagedType.LPTStr)]
            public string PatchData;
            /// <summary>
            /// C# structs default to sequential layout, so the order of these fields fixes the
            /// native layout. Reordering or inserting fields changes what native code reads.
            /// </summary>
            public PatchDataType PatchDataType;
            public int Order;
            public int Status;
        }

        [MsiVersion("3.0")]
        public enum PatchDataType
        {
            PatchFile = 0,
            XmlPath = 1,
            XmlBlob = 2,
        }

        [MsiVersion("3.0")]
        [Flags]
        public enum SourceListOption
        {
            UnknownSource = 0,
            NetworkSource = 1,
            UrlSource = 2,
            MediaSource = 4,

            /// <summary>
            /// ProductCode shares the value 0 with UnknownSource, so ToString on 0 may print either
            /// name. PatchCode is bit 30, clear of the source bits, so PatchCode | NetworkSource =
            /// 0x40000001.
            /// </summary>
            ProductCode = 0,
            PatchCode = 0x40000000
        }

        public enum SequenceMode
        {
            None = 0,
        }

        public enum SummaryInfoProperty
        {
            /// <summary>
            /// The identifiers skip 10 and 17, so a loop from 1 to 19 would meet two undefined
            /// values.
            /// </summary>
            Codepage = 1,
            Title = 2,
            Subject = 3,
            Author = 4,
            Keywords = 5,
            Comments = 6,
            Template = 7,
            LastSavedBy = 8,
            RevisionNumber = 9,
            LastPrinted = 11,
            CreateDateTime = 12,
            LastSaveDateTime = 13,
            PageCount = 14,
            WordCount = 15,
            CharacterCount = 16,
            CreatingApplication = 18,
            Security = 19
        }

        public enum SummaryInfoSecurity : short
        {
            NoRestriction = 0,
            ReadOnlyReccomended = 2,
            ReadyOnlyEnforced = 4
        }

        public enum SummaryInfoDataType
        {
            Empty = 0,
            Short = 2,
            Integer = 3,
            String = 30,
            Filetime = 64,
        }

        [MsiVersion("4.5")]
        public enum TransactionState
        {
            /// <summary>
            /// No explicit values, so Rollback is 0 and Commit is 1.
            /// </summary>
            Rollback,
            Commit,
        }

        [Flags]
        [MsiVersion("4.5")]
        public enum Transaction
        {
            None = 0,
            ChainEmbeddedUI = (1 << 0),
            JoinExistingEmbeddedUI = (1 << 1),
        }

        [Flags]
        public enum TransformError : int
        {
            None = 0,
            AddExistingRow = (1 << 0),
            DelMissingRow = (1 << 1),
            AddExistingTable  = (1 << 2),
            DelMissingTable  = (1 << 3),
            UpdateMissingRow = (1 << 4),
            ChangeCodePage = (1 << 5),
            ViewTransform = (1 << 8),
            /// <summary>
            /// 63 covers only bits 0 to 5, so AllErrors &amp; ViewTransform = 0.
            /// </summary>
            AllErrors = 63,
        }
        
        [Flags]
        public enum TransformValidation : int
        {
            /// <summary>
            /// Bit 2 (value 4) has no member.
            /// </summary>
            Language = (1 << 0),
            ProductCode = (1 << 1),
            MajorVersion = (1 << 3),
            MinorVersion = (1 << 4),
            UpdateVersion = (1 << 5),
            NewLessBaseVersion = (1 << 6),
            NewLessEqualBaseVersion = (1 << 7),
            NewEqualBaseVersion = (1 << 8),
            NewGreaterEqualBaseVersion = (1 << 9),
            NewGreaterBaseVersion = (1 << 10),
            UpgradeCode = (1 << 11),
            /// <summary>
            /// 16 | 32 = 48.
            /// </summary>
            MajorMinorUpgrade = (MinorVersion | UpdateVersion),
            /// <summary>
            /// 64 + 128 + 256 + 512 + 1024 = 1984.
            /// </summary>
            VersionComparisons = (NewLessBaseVersion | NewLessEqualBaseVersion | NewEqualBaseVersion | NewGreaterEqualBaseVersion | NewGreaterBaseVersion),
        }

        public enum TransformViewDataType : int
        {
            /// <summary>
            /// The masks split a packed value. For 0x1C04, &amp; TypeMask gives 0xC00 (String),
            /// &amp; SizeMask gives 4, and the Nullable bit 0x1000 is set.
            /// </summary>
            SizeMask = 0xFF,
            TypeMask = 0xC00,
            Long = 0x000,
            Short = 0x400,
            Binary = 0x800,
            String = 0xC00,
            Nullable = 0x1000,
            PrimaryKey = 0x2000,
        }

        public enum TrustStatus
        {
            Success = 0,
            /// <summary>
            /// These hex literals exceed int.MaxValue, so they need an unchecked cast to be stored
            /// as int. Each one becomes a negative value.
            /// </summary>
            NoSignature = unchecked((int)0x800B0100),
            BadDigest = unchecked((int)0x80096010),
            SubjectNotTrusted = unchecked((int)0x800B0004),
            ActionUnknown = unchecked((int)0x800B0002),
            CertRevoked = unchecked((int)0x800B010C),
            SubjectFormUnknown = unchecked((int)0x800B0003),
            ProviderUnknown = unchecked((int)0x800B0001),
        }
        
        public delegate void UIHandler(object sender, UIEventArgs e);

        internal static partial class NativeMethods
        {
            /// <summary>
            /// CharSet.Auto chooses the string width, and the record variant passes a uint in place
            /// of text. A delegate handed to native code as a function pointer must stay referenced
            /// from managed code while native code may call it, or the garbage collector can
            /// reclaim it.
            /// </summary>
            [UnmanagedFunctionPointer(CallingConvention.Winapi, CharSet = CharSet.Auto)]
            public delegate int InstallUIHandlerRecord(IntPtr context, InstallMessage messageType, uint record);

            [UnmanagedFunctionPointer(CallingConvention.Winapi, CharSet = CharSet.Auto)]
            public delegate int InstallUIHandler(IntPtr context, InstallMessage messageType, string message);
        }
    }
}

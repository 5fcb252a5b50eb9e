using System;
using System.Collections.Generic;
using System.Text;

namespace MinoNex.Interop
{
	/// <summary>
	/// Contains the logic for accessing the Windows Installer (MSI) API.
	/// Some methods are simply providing access to the native API in a more .Net friendly way.
	/// Other methods add additional logic to make interfacing with the API easier.
	/// Be sure to carefully read any Windows SDK documentation for the MSI APIs called in the methods implemented here.
	/// </summary>
	public static partial class Msi
	{
		#region Enums

		#region AdvertiseFlag

		/// <summary>
		/// Indicates whether the advertised product data is per-user or per-machine.
		/// </summary>
		public enum AdvertiseFlag
		{
			/// <summary>
			/// Per-machine advertisment.
			/// </summary>
			MachineAssign = 0,

			/// <summary>
			/// Per-user advertisement.
			/// </summary>
			UserAssign = 1
		}

		#endregion

		#region AdvertiseOption

		/// <summary>
		/// Contains options for advertising a product during install.
		/// </summary>
		[MsiVersion("1.5")]
		[Flags]
		public enum AdvertiseOption
		{
			/// <summary>
			/// No advertise options.
			/// </summary>
			None = 0x00000000,

			/// <summary>
			/// Flag for multi-instance product.
			/// </summary>
			Instance = 0x00000001,
		}

		#endregion

		#region AdvertisePlatform

		/// <summary>
		/// Specifies the platforms that an advertised script can be used on.
		/// </summary>
		[Flags]
		public enum AdvertisePlatform
		{
			/// <summary>
			/// Invalid platform.
			/// </summary>
			None = 0x00000000,

			/// <summary>
			/// Specifies that the process is 32-bit x86 architecture.
			/// </summary>
			X86 = 0x00000001,

			/// <summary>
			/// Specifies that the process is for 64-bit Intel architecture.
			/// </summary>
			IA64 = 0x00000002,

			/// <summary>
			/// Specifies that the process is for 64-bit AMD architecture.
			/// </summary>
			AMD64 = 0x00000004,
		}

		#endregion

		#region AdvertiseScriptOption

		/// <summary>
		/// Options for creating an advertise script.
		/// </summary>
		[Flags]
		public enum AdvertiseScriptOption
		{
			/// <summary>
			/// Default value
			/// </summary>
			None = 0x00000000,

			/// <summary>
			/// Create a source resiliency advertise script providing the information for the Cache task.
			/// </summary>
			CacheInfo = 0x00000001,

			/// <summary>
			/// Create a source resiliency advertise script providing the information for the Shortcuts task. 
			/// </summary>
			Shortcuts = 0x00000004,

			/// <summary>
			/// Create a per-machine source resiliency advertise script.
			/// </summary>
			MachineAssign = 0x00000008,

			/// <summary>
			/// Create a source resiliency advertise script for the RegisterProduct task. 
			/// </summary>
			RegdataCnfgInfo = 0x00000020,

			/// <summary>
			/// Create a source resiliency advertise script containing data to be used for re-advertising at the time of reinstallation, 
			/// upgradation, detection of transforms in the path list, or uninstallation.   
			/// </summary>
			ValidateTransformsList = 0x00000040,

			/// <summary>
			/// Create a source resiliency advertise script that provides the information for the RegisterClassInfo task. 
			/// </summary>
			RegDataClassInfo = 0x00000080,

			/// <summary>
			/// Create a source resiliency advertise script that provides the information for 
			/// the RegisterExtensionInfo, RegisterProgIdInfo, and RegisterMIME tasks. 
			/// </summary>
			RegDataExtensionInfo = 0x00000100,

			/// <summary>
			/// Create a source resiliency advertise script that provides the information for the RegisterClassInfo, 
			/// RegisterExtensionInfo, RegisterProgIdInfo, and RegisterMIME tasks.
			/// </summary>
			RegDataAppInfo = RegDataClassInfo | RegDataExtensionInfo,			

			/// <summary>
			/// Create a source resiliency advertise script that provides the information for the RegisterClassInfo, 
			/// RegisterExtensionInfo, RegisterProgIdInfo, RegisterMIME, and RegisterProduct tasks.
			/// </summary>
			RegData = RegDataAppInfo | RegdataCnfgInfo
		}

		#endregion

		#region AssemblyInfo

		/// <summary>
		/// Indicates whether to query the .NET or Win32 assemblies associated with a component.
		/// </summary>
		[MsiVersion("1.5")]
		public enum AssemblyInfo
		{
			/// <summary>
			/// Indicates the .NET assemblies associated with a component.
			/// </summary>
			NetAssembly = 0,

			/// <summary>
			/// Indicates the Win32 assemblies associated with a component.
			/// </summary>
			Win32Assembly = 1,
		}

		#endregion

		#region ColumnInfo

		/// <summary>
		/// Specifies what column info type to obtain.
		/// </summary>
		public enum ColumnInfo
		{
			/// <summary>
			/// Indicates that column names are to be retrieved.
			/// </summary>
			Names = 0,

			/// <summary>
			/// Indicates the column types are to be retrieved.
			/// </summary>
			Types = 1
		}

		#endregion

		#region Condition

		public enum Condition
		{
			/// <summary>
			/// Error means the condition could not be evaluated. None means there was no condition
			/// to evaluate.
			/// </summary>
			False = 0,
			True = 1,
			None = 2,
			Error = 3
		}

		#endregion

		#region CostTree

		public enum CostTree
		{
			/// <summary>
			/// Chooses whether cost covers only the item itself, or also its children or its
			/// parents.
			/// </summary>
			SelfOnly = 0,
			Children = 1,
			Parents = 2
		}

		#endregion

		#region DBError

		public enum DBError 
		{ 
			/// <summary>
			/// Negative values describe problems with the call itself. Positive values describe a
			/// validation error in the data of a field.
			/// </summary>
			InvalidArg = -3,	// Invalid argument passed to function
			MoreData = -2,		// Buffer too small
			FunctionError = -1,	// Internal function error.
			/// <summary>
			/// Zero means the field passed validation.
			/// </summary>
			NoError = 0,
			DuplicateKey = 1,	// Duplicate Key primary key column
			Required = 2,		// Null not allowed.
			BadLink = 3,		// Column value specifies a key value that doesn't match.
			Overflow = 4,		// Numeric value out of range
			Underflow = 5,		// Numeric value out of range
			NotInSet = 6,		// Value must be member of set
			BadVersion = 7,		// Invalid version string value
			BadCase = 8,		// String not all upper-case
			BadGuid = 9,		// String not valid as Guid
			BadWildcard = 10,	// Invalid wildcard string (only last char may be wild)
			BadIdentifier = 11,	// Invalid identifier string
			BadLanguage = 12,	// Invalid language id
			BadFilename = 13,	// Invalid filename
			BadPath = 14,		// Invalid path string
			BadCondition = 15,	// Invalid conditional expression string
			BadFormatted = 16,	// Invalid format string
			BadTemplate = 17,	// Invalid value of template field
			BadDefaultDir = 18,	// Invalid Property=Value pair
			BadRegPath = 19,	// Invalid registry path.
			BadCustomSource = 20, // Misformed custom action source field.
			BadProperty = 21,   // Illegal property name or property value.
			MissingData = 22,	// Required data missing from record.
			BadCategory = 23,	// Value of record must be one of category qualifiers.
			BadKeyTable = 24,   // Key at index in the category table invalid.
			BadMaxMinValues = 25, // Max/Min values of field are wrong (min must be first).
			BadCabinet = 26,	// Invalid cabinet defintion.
			BadShortcut = 27,   // Invalid shortcut target format.
			StringOverflow = 28, // String value in data exceeds max allowed.
			BadLocalizeAttrib = 29, // Localizable category qual doesn't match field size.
		}

		#endregion

		#region DBState

		public enum DBState
		{
			/// <summary>
			/// -1 is the value that reports a failed state query, not a mode that can be requested.
			/// </summary>
			Error = -1,
			ReadOnly = 0,
			/// <summary>
			/// Read and Write are aliases, so they compare equal to ReadOnly and ReadWrite.
			/// </summary>
			Read = ReadOnly,
			ReadWrite = 1,
			Write = ReadWrite
		}

		#endregion

		#region Error

		public enum Error
		{
			Success = 0,
			/// <summary>
			/// Success and NoError share 0, so either name matches a successful call.
			/// </summary>
			NoError = 0,
			FileNotFound = 2,
			AccessDenied = 5,
			InvalidHandle = 6,
			InvalidData = 13,
			OutOfMemory = 14,
			InvalidParameter = 87,
			OpenFailed = 110,
			CallNotImplemented = 120,
			BadPathname = 161,
			NoData = 232,
			MoreData = 234,
			NoMoreItems = 259,
			Directory = 267,
			/// <summary>
			/// This is the HRESULT form of MoreData. Facility 7 wraps the Win32 code, and the low
			/// word 0xEA is 234. It gets its own name because the HRESULT value differs from the
			/// plain Win32 code.
			/// </summary>
			HResultMoreData = unchecked((int) 0x800700EA),
			HResultSharingViolation = unchecked((int) 0x80030020),
			AlreadyInitialized = 1247,
			ApphelpBlock = 1259,
			InstallServiceFailure = 1601,
			InstallUserExit = 1602,
			InstallFailure = 1603,
			InstallSuspend = 1604,
			UnknownProduct = 1605,
			UnknownFeature = 1606,
			UnknownComponent = 1607,
			UnknownProperty = 1608,
			InvalidHandleState = 1609,
			BadConfiguration = 1610,
			IndexAbsent = 1611,
			SourceAbsent = 1612,
			InstallPackageVersion = 1613,
			ProductUninstalled = 1614,
			BadQuerySyntax = 1615,
			InvalidField = 1616,
			InstallAlreadyRunning = 1618,
			InstallPackageOpenFailed = 1619,
			PackageInvalid = 1620,
			InstallUIFailure = 1621,
			InstallLogFailure = 1622,
			InstallLanguageUnsupported = 1623,
			InstallTransformFailure = 1624,	
			InstallPackageRejected = 1625,	
			FunctionNotCalled = 1626,	
			FunctionFailed = 1627,	
			InvalidTable = 1628,
			DatatypeMismatch = 1629,	
			UnsupportedType = 1630,	
			CreateFailed = 1631,	
			InstallTempUnwritable = 1632,	
			InstallPlatformUnsupported = 1633,	
			InstallNotused = 1634,	
			PatchPackageOpenFailed = 1635,	
			PackagePackageInvalid = 1636,	
			PackagePackageUnsupported = 1637,	
			ProductVersion = 1638,	
			InvalidCommandLine = 1639,	
			InstallRemoteDisallowed = 1640,	
			SuccessRebootInitiated = 1641,	
			PatchTargetNotFound = 1642,	
			PatchPackageRejected = 1643,	
			InstallTransformRejected = 1644,
			InstallRemoteProhibited = 1645,
			PatchRemovalUnsupported = 1646,
			UnknownPatch = 1647,
			PatchNoSequence = 1648,
			PatchRemovalDisallowed = 1649,
			InvalidPatchXml = 1650,
			PatchManagedAdvertisedProduct = 1651,
			InvalidDataType = 1804,
			OpenFailedSystemError = 2203,
			SuccessRebootRequired = 3010
		}

		#endregion

		#region FeatureAttribute

		/// <summary>
		/// Indicates the attributes of a feature.
		/// </summary>
		[Flags]
		public enum FeatureAttribute
		{
			/// <summary>
			/// Features components that can be run from either local or source locations.
			/// Defaults to local source when picking optimal locations.
			/// </summary>
			FavorLocal = 0x00000001,

			/// <summary>
			/// Feature's components are all installed to run only from their source location.
			/// </summary>
			FavorSource = 0x00000002,
			
			/// <summary>
			/// Features child features that can be copied up to the parent feature.
			/// </summary>
			FollowParent = 0x00000004,
			
			/// <summary>
			/// Indicates if the product has been advertised in preference of resolving to source at run-time.
			/// </summary>
			FavorAdvertisse = 0x00000008,
			
			/// <summary>
			/// Disallows advertising in All-user mode for Managed Installs.
			/// </summary>
			DisallowAdvertise = 0x00000010,

			/// <summary>
			/// The element or any children cannot be advertised.
			/// </summary>
			NoUnsupportedAdvertise = 0x00000020
		}

		#endregion

		#region Id

		public enum Id
		{
			/// <summary>
			/// Dialog results follow the usual Windows button IDs. -1 marks an invalid or failed
			/// result.
			/// </summary>
			Invalid = -1,
			/// <summary>
			/// Zero means no button was chosen, which is separate from every button ID.
			/// </summary>
			NoAction = 0,
			OK = 1,
			Cancel = 2,
			Abort = 3,
			Retry = 4,
			Ignore = 5,
			Yes = 6,
			No = 7,
			Close = 8,
			Help = 9,
			TryAgain = 10,
			Continue = 11,
			/// <summary>
			/// 32000 is the value returned when a message box closes because it timed out, not from
			/// a button.
			/// </summary>
			Timeout = 32000,
		}

		#endregion

		#region InstallContext

		/// <summary>
		/// Contains flags used to obtain context information.
		/// </summary>
		[MsiVersion("3.0")]
		public enum InstallContext
		{
			/// <summary>
			/// For product enumeration, filters the enumeration of product contexts by top level visible 
			/// installs in the following order of installation precedence: User-managed, per-user, per-machine.  
			/// Visibility depends on the user and the actual installation mode of the product.
			/// </summary>
			FirstVisible = 0,

			/// <summary>
			/// For product enumeration, filters the enumeration of all user-managed installations for the current user.
			/// </summary>
			UserManaged = 1,

			/// <summary>
			/// For product enumeration, filters the enumeration of all per-user installations of the user specified.
			/// </summary>
			UserUnmanaged = 2,

			/// <summary>
			/// For product enumeration, filters the enumeration of all per-machine installations.
			/// </summary>
			Machine = 4,

			/// <summary>
			/// For product enumeration, filters the enumeration of all installations of all types. 
			/// This enumeration may require administrative privileges. For patch enumeration, all currently active patches are returned.
			/// </summary>
			All = 7,

			/// <summary>
			/// For product enumeration, filters the enumeration of all user-managed and per-user installs.
			/// </summary>
			AllUserManaged = 8,
		}

		#endregion

		#region InstallLevel

		public enum InstallLevel
		{
			/// <summary>
			/// Specifies that default values from authors in database tables should be used.
			/// </summary>
			Default = 0,
			
			/// <summary>
			/// Specifies to use the minimum install level.
			/// </summary>
			Minimum = 1,
			
			/// <summary>
			/// Specifies to use the maximum install level.
			/// </summary>
			Maximum = 0xFFFF
		}

		#endregion

		#region InstallLogMode

		/// <summary>
		/// Specifies what information should be logged.
		/// </summary>
		[Flags]
		public enum InstallLogMode
		{
			/// <summary>
			/// This should always precede "Error" in the log. Indicates that an out-of-memory or fatal 
			/// exit situation occurred.
			/// </summary>
			FatalExit = 1 << 0,
			
			/// <summary>
			/// Indicates that a nonfatal error occurred. This should precede "Warning", "User", and "Info" messages.
			/// </summary>
			Error = 1 << 1,

			/// <summary>
			/// Indicates that a non fatal warning occurred. This should precede "Warning", Warning", "User", and "Info" messages.
			/// </summary>
			Warning = 1 << 2,

			/// <summary>
			/// Indicates that a user request was logged. This is always internal UI messages such as logging the button seen by the user.
			/// </summary>
			User = 1 << 3,

			/// <summary>
			/// Indicates that an informational log message was recorded. This is always followed by a period and then the informational message.
			/// </summary>
			Info = 1 << 4,

			/// <summary>
			/// Only when logging verbose mode.  Indicates a file in use that needs to be closed.  
			/// The Restart Manager attempts to shutdown these applications or services before using the MSI engine as a fall back.
			/// This option uses the Session Manager API.
			/// </summary>
			FilesInUse = 1 << 5,

			/// <summary>
			/// Only when logging verbose mode, indicates that the installer checked the source for the existence of the file 
			/// associated with a specified record and found the file to exist.
			/// </summary>
			ResolveSource = 1 << 6,
			
			/// <summary>
			/// Indicates out of disk space.
			/// </summary>
			OutOfDiskSpace = 1 << 7,
			
			/// <summary>
			/// Indicates that an action has started.
			/// </summary>
			ActionStart = 1 << 8,
			
			/// <summary>
			///  Indicates the information about action data.
			/// </summary>
			ActionData = 1 << 9,

			/// <summary>
			/// To indicate when a user Skips an installer step or the initialization of the install, 
			/// use the progress bar message reserved for this purpose.
			/// </summary>
			Progress = 1 << 10,

			/// <summary>
			/// This mode logs the common installer summary. The summary includes properties such as product code, product version, 
			/// product name, command line, logfile name and arguments.
			/// </summary>
			CommonData = 1 << 11,
			
			/// <summary>
			/// This logs the string name, equals sign, and then the current value of all declared 
			/// properties in addition to the common installer summary.
			/// </summary>
			PropertyDump = 1 << 10,

			/// <summary>
			/// This logs all information that was logged by nonverbose modes. Additional information 
			/// is included in the logging that may assist during troubleshooting.
			/// </summary>
			Verbose = 1 << 12,
			
			/// <summary>
			/// Reserved.
			/// </summary>
			ExtraDebug = 1 << 13,

			/// <summary>
			/// This logs informational and error messages only if an error actually occurs. 
			/// This option is only available on Windows XP with SP1, Windows XP 64-Bit Edition with SP1, 
			/// Windows Server 2003, Windows Server 2003 64-Bit Edition, and later versions of Windows.
			/// </summary>
			[MsiVersion("3.0")]
			LogOnlyOnError = 1 << 14,

			// These are DEPRECATED and, if used, are simply a synonym for the "correct" (non-collision flag)
			Initialize = 1 << 12,
			/// <summary>
			/// These share bits with Verbose, ExtraDebug and LogOnlyOnError, so setting either name
			/// sets both.
			/// </summary>
			Terminate = 1 << 13,
			ShowDialog = 1 << 14,

			/// <summary>
			/// Indicates a file that must be closed.
			/// </summary>
			[MsiVersion("4.0")]
			RMFilesInUse = 1 << 25,

			/// <summary>
			/// Install start reporting.
			/// </summary>
			[MsiVersion("4.5")]
			InstallStart = 1 << 26,

			/// <summary>
			/// Install end reporting.
			/// </summary>
			[MsiVersion("4.5")]
			InstallEnd = 1 << 27,
		}

		#endregion

		#region InstallMessage

		[Flags]
		public enum InstallMessage
		{
			/// <summary>
			/// The high byte holds the message type, and the low bits hold the button,
			/// default-button and icon choices, which are OR'ed together. FatalExit and Ok are both
			/// zero, so they cannot be found by testing flags.
			/// </summary>
			FatalExit			= 0x00000000,
			Error				= 0x01000000,
			Warning				= 0x02000000,
			User				= 0x03000000,
			Info				= 0x04000000,
			FilesInUse			= 0x05000000,
			ResolveSource		= 0x06000000,
			OutOfDiskSpace		= 0x07000000,
			ActionStart			= 0x08000000,
			ActionData			= 0x09000000,
			Progress			= 0x0A000000,
			CommonData			= 0x0B000000,
			Initialize			= 0x0C000000,
			Terminate			= 0x0D000000,
			ShowDialog			= 0x0E000000,
			
			/// <summary>
			/// Only valid if RMUI Option in install UI level.
			/// </summary>
			[MsiVersion("4.0")]
			RMFilesInUse =		0x19000000,

			/// <summary>
			/// Only valid if RMUI Option in install Log Level.
			/// </summary>
			[MsiVersion("4.5")]
			InstallStart =		0x1A000000,

			/// <summary>
			/// Only valid if RMUI Option in install Log Level.
			/// </summary>
			[MsiVersion("4.5")]
			InstallEnd =		0x1B000000,
			
			/// <summary>
			/// Button choices are counted values in the lowest bits, not separate flags, so they
			/// must not be combined with each other.
			/// </summary>
			Ok					= 0x00000000,
			OkCancel			= 0x00000001,
			AbortRetryIgnore	= 0x00000002,
			YesNoCancel			= 0x00000003,
			YesNo				= 0x00000004,
			RetryCancel			= 0x00000005,
			CancelTryContinue	= 0x00000006,
			/// <summary>
			/// DefButton1 is zero, so it is what a message gets when no default-button bit is set.
			/// </summary>
			DefButton1			= 0x00000000,
			DefButton2			= 0x00000100,
			DefButton3			= 0x00000200,
			/// <summary>
			/// The Icon names below share values: Warning is Exclamation, Error and Stop are Hand,
			/// and Information is Asterisk. A value read back shows only one of the aliased names.
			/// </summary>
			IconHand			= 0x00000010,
			IconQuestion		= 0x00000020,
			IconExclamation		= 0x00000030,
			IconAsterisk		= 0x00000040,
			UserIcon			= 0x00000080,
			IconWarning			= 0x00000030,
			IconError			= 0x00000010,
			IconInformation		= 0x00000040,
			IconStop			= 0x00000010,
		}

		#endregion

		#region InstallProperty

		public static class InstallProperty
		{
			/// <summary>
			/// These names are passed as is to the native property queries, so their spelling and
			/// case must stay as shown.
			/// </summary>
			public const string PackageName = "PackageName";
			public const string Transforms = "Transforms";
			public const string Language = "Language";
			public const string ProductName = "ProductName";
			public const string AssignmentType = "AssignmentType";
			[MsiVersion("1.5")]
			public const string InstanceType = "InstanceType";
			[MsiVersion("3.0")]
			public const string AuthorizedLuaApp = "AuthorizedLUAApp";
			public const string PackageCode = "PackageCode";
			public const string Version = "Version";
			[MsiVersion("1.1")]
			public const string ProductIcon = "ProductIcon";
			public const string InstalledProductName = "InstalledProductName";
			public const string VersionString = "VersionString";
			public const string HelpLink = "HelpLink";
			public const string HelpTelephone = "HelpTelephone";
			public const string InstallLocation = "InstallLocation";
			public const string InstallSource = "InstallSource";
			public const string InstallDate = "InstallDate";
			public const string Publisher = "Publisher";
			public const string LocalPackage = "LocalPackage";
			public const string UrlInfoAbout = "URLInfoAbout";
			public const string UrlUpdateInfo = "URLUpdateInfo";
			public const string VersionMinor = "VersionMinor";
			public const string VersionMajor = "VersionMajor";
			public const string ProductId = "ProductID";
			public const string RegCompany = "RegCompany";
			public const string RegOwner = "RegOwner";
			[MsiVersion("3.0")]
			public const string Uninstallable = "Uninstallable";
			[MsiVersion("3.0")]
			public const string ProductState = "State";
			[MsiVersion("3.0")]
			public const string PatchState = "State";
			[MsiVersion("3.0")]
			public const string PatchType = "PatchType";
			[MsiVersion("3.0")]
			public const string LuaEnabled = "LUAEnabled";
			[MsiVersion("3.0")]
			public const string DisplayName = "DisplayName";
			[MsiVersion("3.0")]
			public const string MoreInfoUrl = "MoreInfoURL";
			[MsiVersion("3.0")]
			public const string LastUsedSource = "LastUsedSource";
			[MsiVersion("3.0")]
			public const string LastUsedType = "LastUsedType";
			[MsiVersion("3.0")]
			public const string MediaPackagePath = "MediaPackagePath";
			[MsiVersion("3.0")]
			public const string DiskPrompt = "DiskPrompt";
		}

		#endregion

		#region InstallState

		public enum InstallState
		{
			/// <summary>
			/// Component disabled.
			/// </summary>
			NotUsed = -7,

			/// <summary>
			/// Configuration data corrupt.
			/// </summary>
			BadConfig = -6,

			/// <summary>
			/// Installation not complete.
			/// </summary>
			Incomplete = -5,

			/// <summary>
			/// Unable to resolve the source, no remove task happens. 
			/// User is notified in case of required component and action is chosen to be abort if not sourceresiliency scenario. 
			/// If source-resiliency or optional components, removal of OD state for the feature is done.
			/// </summary>
			SourceAbsent = -4,

			/// <summary>
			/// More data available.
			/// </summary>
			MoreData = -3,

			/// <summary>
			/// Invalid function argument.
			/// </summary>
			InvalidArg = -2,

			/// <summary>
			/// Unrecognized product or feature.
			/// </summary>
			Unknown = -1,
			
			/// <summary>
			/// Broken.
			/// </summary>
			Broken = 0,
			
			/// <summary>
			/// Advertised feature.
			/// </summary>
			Advertised = 1,

			/// <summary>
			/// Component being removed.
			/// </summary>
			Removed = 1,

			/// <summary>
			/// Uninstalled (or action state absent but clients remain).
			/// </summary>
			Absent = 2,

			/// <summary>
			/// Installed on local drive.
			/// </summary>
			Local = 3,

			/// <summary>
			/// Run from source, CD or net.
			/// </summary>
			Source = 4,

			/// <summary>
			/// Use default, local or source.
			/// </summary>
			Default = 5
		}

		#endregion

		#region InstallStateMask

		[Flags]
		public enum InstallStateMask
		{
			/// <summary>
			/// None sets no bits, so a mask of None matches no state.
			/// </summary>
			None = 0,
			/// <summary>
			/// Each mask bit is 1 shifted by the InstallState value. Advertised is 1, so its bit is
			/// 2; Default is 5, so its bit is 32. Changing an InstallState value changes its mask
			/// bit too.
			/// </summary>
			Advertised = 1 << (int) InstallState.Advertised, // 2
			Absent = 1 << (int) InstallState.Absent, // 4
			Local = 1 << (int) InstallState.Local, // 8
			Source = 1 << (int) InstallState.Source, // 16
			Default = 1 << (int) InstallState.Default, // 32
		}

		#endregion

		#region InstallType

		public enum InstallType
		{
			/// <summary>
			/// Zero means no special install type.
			/// </summary>
			None = 0,
			NetworkImage = 1,
			Default = 2,
			SingleInstance = 3
		}

		#endregion

		#region InstallUiLevel

		public enum InstallUiLevel
		{
			/// <summary>
			/// Values 0 to 5 are base levels, one of which is chosen. HideCancel, ProgressOnly,
			/// EndDialog and SourceResOnly are bits that may be OR'ed onto a base level.
			/// </summary>
			NoChange = 0,
			Default = 1,
			None = 2,
			Basic = 3,
			Reduced = 4,
			Full = 5,
			/// <summary>
			/// 128, 64, 32 and 256 each hold a single bit that none of the base levels 0 to 5 use.
			/// </summary>
			EndDialog = 128,
			ProgressOnly = 64,
			HideCancel = 32,
			SourceResOnly = 256
		}

		#endregion

		#region LogAttribute

		/// <summary>
		/// Specifies flags for creating a log file.
		/// </summary>
		[Flags]
		public enum LogAttribute
		{
			/// <summary>
			/// Log to file in append mode.
			/// </summary>
			Append = 1,
			
			/// <summary>
			/// Flush log to file after each line. Flushing every line has a performance cost.
			/// </summary>
			FlushEachLine = 2
		}

		#endregion

		#region ModifyMode

		public enum ModifyMode
		{
			/// <summary>
			/// Seek is the only negative mode. The others run from 0 to 11 in the order the native
			/// modify call numbers them.
			/// </summary>
			Seek = -1,
			Refresh = 0,
			Insert = 1,
			Update = 2,
			Assign = 3,
			Replace = 4,
			Merge = 5,
			Delete = 6,
			/// <summary>
			/// InsertTemporary adds a row that lives only while the database stays open.
			/// </summary>
			InsertTemporary = 7,
			Validate = 8,
			ValidateNew = 9,
			ValidateField = 10,
			ValidateDelete = 11
		}

		#endregion

		#endregion

		#region Interfaces

		#region IRecord

		/// <summary>
		/// Provides access to Records.
		/// </summary>
		public interface IRecord
		{
			/// <summary>
			/// Clears all fields of the record.
			/// </summary>
			void ClearData();

			/// <summary>
			/// Gets the size of a field.
			/// </summary>
			/// <param name="field">Field index.</param>
			/// <returns>Size.</returns>
			int DataSize(int field);

			/// <summary>
			/// Gets the number of fields.
			/// </summary>
			int FieldCount { get; }

			/// <summary>
			/// Gets an integer field.
			/// </summary>
			/// <param name="field">Field index.</param>
			/// <returns>Value.</returns>
			int GetInteger(int field);

			/// <summary>
			/// Gets a string field.
			/// </summary>
			/// <param name="field">Field index.</param>
			/// <returns>Value.</returns>
			string GetString(int field);

			/// <summary>
			/// Determines if a field is null.
			/// </summary>
			/// <param name="field">Field index.</param>
			/// <returns>True if null.</returns>
			bool IsNull(int field);

			/// <summary>
			/// Reads a stream field.
			/// </summary>
			/// <param name="field">Field index.</param>
			/// <param name="bufferSize">Buffer size.</param>
			/// <returns>Data.</returns>
			byte[] ReadStream(int field, int bufferSize);

			/// <summary>
			/// Reads a stream field.
			/// </summary>
			/// <param name="field">Field index.</param>
			/// <returns>Data.</returns>
			byte[] ReadStream(int field);

			/// <summary>
			/// Sets an integer field.
			/// </summary>
			/// <param name="field">Field index.</param>
			/// <param name="value">Value.</param>
			void SetInteger(int field, int value);

			/// <summary>
			/// Sets a stream field from a file.
			/// </summary>
			/// <param name="field">Field index.</param>
			/// <param name="filePath">File path.</param>
			void SetStream(int field, string filePath);

			/// <summary>
			/// Sets a string field.
			/// </summary>
			/// <param name="field">Field index.</param>
			/// <param name="value">Value.</param>
			void SetString(int field, string value);
		}

		#endregion

		#region IView

		/// <summary>
		/// Provides access to Views.
		/// </summary>
		public interface IView : IEnumerable<IRecord>
		{
			/// <summary>
			/// Binds parameters and execute view.
			/// </summary>
			/// <param name="parameters">Parameters.</param>
			/// <returns>this.</returns>
			View Execute(params object[] parameters);

			/// <summary>
			/// Execute view.
			/// </summary>
			/// <returns>this.</returns>
			View Execute();

			/// <summary>
			/// Fetch the next row. Null if there are no more rows.
			/// </summary>
			/// <returns>Record or null.</returns>
			Record Fetch();

			/// <summary>
			/// Gets column names.
			/// </summary>
			/// <returns>Column names.</returns>
			string[] GetColumnNames();

			/// <summary>
			/// Gets column types.
			/// </summary>
			/// <returns>Column types.</returns>
			string[] GetColumnTypes();

			/// <summary>
			/// Modify.
			/// </summary>
			/// <param name="modifyMode">Modify mode.</param>
			/// <param name="record">Record.</param>
			void Modify(ModifyMode modifyMode, Record record);
		}

		#endregion

		#endregion

		#region Public Methods

		#region EnumPatchesEx

		/// <summary>
		///		Enumerates the patches that match the product code, user SID, context and patch state filter.
		/// </summary>
		public static IEnumerable<Msi.PatchContext> EnumPatchesEx(string productCode, string userSid, Msi.InstallContext context, Msi.PatchState filter)
		{
			// 39 holds a braced GUID string of 38 characters plus the terminating null.
			StringBuilder targetProductBuf = new StringBuilder(GuidBufferSize);
			StringBuilder upgradeProductBuf = new StringBuilder(GuidBufferSize);
			int bufLen = DefaultBufferSize;
			StringBuilder userSidBuf = new StringBuilder(bufLen);
			InstallContext itt;
			Error error = Error.Success;

			// The index starts at zero and rises by one per call, as the native enumeration
			// expects. The loop ends on the first result other than Success, so a failed retry
			// also stops it.
			for (int dwIndex = 0; Error.Success == error; ++dwIndex)
			{
				// Reset on every pass because the native call overwrites bufLen with the length it
				// found. Without the reset, a short SID from one pass would cap the buffer size
				// for the next.
				bufLen = DefaultBufferSize;
				userSidBuf.EnsureCapacity(bufLen);
				error = Msi.NativeMethods.MsiEnumPatchesEx(productCode, userSid, context, filter, dwIndex, targetProductBuf, upgradeProductBuf, out itt, userSidBuf, ref bufLen);

				// On MoreData, bufLen holds the needed length without the terminating null. The ++
				// adds room for it, so a needed length of 10 becomes a capacity of 11.
				if (Msi.Error.MoreData == error)
				{
					// try again with the larger buffer
					userSidBuf.EnsureCapacity(++bufLen);
					// The same index is asked for again, so no patch is skipped when the first
					// buffer was too small.
					error = Msi.NativeMethods.MsiEnumPatchesEx(productCode, userSid, context, filter, dwIndex, targetProductBuf, upgradeProductBuf, out itt, userSidBuf, ref bufLen);
				}

				if (Msi.Error.Success == error)
				{
					// Only the first GuidLength characters of the fixed code buffers are read. The
					// SID is cut to the length the call reported, not to the buffer capacity.
					yield return new PatchContext(targetProductBuf.ToString(0, GuidLength), upgradeProductBuf.ToString(0, GuidLength), itt, userSidBuf.ToString(0, bufLen));
				}
			}

			// NoMoreItems is the normal end of the enumeration. Any other code is passed to Check.
			// This is an iterator, so the error only surfaces while the caller is enumerating,
			// after the earlier items were already yielded.
			if (Msi.Error.NoMoreItems != error)
			{
				Msi.Check(error);
			}
		}

		#endregion

		#region EnumProducts

		public static IEnumerable<string> EnumProducts()
		{
			// 39 holds a braced GUID string of 38 characters plus the terminating null.
			StringBuilder buf = new StringBuilder(GuidBufferSize);
			Error error = Error.Success;

			// The loop runs until the native call stops returning Success. An empty product list
			// yields nothing and ends on NoMoreItems without throwing.
			for (int i = 0; Error.Success == error; ++i)
			{
				error = Msi.NativeMethods.MsiEnumProducts(i, buf);

				if (Error.Success == error)
				{
					yield return buf.ToString(0, GuidLength);
				}
			}
				
			// Reaching the end of the list is not an error. Any other code is raised through
			// Check, and only once enumeration has reached this point.
			if (Msi.Error.NoMoreItems != error)
			{
				Msi.Check(error);
			}
		}

		#endregion

		#region EnumProductsEx

		/// <summary>
		///		Enumerates the instances of products that are installed.
		/// </summary>
		/// <param name="productCode">Specify a product code to filter the enumeration or null.</param>
		/// <param name="userSid">Specify a user SID string to filter or null.</param>
		/// <param name="context">One of the values of the Context enumeration.</param>
		/// <returns>The product instances found.</returns>
		public static IEnumerable<ProductContext> EnumProductsEx(string productCode, string userSid, InstallContext context)
		{
			StringBuilder prodCode = new StringBuilder(GuidBufferSize);
			int bufLen = DefaultBufferSize;
			StringBuilder userSidBuf = new StringBuilder(bufLen);
			Error error;
			InstallContext contextBuf;

			// This loop has no condition; it leaves only through the break below. That way error
			// is always assigned by a call before the check after the loop reads it.
			for (int i = 0; ; ++i)
			{
				// Reset on every pass because the native call writes the found SID length back
				// into bufLen.
				bufLen = DefaultBufferSize;
				userSidBuf.EnsureCapacity(bufLen);
				error = Msi.NativeMethods.MsiEnumProductsEx(productCode, userSid, context, i, prodCode, out contextBuf, userSidBuf, ref bufLen);

				// bufLen now holds the needed length without the null terminator. ++ adds one
				// character for it before the same index is retried.
				if (Msi.Error.MoreData == error)
				{
					// try again with the larger buffer
					userSidBuf.EnsureCapacity(++bufLen);
					error = Msi.NativeMethods.MsiEnumProductsEx(productCode, userSid, context, i, prodCode, out contextBuf, userSidBuf, ref bufLen);
				}
				
				// The first failure, including NoMoreItems, stops the enumeration. The check after
				// the loop decides whether it was an error.
				if (Msi.Error.Success != error)
				{
					break;
				}

				// For the SID, bufLen is the length reported by the last successful call, not the
				// buffer capacity.
				yield return new ProductContext(prodCode.ToString(0, GuidLength), contextBuf, userSidBuf.ToString(0, bufLen));
			}

			// Errors other than NoMoreItems reach the caller only during enumeration, after the
			// earlier products were yielded.
			if (Msi.Error.NoMoreItems != error)
			{
				Msi.Check(error);
			}
		}

		#endregion

		#region EnumRelatedProducts

		/// <summary>
		///		Enumerates related products.
		/// </summary>
		/// <param name="upgradeCode">Upgrade code.</param>
		/// <returns>Enumerator.</returns>
		public static IEnumerable<string> EnumRelatedProducts(string upgradeCode)
		{
			Error error = Error.Success;
			// 39 holds a braced GUID string of 38 characters plus the terminating null.
			StringBuilder buf = new StringBuilder(GuidBufferSize);

			for(int index = 0; Error.Success == error; ++index)
			{
				// The zero passed as the second argument fills the native call's reserved
				// parameter.
				error = Msi.NativeMethods.MsiEnumRelatedProducts(upgradeCode, 0, index, buf);

				if (Msi.Error.Success == error)
				{
					yield return buf.ToString(0, GuidLength);
				}
			}

			// NoMoreItems ends the list normally; an upgrade code with no related products yields
			// nothing. Other codes are raised through Check.
			if (Msi.Error.NoMoreItems != error)
			{
				Msi.Check(error);
			}
		}

		#endregion

		#endregion
	}
}

/*
 * Wraps the native Windows Installer API in static methods that forward their arguments through
 * NativeMethods and turn native results into exceptions or managed objects. Most calls pass an
 * Error code to Check, which throws MsiException for any value other than Success. Methods that
 * return strings share one pattern: they call once with a buffer of DefaultBufferSize characters,
 * and if the native side reports MoreData they enlarge the buffer to the reported length plus one
 * and call again. Methods whose native call returns an InstallState rather than an Error map
 * InvalidArg to an InvalidParameter exception and return any other state to the caller. The
 * ExternalUI property keeps the currently installed UI handler in one static field shared by the
 * whole process, and links each new handler to the one it replaces.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using Microsoft.Win32;
using System.Runtime.Versioning;
using System.Security.Permissions;
#pragma warning disable 1591

namespace MinoNex.Interop
{
	[DebuggerNonUserCode]
	public static partial class Msi
	{
		/// <summary>
		/// First buffer size, in characters, for string results; a call that needs more reports
		/// MoreData and is retried with a larger buffer.
		/// </summary>
		internal const int DefaultBufferSize = 255;
		/// <summary>
		/// Room for a 38-character braced GUID plus its null terminator; results are then cut to
		/// GuidLength characters.
		/// </summary>
		internal const int GuidBufferSize = 39;
		internal const int GuidLength = 38;
		internal const int FeatureBufferSize = 39;

		static Msi()
		{
		}

		/// <summary>
		/// Carries a message and its record to UI event handlers; Handled starts as false and is
		/// left for handlers to set.
		/// </summary>
		public class UIEventArgs : EventArgs
		{
			public bool Handled = false;
			public string Message;
			public Record Record;
		}

		/// <summary>
		/// The handler most recently installed through the ExternalUI setter; it is static, so one
		/// value is shared by all callers in the process.
		/// </summary>
		private static ExternalUIHandler CurrentExternalUI;

		public static void AdvertiseProduct(string packagePath, string scriptFilePath, string transforms, short language)
		{
			Check(NativeMethods.MsiAdvertiseProduct(packagePath, scriptFilePath, transforms, language));
		}

		public static void AdvertiseProduct(string packagePath, AdvertiseFlag advertiseFlags, string transforms, short language)
		{
			// The flag value is cast to a pointer-sized integer and passed in the slot that
			// otherwise takes the script path, so the native overload receives a number instead of
			// a string.
			Check(NativeMethods.MsiAdvertiseProduct(packagePath, (IntPtr)(int)advertiseFlags, transforms, language));
		}

		[MsiVersion("2.0.3790")]
		public static void AdvertiseProduct(string packagePath, string scriptFilePath, string transforms, short language, AdvertisePlatform platform, AdvertiseOption options)
		{
			Check(NativeMethods.MsiAdvertiseProductEx(packagePath, scriptFilePath, transforms, language, platform, options));
		}

		[MsiVersion("2.0.3790")]
		public static void AdvertiseProductEx(string packagePath, AdvertiseFlag advertiseFlags, string transforms, short language, AdvertisePlatform platform, AdvertiseOption options)
		{
			// Same pattern as the flag overload above: the flag value takes the place of the
			// script path string.
			Check(NativeMethods.MsiAdvertiseProductEx(packagePath, (IntPtr)(int)advertiseFlags, transforms, language, platform, options));
		}

		[MsiVersion("1.5")]
		public static void AdvertiseScript(string scriptFilePath, AdvertiseScriptOption flags, RegistryKey regData, bool removeItems)
		{
			Check(NativeMethods.MsiAdvertiseScript(scriptFilePath, flags, regData, removeItems));
		}

		[MsiVersion("2.0.3790")]
		public static void ApplyPatch(string patchPackage, string installPackage, InstallType installType, string commandLine)
		{
			Check(NativeMethods.MsiApplyPatch(patchPackage, installPackage, installType, commandLine));
		}

		[MsiVersion("3.0")]
		public static void ApplyMultiplePatches(string[] patchPackages, string productCode, string[] propertiesList)
		{
			// Patch paths are joined with semicolons, for example "a.msp" and "b.msp" become
			// "a.msp;b.msp", while properties are joined with spaces; a null or empty property
			// array becomes null rather than an empty string.
			Check(NativeMethods.MsiApplyMultiplePatches(string.Join(";", patchPackages), productCode, (propertiesList != null) && (propertiesList.Length > 0) ? string.Join(" ", propertiesList) : null));
		}

		public static void CollectUserInfo(string product)
		{
			Check(NativeMethods.MsiCollectUserInfo(product));
		}

		public static void ConfigureFeature(string product, string feature, InstallState installState)
		{
			Check(NativeMethods.MsiConfigureFeature(product, feature, installState));
		}

		public static void ConfigureProduct(string product, InstallLevel installLevel, InstallState installState)
		{
			Check(NativeMethods.MsiConfigureProduct(product, installLevel, installState));
		}

		public static void ConfigureProductEx(string product, InstallLevel installLevel, InstallState installState, string commandLine)
		{
			Check(NativeMethods.MsiConfigureProductEx(product, installLevel, installState, commandLine));
		}

		public static Install CustomActionHandle(int handle)
		{
			// The signed handle is cast to uint and wrapped as a CAInstall, so a negative int
			// becomes a large unsigned value.
			return new CAInstall((uint)handle);
		}

		[MsiVersion("3.0")]
		public static void DetermineApplicablePatches(string productPackagePath, PatchSequenceInfo[] patchInfo)
		{
			// Checked before patchInfo.Length is read, so a null array raises
			// ArgumentNullException instead of NullReferenceException.
			if (patchInfo == null)
				throw new ArgumentNullException("patchInfo");
			Check(NativeMethods.MsiDetermineApplicablePatches(productPackagePath, patchInfo.Length, patchInfo));
		}

		[MsiVersion("3.0")]
		public static void DeterminePatchSequence(string productCode, string userSid, InstallContext context, ref PatchSequenceInfo[] patchInfo)
		{
			if (patchInfo == null)
				throw new ArgumentNullException("patchInfo");
			// The length is read before the call, and the array is passed by ref, so the caller's
			// variable is what the native call reads and may replace.
			Check(NativeMethods.MsiDeterminePatchSequence(productCode, userSid, context, patchInfo.Length, ref patchInfo));
		}

		public static void EnableLog(InstallLogMode logMode, string logFile, LogAttribute logAttributes)
		{
			Check(NativeMethods.MsiEnableLog(logMode, logFile, logAttributes));
		}

		public static string[] ListClients(string componentCode)
		{
			// Each List method reads the whole matching enumeration into a list and returns it as
			// an array, so the caller gets a snapshot rather than a lazy sequence.
			return new List<string>(EnumClients(componentCode)).ToArray();
		}

		public static ComponentQualifier[] ListComponentQualifiers(string componentCode)
		{
			return new List<ComponentQualifier>(EnumComponentQualifiers(componentCode)).ToArray();
		}

		public static string[] ListComponents()
		{
			return new List<string>(EnumComponents()).ToArray();
		}

		public static FeatureParent[] ListFeatures(string productCode)
		{
			return new List<FeatureParent>(EnumFeatures(productCode)).ToArray();
		}

		[MsiVersion("3.0")]
		public static PatchTransforms[] ListPatches(string productCode)
		{
			return new List<PatchTransforms>(EnumPatches(productCode)).ToArray();
		}

		public static PatchContext[] ListPatchesEx(string productCode, string userSid, InstallContext context, PatchState filter)
		{
			return new List<PatchContext>(EnumPatchesEx(productCode, userSid, context, filter)).ToArray();
		}

		public static string[] ListProducts()
		{
			return new List<string>(EnumProducts()).ToArray();
		}

		[MsiVersion("3.0")]
		public static ProductContext[] ListProductsEx(string productCode, string userSid, InstallContext context)
		{
			return new List<ProductContext>(EnumProductsEx(productCode, userSid, context)).ToArray();
		}

		[MsiVersion("1.1")]
		public static string[] ListRelatedProducts(string upgradeCode)
		{
			return new List<string>(EnumRelatedProducts(upgradeCode)).ToArray();
		}
		[MsiVersion("3.0")]
		public static string ExtractPatchXMLData(string patchPath)
		{
			// The length starts at the buffer size and, after a call, holds the number of
			// characters the native side wrote or needs.
			int dataLength = DefaultBufferSize;
			StringBuilder buffer = new StringBuilder(dataLength);

			Error error = NativeMethods.MsiExtractPatchXMLData(patchPath, 0, buffer, ref dataLength);
			// On MoreData the length holds the needed size without the terminator; for a
			// 300-character result, capacity becomes 301 and the second call fills it.
			if (Error.MoreData == error)
			{
				buffer.EnsureCapacity(++dataLength);
				error = NativeMethods.MsiExtractPatchXMLData(patchPath, 0, buffer, ref dataLength);
			}
			Check(error);
			// Only the first dataLength characters are returned, so buffer slack past the reported
			// length is never included.
			return buffer.ToString(0, dataLength);
		}

		public static ComponentInformation GetComponentPath(string productCode, string componentCode)
		{
			string path;
			int pathLength = DefaultBufferSize;
			StringBuilder pathBuilder = new StringBuilder(pathLength);
			InstallState state = NativeMethods.MsiGetComponentPath(productCode, componentCode, pathBuilder, ref pathLength);
			// Here the retry depends on the reported length exceeding the first buffer size, not
			// on a MoreData code, because this native call returns an InstallState.
			if (pathLength > DefaultBufferSize)
			{
				pathBuilder.EnsureCapacity(++pathLength);
				state = NativeMethods.MsiGetComponentPath(productCode, componentCode, pathBuilder, ref pathLength);
			}
			// InvalidArg is the only state turned into an exception; every other state is returned
			// inside the ComponentInformation.
			if (InstallState.InvalidArg == state)
				Check(Error.InvalidParameter);
			// A path is read only for Local, Source, Advertised and NotUsed; for any other state
			// the path is null.
			if (state == InstallState.Local || state == InstallState.Source || state == InstallState.Advertised || state == InstallState.NotUsed)
				path = pathBuilder.ToString(0, pathLength);
			else
				path = null;
			return new ComponentInformation(productCode, null, componentCode, path, state);
		}

		public static FeatureUsageInformation GetFeatureUsage(string productCode, string feature)
		{
			int uses;
			DateTime lastUsed;
			short rawDate;
			Check(NativeMethods.MsiGetFeatureUsage(productCode, feature, out uses, out rawDate));
			// The packed date uses bits 9-15 for years since 1980, bits 5-8 for the month and bits
			// 0-4 for the day; a raw value of 0x4A21 gives year 37 + 1980 = 2017, month 1, day 1.
			// A raw value of zero means the feature has never been used and gives DateTime.MinValue.
			if (rawDate == 0)
				lastUsed = DateTime.MinValue;
			else
				lastUsed = new DateTime((rawDate >> 9 & 0x7F) + 1980, rawDate >> 5 & 0xF, rawDate & 0x1F);
			return new FeatureUsageInformation(feature, uses, lastUsed);
		}

		public static string FormatRecord(Record record)
		{
			// A null record gives null without a native call.
			if (record == null)
				return null;
			int bufferLength = DefaultBufferSize;
			StringBuilder valueBuilder = new StringBuilder(bufferLength);
			// The install handle argument is 0, so no install session takes part in formatting.
			Error error = NativeMethods.MsiFormatRecord(0, record.Handle, valueBuilder, ref bufferLength);
			if (Error.MoreData == error)
			{
				valueBuilder.EnsureCapacity(++bufferLength);
				error = NativeMethods.MsiFormatRecord(0, record.Handle, valueBuilder, ref bufferLength);
			}
			Check(error);
			return valueBuilder.ToString(0, bufferLength);
		}

		[MsiVersion("1.5")]
		public static FileHashInformation GetFileHash(string filePath)
		{
			FileHashInfo info = new FileHashInfo();

			// The native call fills a FileHashInfo struct, whose size and data fields are copied
			// into the returned object.
			Check(NativeMethods.MsiGetFileHash(filePath, 0, out info));
			return new FileHashInformation(info.Size, info.Data);
		}

		[MsiVersion("1.5")]
		[EnvironmentPermission(SecurityAction.Demand, Unrestricted = true)]
		public static CertificateInformation GetFileSignatureInformation(string filePath, SignatureOption flags)
		{
			IntPtr contextPointer = IntPtr.Zero;
			// The hash buffer is unmanaged COM task memory of 255 bytes, and passedHashLength is
			// updated by the native call to the byte count used or needed.
			int passedHashLength = DefaultBufferSize;
			IntPtr passedHash = Marshal.AllocCoTaskMem(passedHashLength);
			try
			{
				Error error = NativeMethods.MsiGetFileSignatureInformation(filePath, flags, out contextPointer, passedHash, ref passedHashLength);
				// Both the Win32 and the HRESULT form of "more data" trigger one retry, after the
				// old buffer is freed and a new one of the reported size is allocated.
				if ((Error.MoreData == error) || (Error.HResultMoreData == error))
				{
					Marshal.FreeCoTaskMem(passedHash);
					passedHash = Marshal.AllocCoTaskMem(passedHashLength);
					if (contextPointer != IntPtr.Zero)
					{
						X509Certificate temp = new X509Certificate(contextPointer);
						temp.GetFormat();
					}
					error = NativeMethods.MsiGetFileSignatureInformation(filePath, flags, out contextPointer, passedHash, ref passedHashLength);
				}
				// Some non-Success codes are trust results, not failures; a code is thrown only if
				// it is one of the three listed errors or is not a defined TrustStatus value.
				if ((Error.InvalidParameter == error) || (Error.FunctionFailed == error) || (Error.MoreData == error) || !Enum.IsDefined(typeof(TrustStatus), (TrustStatus)error))
					Check(error);
				// Any code that reaches here, including Success, is read as the trust status of
				// the signature.
				TrustStatus trustStatus = (TrustStatus)error;
				byte[] hash = new byte[passedHashLength];
				Marshal.Copy(passedHash, hash, 0, passedHashLength);
				// A zero context pointer means no certificate was returned, so the certificate
				// field is null.
				X509Certificate certificate = (IntPtr.Zero == contextPointer) ? null : new X509Certificate(contextPointer);
				return new CertificateInformation(certificate, trustStatus, hash);
			}
			finally
			{
				// Frees whichever hash buffer is current, whether the method returns or throws.
				Marshal.FreeCoTaskMem(passedHash);
			}
		}

		public static FileVersion GetFileVersion(string filePath)
		{
			// Both buffers start at 64 characters rather than the default size, and each returned
			// string is cut to the length the native call reports for it.
			int versionLength = 64;
			StringBuilder versionBuilder = new StringBuilder(versionLength);
			int languageLength = 64;
			StringBuilder languageBuilder = new StringBuilder(languageLength);
			Error error = NativeMethods.MsiGetFileVersion(filePath, versionBuilder, ref versionLength, languageBuilder, ref languageLength);
			if (Error.MoreData == error)
			{
				languageBuilder.EnsureCapacity(++languageLength);
				error = NativeMethods.MsiGetFileVersion(filePath, versionBuilder, ref versionLength, languageBuilder, ref languageLength);
			}
			Check(error);
			return new FileVersion(versionBuilder.ToString(0, versionLength), languageBuilder.ToString(0, languageLength));
		}

		[MsiVersion("4.0")]
		[EnvironmentPermission(SecurityAction.Demand, Unrestricted = true)]
		public static string[] GetFilePatchList(string productCode, params string[] patchList)
		{
			int fileCount;
			IntPtr hList;
			// The native call returns a count and a pointer to that many int handles, one per file
			// record.
			Check(NativeMethods.MsiGetPatchFileList(productCode, string.Join(";", patchList), out fileCount, out hList));
			int[] files = new int[fileCount];
			// Copies fileCount ints from the native array; each value is then treated as a record
			// handle.
			Marshal.Copy(hList, files, 0, files.Length);
			List<string> returnList = new List<string>();
			foreach (int value in files)
			{
				// Each record is disposed in the finally block right after field 0 is read, so one
				// failing read still releases that handle.
				Record record = new Record((uint)value);
				try
				{
					returnList.Add(record.GetString(0));
				}
				finally
				{
					if (record != null)
						record.Dispose();
				}
			}
			return returnList.ToArray();
		}

		public static Record LastErrorRecord
		{
			get
			{
				// A zero handle means there is no error record, and null is returned in that case.
				uint handle = NativeMethods.MsiGetLastErrorRecord();
				if (handle == 0)
					return null;
				return new Record(handle);
			}
		}

		public static string GetPatchInfo(string patchCode, string installProperty)
		{
			int valueLength = DefaultBufferSize;
			StringBuilder valueBuilder = new StringBuilder(valueLength);
			Error error = NativeMethods.MsiGetPatchInfo(patchCode, installProperty, valueBuilder, ref valueLength);
			if (Error.MoreData == error)
			{
				valueBuilder.EnsureCapacity(++valueLength);
				error = NativeMethods.MsiGetPatchInfo(patchCode, installProperty, valueBuilder, ref valueLength);
			}
			Check(error);
			return valueBuilder.ToString(0, valueLength);
		}

		[MsiVersion("3.0")]
		public static string GetPatchInfoEx(string patchCode, string productCode, string userSid, InstallContext context, string installProperty)
		{
			int valueLength = DefaultBufferSize;
			StringBuilder valueBuilder = new StringBuilder(valueLength);
			Error error = NativeMethods.MsiGetPatchInfoEx(patchCode, productCode, userSid, context, installProperty, valueBuilder, ref valueLength);
			if (Error.MoreData == error)
			{
				valueBuilder.EnsureCapacity(++valueLength);
				error = NativeMethods.MsiGetPatchInfoEx(patchCode, productCode, userSid, context, installProperty, valueBuilder, ref valueLength);
			}
			Check(error);
			return valueBuilder.ToString(0, valueLength);
		}

		public static string GetProductCode(string componentCode)
		{
			StringBuilder productName = new StringBuilder(GuidBufferSize);
			Check(NativeMethods.MsiGetProductCode(componentCode, productName));
			// The result is cut to the 38 characters of a braced GUID, dropping the terminator and
			// any slack.
			return productName.ToString(0, GuidLength);
		}

		[MsiVersion("2.0.3790")]
		public static string GetProductInfo(string productCode, string installProperty)
		{
			int valueLength = DefaultBufferSize;
			StringBuilder valueBuilder = new StringBuilder(valueLength);
			Error error = NativeMethods.MsiGetProductInfo(productCode, installProperty, valueBuilder, ref valueLength);
			if (Error.MoreData == error)
			{
				valueBuilder.EnsureCapacity(++valueLength);
				error = NativeMethods.MsiGetProductInfo(productCode, installProperty, valueBuilder, ref valueLength);
			}
			Check(error);
			return valueBuilder.ToString(0, valueLength);
		}

		[MsiVersion("3.0")]
		public static string GetProductInfoEx(string productCode, string userSid, InstallContext context, string installProperty)
		{
			int valueLength = DefaultBufferSize;
			StringBuilder valueBuilder = new StringBuilder(valueLength);
			Error error = NativeMethods.MsiGetProductInfoEx(productCode, userSid, context, installProperty, valueBuilder, ref valueLength);
			if (Error.MoreData == error)
			{
				valueBuilder.EnsureCapacity(++valueLength);
				error = NativeMethods.MsiGetProductInfoEx(productCode, userSid, context, installProperty, valueBuilder, ref valueLength);
			}
			Check(error);
			return valueBuilder.ToString(0, valueLength);
		}

		public static ProductInformation GetProductInfoFromScript(string scriptFile)
		{
			StringBuilder builder = new StringBuilder(GuidBufferSize);
			short assignmentType;
			int languageId;
			int productNameLength = DefaultBufferSize;
			StringBuilder productNameBuilder = new StringBuilder(productNameLength);
			int packageNameLength = DefaultBufferSize;
			StringBuilder packageNameBuilder = new StringBuilder(packageNameLength);
			Error error = NativeMethods.MsiGetProductInfoFromScript(scriptFile, builder, out assignmentType, out languageId, productNameBuilder, ref productNameLength, packageNameBuilder, ref packageNameLength);
			// On MoreData both name buffers are enlarged to their reported lengths plus one; the
			// product code buffer is fixed at GUID size.
			if (Error.MoreData == error)
			{
				productNameBuilder.EnsureCapacity(++productNameLength);
				packageNameBuilder.EnsureCapacity(++packageNameLength);
				error = NativeMethods.MsiGetProductInfoFromScript(scriptFile, builder, out assignmentType, out languageId, productNameBuilder, ref productNameLength, packageNameBuilder, ref packageNameLength);
			}
			Check(error);
			return new ProductInformation(builder.ToString(0, GuidLength), assignmentType, languageId, productNameBuilder.ToString(0, productNameLength), packageNameBuilder.ToString(0, packageNameLength));
		}

		[MsiVersion("1.1")]
		public static ComponentInformation GetShortcutTarget(string shortcutPath)
		{
			StringBuilder productCodeBuilder = new StringBuilder(GuidBufferSize);
			StringBuilder featureIdBuilder = new StringBuilder(GuidBufferSize);
			StringBuilder componentCodeBuilder = new StringBuilder(GuidBufferSize);
			Check(NativeMethods.MsiGetShortcutTarget(shortcutPath, productCodeBuilder, featureIdBuilder, componentCodeBuilder));
			// Product and component codes are cut to GUID length, while the feature id is read
			// whole; no path is known, and the state is given as Unknown.
			return new ComponentInformation(productCodeBuilder.ToString(0, GuidLength), featureIdBuilder.ToString(), componentCodeBuilder.ToString(0, GuidLength), null, InstallState.Unknown);
		}

		public static UserInformation GetUserInfo(string productCode)
		{
			int nameLength = DefaultBufferSize;
			StringBuilder nameBuilder = new StringBuilder(nameLength);
			int companyLength = DefaultBufferSize;
			StringBuilder companyBuilder = new StringBuilder(companyLength);
			int productIdLength = DefaultBufferSize;
			StringBuilder productIdBuilder = new StringBuilder(productIdLength);
			Error error = NativeMethods.MsiGetUserInfo(productCode, nameBuilder, ref nameLength, companyBuilder, ref companyLength, productIdBuilder, ref productIdLength);
			// On MoreData all three buffers grow to their reported lengths plus one, including any
			// that already fit, and a single second call refills them all.
			if (Error.MoreData == error)
			{
				nameBuilder.EnsureCapacity(++nameLength);
				companyBuilder.EnsureCapacity(++companyLength);
				productIdBuilder.EnsureCapacity(++productIdLength);
				error = NativeMethods.MsiGetUserInfo(productCode, nameBuilder, ref nameLength, companyBuilder, ref companyLength, productIdBuilder, ref productIdLength);
			}
			Check(error);
			return new UserInformation(nameBuilder.ToString(0, nameLength), companyBuilder.ToString(0, companyLength), productIdBuilder.ToString(0, productIdLength));
		}

		public static void InstallMissingComponent(string productCode, string component, InstallState installState)
		{
			Check(NativeMethods.MsiInstallMissingComponent(productCode, component, installState));
		}

		public static void InstallMissingFile(string productCode, string file)
		{
			Check(NativeMethods.MsiInstallMissingFile(productCode, file));
		}

		public static void InstallProduct(string packagePath, string commandLine)
		{
			Check(NativeMethods.MsiInstallProduct(packagePath, commandLine));
		}

		[MsiVersion("1.1")]
		public static bool IsProductElevated(string productCode)
		{
			bool elevated;
			Check(NativeMethods.MsiIsProductElevated(productCode, out elevated));
			return elevated;
		}

		public static ComponentInformation LocateComponent(string componentId)
		{
			int pathLength = DefaultBufferSize;
			StringBuilder pathBuilder = new StringBuilder(pathLength);
			// Unlike GetComponentPath, the retry here depends on a MoreData state, and the path is
			// returned for every state other than InvalidArg.
			InstallState state = NativeMethods.MsiLocateComponent(componentId, pathBuilder, ref pathLength);
			if (InstallState.MoreData == state)
			{
				pathBuilder.EnsureCapacity(++pathLength);
				state = NativeMethods.MsiLocateComponent(componentId, pathBuilder, ref pathLength);
			}
			if (InstallState.InvalidArg == state)
				Check(Error.InvalidParameter);
			return new ComponentInformation(null, null, componentId, pathBuilder.ToString(0, pathLength), state);
		}

		[MsiVersion("3.1")]
		public static void NotifySidChange(string oldSid, string newSid)
		{
			Check(NativeMethods.MsiNotifySidChange(oldSid, newSid));
		}

		public static Database OpenDatabase(string databasePath, PersistMode mode)
		{
			uint database;
			Check(NativeMethods.MsiOpenDatabase(databasePath, (IntPtr)(int)mode, out database));
			return new Database(database);
		}

		public static Database OpenDatabase(string databasePath, string persistPath)
		{
			uint database;
			Check(NativeMethods.MsiOpenDatabase(databasePath, persistPath, out database));
			return new Database(database);
		}

		public static Install OpenPackage(string packagePath)
		{
			uint install;
			Check(NativeMethods.MsiOpenPackage(packagePath, out install));
			return new Install(install);
		}

		public static Install OpenPackage(Database database)
		{
			if (database == null)
				throw new ArgumentNullException("database");
			uint install;
			// An open database is passed as a path of the form "#handle", so a database with
			// handle 42 is opened as "#42".
			string path = string.Format("#{0}", database.Handle);
			Check(NativeMethods.MsiOpenPackage(path, out install));
			return new Install(install);
		}

		[MsiVersion("1.5")]
		public static Install OpenPackageEx(string packagePath, OpenPackageOption options)
		{
			uint install;
			Check(NativeMethods.MsiOpenPackageEx(packagePath, options, out install));
			return new Install(install);
		}
		
		public static Install OpenProduct(string productCode)
		{
			uint install;
			Check(NativeMethods.MsiOpenProduct(productCode, out install));
			return new Install(install);
		}

		public static void ProcessAdvertiseScript(string scriptFile, string iconFolder, RegistryKey regData, bool createShortcuts, bool removeItems)
		{
			Check(NativeMethods.MsiProcessAdvertiseScript(scriptFile, iconFolder, regData, createShortcuts, removeItems));
		}

		[MsiVersion("1.5")]
		public static string ProvideAssembly(string assemblyName, string appContext, ReinstallMode installMode, AssemblyInfo assemblyInfo)
		{
			int pathLength = DefaultBufferSize;
			StringBuilder pathBuilder = new StringBuilder(pathLength);
			Error error = NativeMethods.MsiProvideAssembly(assemblyName, appContext, installMode, assemblyInfo, pathBuilder, ref pathLength);
			if (Error.MoreData == error)
			{
				pathBuilder.EnsureCapacity(++pathLength);
				error = NativeMethods.MsiProvideAssembly(assemblyName, appContext, installMode, assemblyInfo, pathBuilder, ref pathLength);
			}
			Check(error);
			return pathBuilder.ToString(0, pathLength);
		}

		public static string ProvideComponent(string productCode, string feature, string componentCode, ReinstallMode installMode)
		{
			int pathLength = DefaultBufferSize;
			StringBuilder pathBuilder = new StringBuilder(pathLength);
			Error error = NativeMethods.MsiProvideComponent(productCode, feature, componentCode, installMode, pathBuilder, ref pathLength);
			if (Error.MoreData == error)
			{
				pathBuilder.EnsureCapacity(++pathLength);
				error = NativeMethods.MsiProvideComponent(productCode, feature, componentCode, installMode, pathBuilder, ref pathLength);
			}
			Check(error);
			return pathBuilder.ToString(0, pathLength);
		}

		public static string ProvideQualifiedComponent(string componentId, string qualifier, ReinstallMode installMode)
		{
			int pathLength = DefaultBufferSize;
			StringBuilder pathBuilder = new StringBuilder(pathLength);
			Error error = NativeMethods.MsiProvideQualifiedComponent(componentId, qualifier, installMode, pathBuilder, ref pathLength);
			if (Error.MoreData == error)
			{
				pathBuilder.EnsureCapacity(++pathLength);
				error = NativeMethods.MsiProvideQualifiedComponent(componentId, qualifier, installMode, pathBuilder, ref pathLength);
			}
			Check(error);
			return pathBuilder.ToString(0, pathLength);
		}

		public static string ProvideQualifiedComponentEx(string componentId, string qualifier, string productCode, ReinstallMode installMode)
		{
			int pathLength = DefaultBufferSize;
			StringBuilder pathBuilder = new StringBuilder(pathLength);
			// Two zero arguments are passed for parameters this wrapper does not expose.
			Error error = NativeMethods.MsiProvideQualifiedComponentEx(componentId, qualifier, installMode, productCode, 0, 0, pathBuilder, ref pathLength);
			if (Error.MoreData == error)
			{
				pathBuilder.EnsureCapacity(++pathLength);
				error = NativeMethods.MsiProvideQualifiedComponentEx(componentId, qualifier, installMode, productCode, 0, 0, pathBuilder, ref pathLength);
			}
			Check(error);
			return pathBuilder.ToString(0, pathLength);
		}

		[MsiVersion("3.0")]
		public static InstallState QueryComponentState(string productCode, string userSid, InstallContext context, string componentCode)
		{
			InstallState state;
			Check(NativeMethods.MsiQueryComponentState(productCode, userSid, context, componentCode, out state));
			return state;
		}

		public static InstallState QueryFeatureState(string productCode, string feature)
		{
			InstallState state = NativeMethods.MsiQueryFeatureState(productCode, feature);
			// This native call returns a state, not an error, so InvalidArg is turned into an
			// InvalidParameter exception by hand.
			if (InstallState.InvalidArg == state)
				Check(Error.InvalidParameter);
			return state;
		}

		[MsiVersion("3.0")]
		public static InstallState QueryFeatureStateEx(string productCode, string userSid, InstallContext context, string feature)
		{
			InstallState state;
			Check(NativeMethods.MsiQueryFeatureStateEx(productCode, userSid, context, feature, out state));
			return state;
		}

		public static InstallState QueryProductState(string productCode)
		{
			InstallState state = NativeMethods.MsiQueryProductState(productCode);
			if (InstallState.InvalidArg == state)
				Check(Error.InvalidParameter);
			return state;
		}

		public static void ReinstallFeature(string productCode, string feature, ReinstallMode reinstallMode)
		{
			Check(NativeMethods.MsiReinstallFeature(productCode, feature, reinstallMode));
		}

		public static void ReinstallProduct(string productCode, ReinstallMode reinstallMode)
		{
			Check(NativeMethods.MsiReinstallProduct(productCode, reinstallMode));
		}

		[MsiVersion("3.0")]
		public static void RemovePatches(string[] patches, string productCode, InstallType installType, string propertyList)
		{
			// Patches are joined with semicolons; the property list is passed as given.
			Check(NativeMethods.MsiRemovePatches(string.Join(";", patches), productCode, installType, propertyList));
		}

		public static ExternalUIHandler ExternalUI
		{
			get
			{
				return CurrentExternalUI;
			}

			set
			{
				// Starts as Success so that, if the older entry point is used, Check below passes.
				Error error = Error.Success;
				// A null handler clears the UI with a mode of zero; any other handler gets the
				// fixed combined message mask.
				InstallLogMode mode = (InstallLogMode)((value == null) ? 0 : 234913791);

				try
				{
					NativeMethods.InstallUIHandlerRecord previousHandler;
					// The record-based entry point is tried first; the handler before this one is
					// returned through previousHandler but not used.
					error = NativeMethods.MsiSetExternalUIRecord(value == null ? null : value.RecordDelegate, mode, IntPtr.Zero, out previousHandler);
				}
				catch (EntryPointNotFoundException)
				{
					// If the record entry point is not exported, the string-based one is used
					// instead, and its result is not checked.
					NativeMethods.MsiSetExternalUI(value == null ? null : value.MessageDelegate, mode, IntPtr.Zero);
				}

				// Check runs before the static field changes, so a failed install leaves
				// CurrentExternalUI as it was.
				Check(error);
				// The new handler keeps a link to the one it replaces; setting null drops the
				// current handler without linking.
				if (value != null)
					value.Previous = CurrentExternalUI;
				CurrentExternalUI = value;
			}
		}

		public static InstallUiLevel SetInternalUI(InstallUiLevel uiLevel, ref IntPtr windowHandle)
		{
			// Returns the previous UI level from the native call, and windowHandle is passed by
			// ref so the native side can return the prior window.
			return NativeMethods.MsiSetInternalUI(uiLevel, ref windowHandle);
		}

		public static InstallState UseFeature(string productCode, string feature)
		{
			InstallState state = NativeMethods.MsiUseFeature(productCode, feature);
			if (InstallState.InvalidArg == state)
				Check(Error.InvalidParameter);
			return state;
		}

		public static InstallState UseFeatureEx(string productCode, string feature, ReinstallMode installMode)
		{
			// The last argument is passed as zero; as with UseFeature, only InvalidArg becomes an
			// exception.
			InstallState state = NativeMethods.MsiUseFeatureEx(productCode, feature, installMode, 0);
			if (InstallState.InvalidArg == state)
				Check(Error.InvalidParameter);
			return state;
		}

		public static void VerifyPackage(string packagePath)
		{
			Check(NativeMethods.MsiVerifyPackage(packagePath));
		}

		/// <summary>
		/// Every wrapper in this class turns failure into an MsiException through this check.
		/// </summary>
		internal static void Check(Error error)
		{
			if (error != Error.Success)
				throw new MsiException(error);
		}

		/// <summary>
		/// Adds the last error record and a caller-supplied message to the exception; the record is
		/// fetched only when the code is not Success.
		/// </summary>
		internal static void Check(Error error, string supplementalMessage)
		{
			if (error != Error.Success)
				throw new MsiException(error, LastErrorRecord, supplementalMessage);
		}

	}

}
#pragma warning restore 1591

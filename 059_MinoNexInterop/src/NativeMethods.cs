using System;
using System.Runtime.InteropServices;
using System.Text;
using System.Runtime.InteropServices.ComTypes;
using Microsoft.Win32;

namespace MinoNex.Interop
{
	public static partial class Msi
	{
		/// <summary>
		/// The Windows Installer functions (msi.dll) the wrappers call, in the forms they call them.
		/// </summary>
		internal static partial class NativeMethods
		{
			private const string MsiDll = "msi.dll";

			[DllImport(MsiDll, CharSet = CharSet.Unicode)]
			internal static extern Error MsiAdvertiseProduct(string packagePath, string scriptFilePath, string transforms, short language);
			[DllImport(MsiDll, CharSet = CharSet.Unicode)]
			internal static extern Error MsiAdvertiseProduct(string packagePath, IntPtr advertiseFlags, string transforms, short language);
			[DllImport(MsiDll, CharSet = CharSet.Unicode)]
			internal static extern Error MsiAdvertiseProductEx(string packagePath, string scriptFilePath, string transforms, short language, AdvertisePlatform platform, AdvertiseOption options);
			[DllImport(MsiDll, CharSet = CharSet.Unicode)]
			internal static extern Error MsiAdvertiseProductEx(string packagePath, IntPtr advertiseFlags, string transforms, short language, AdvertisePlatform platform, AdvertiseOption options);
			[DllImport(MsiDll, CharSet = CharSet.Unicode)]
			internal static extern Error MsiAdvertiseScript(string scriptFilePath, AdvertiseScriptOption flags, RegistryKey regData, bool removeItems);
			[DllImport(MsiDll, CharSet = CharSet.Unicode)]
			internal static extern Error MsiApplyPatch(string patchPackage, string installPackage, InstallType installType, string commandLine);
			[DllImport(MsiDll, CharSet = CharSet.Unicode)]
			internal static extern Error MsiApplyMultiplePatches(string arg0, string productCode, string arg2);
			[DllImport(MsiDll, CharSet = CharSet.Unicode)]
			internal static extern Error MsiCollectUserInfo(string product);
			[DllImport(MsiDll, CharSet = CharSet.Unicode)]
			internal static extern Error MsiConfigureFeature(string product, string feature, InstallState installState);
			[DllImport(MsiDll, CharSet = CharSet.Unicode)]
			internal static extern Error MsiConfigureProduct(string product, InstallLevel installLevel, InstallState installState);
			[DllImport(MsiDll, CharSet = CharSet.Unicode)]
			internal static extern Error MsiConfigureProductEx(string product, InstallLevel installLevel, InstallState installState, string commandLine);
			[DllImport(MsiDll, CharSet = CharSet.Unicode)]
			internal static extern Error MsiDetermineApplicablePatches(string productPackagePath, int arg1, PatchSequenceInfo[] patchInfo);
			[DllImport(MsiDll, CharSet = CharSet.Unicode)]
			internal static extern Error MsiDeterminePatchSequence(string productCode, string userSid, InstallContext context, int arg3, ref PatchSequenceInfo[] patchInfo);
			[DllImport(MsiDll, CharSet = CharSet.Unicode)]
			internal static extern Error MsiEnableLog(InstallLogMode logMode, string logFile, LogAttribute logAttributes);
			[DllImport(MsiDll, CharSet = CharSet.Unicode)]
			internal static extern Error MsiExtractPatchXMLData(string patchPath, int arg1, StringBuilder buffer, ref int dataLength);
			[DllImport(MsiDll, CharSet = CharSet.Unicode)]
			internal static extern InstallState MsiGetComponentPath(string productCode, string componentCode, StringBuilder pathBuilder, ref int pathLength);
			[DllImport(MsiDll, CharSet = CharSet.Unicode)]
			internal static extern Error MsiGetFeatureUsage(string productCode, string feature, out int uses, out short rawDate);
			[DllImport(MsiDll, CharSet = CharSet.Unicode)]
			internal static extern Error MsiFormatRecord(uint handle, uint recordHandle, StringBuilder valueBuilder, ref int bufferLength);
			[DllImport(MsiDll, CharSet = CharSet.Unicode)]
			internal static extern Error MsiGetFileHash(string filePath, int arg1, out FileHashInfo info);
			[DllImport(MsiDll, CharSet = CharSet.Unicode)]
			internal static extern Error MsiGetFileSignatureInformation(string filePath, SignatureOption flags, out IntPtr contextPointer, IntPtr passedHash, ref int passedHashLength);
			[DllImport(MsiDll, CharSet = CharSet.Unicode)]
			internal static extern Error MsiGetFileVersion(string filePath, StringBuilder versionBuilder, ref int versionLength, StringBuilder languageBuilder, ref int languageLength);
			[DllImport(MsiDll, CharSet = CharSet.Unicode)]
			internal static extern Error MsiGetPatchFileList(string productCode, string arg1, out int fileCount, out IntPtr hList);
			[DllImport(MsiDll, CharSet = CharSet.Unicode)]
			internal static extern uint MsiGetLastErrorRecord();
			[DllImport(MsiDll, CharSet = CharSet.Unicode)]
			internal static extern Error MsiGetPatchInfo(string patchCode, string installProperty, StringBuilder valueBuilder, ref int valueLength);
			[DllImport(MsiDll, CharSet = CharSet.Unicode)]
			internal static extern Error MsiGetPatchInfoEx(string patchCode, string productCode, string userSid, InstallContext context, string installProperty, StringBuilder valueBuilder, ref int valueLength);
			[DllImport(MsiDll, CharSet = CharSet.Unicode)]
			internal static extern Error MsiGetProductCode(string componentCode, StringBuilder productName);
			[DllImport(MsiDll, CharSet = CharSet.Unicode)]
			internal static extern Error MsiGetProductInfo(string productCode, string installProperty, StringBuilder valueBuilder, ref int valueLength);
			[DllImport(MsiDll, CharSet = CharSet.Unicode)]
			internal static extern Error MsiGetProductInfoEx(string productCode, string userSid, InstallContext context, string installProperty, StringBuilder valueBuilder, ref int valueLength);
			[DllImport(MsiDll, CharSet = CharSet.Unicode)]
			internal static extern Error MsiGetProductInfoFromScript(string scriptFile, StringBuilder builder, out short assignmentType, out int languageId, StringBuilder productNameBuilder, ref int productNameLength, StringBuilder packageNameBuilder, ref int packageNameLength);
			[DllImport(MsiDll, CharSet = CharSet.Unicode)]
			internal static extern Error MsiGetShortcutTarget(string shortcutPath, StringBuilder productCodeBuilder, StringBuilder featureIdBuilder, StringBuilder componentCodeBuilder);
			[DllImport(MsiDll, CharSet = CharSet.Unicode)]
			internal static extern Error MsiGetUserInfo(string productCode, StringBuilder nameBuilder, ref int nameLength, StringBuilder companyBuilder, ref int companyLength, StringBuilder productIdBuilder, ref int productIdLength);
			[DllImport(MsiDll, CharSet = CharSet.Unicode)]
			internal static extern Error MsiInstallMissingComponent(string productCode, string component, InstallState installState);
			[DllImport(MsiDll, CharSet = CharSet.Unicode)]
			internal static extern Error MsiInstallMissingFile(string productCode, string file);
			[DllImport(MsiDll, CharSet = CharSet.Unicode)]
			internal static extern Error MsiInstallProduct(string packagePath, string commandLine);
			[DllImport(MsiDll, CharSet = CharSet.Unicode)]
			internal static extern Error MsiIsProductElevated(string productCode, out bool elevated);
			[DllImport(MsiDll, CharSet = CharSet.Unicode)]
			internal static extern InstallState MsiLocateComponent(string componentId, StringBuilder pathBuilder, ref int pathLength);
			[DllImport(MsiDll, CharSet = CharSet.Unicode)]
			internal static extern Error MsiNotifySidChange(string oldSid, string newSid);
			[DllImport(MsiDll, CharSet = CharSet.Unicode)]
			internal static extern Error MsiOpenDatabase(string databasePath, IntPtr persistMode, out uint database);
			[DllImport(MsiDll, CharSet = CharSet.Unicode)]
			internal static extern Error MsiOpenDatabase(string databasePath, string persistPath, out uint database);
			[DllImport(MsiDll, CharSet = CharSet.Unicode)]
			internal static extern Error MsiOpenPackage(string packagePath, out uint install);
			[DllImport(MsiDll, CharSet = CharSet.Unicode)]
			internal static extern Error MsiOpenPackageEx(string packagePath, OpenPackageOption options, out uint install);
			[DllImport(MsiDll, CharSet = CharSet.Unicode)]
			internal static extern Error MsiOpenProduct(string productCode, out uint install);
			[DllImport(MsiDll, CharSet = CharSet.Unicode)]
			internal static extern Error MsiProcessAdvertiseScript(string scriptFile, string iconFolder, RegistryKey regData, bool createShortcuts, bool removeItems);
			[DllImport(MsiDll, CharSet = CharSet.Unicode)]
			internal static extern Error MsiProvideAssembly(string assemblyName, string appContext, ReinstallMode installMode, AssemblyInfo assemblyInfo, StringBuilder pathBuilder, ref int pathLength);
			[DllImport(MsiDll, CharSet = CharSet.Unicode)]
			internal static extern Error MsiProvideComponent(string productCode, string feature, string componentCode, ReinstallMode installMode, StringBuilder pathBuilder, ref int pathLength);
			[DllImport(MsiDll, CharSet = CharSet.Unicode)]
			internal static extern Error MsiProvideQualifiedComponent(string componentId, string qualifier, ReinstallMode installMode, StringBuilder pathBuilder, ref int pathLength);
			[DllImport(MsiDll, CharSet = CharSet.Unicode)]
			internal static extern Error MsiProvideQualifiedComponentEx(string componentId, string qualifier, ReinstallMode installMode, string productCode, int arg4, int arg5, StringBuilder pathBuilder, ref int pathLength);
			[DllImport(MsiDll, CharSet = CharSet.Unicode)]
			internal static extern Error MsiQueryComponentState(string productCode, string userSid, InstallContext context, string componentCode, out InstallState state);
			[DllImport(MsiDll, CharSet = CharSet.Unicode)]
			internal static extern InstallState MsiQueryFeatureState(string productCode, string feature);
			[DllImport(MsiDll, CharSet = CharSet.Unicode)]
			internal static extern Error MsiQueryFeatureStateEx(string productCode, string userSid, InstallContext context, string feature, out InstallState state);
			[DllImport(MsiDll, CharSet = CharSet.Unicode)]
			internal static extern InstallState MsiQueryProductState(string productCode);
			[DllImport(MsiDll, CharSet = CharSet.Unicode)]
			internal static extern Error MsiReinstallFeature(string productCode, string feature, ReinstallMode reinstallMode);
			[DllImport(MsiDll, CharSet = CharSet.Unicode)]
			internal static extern Error MsiReinstallProduct(string productCode, ReinstallMode reinstallMode);
			[DllImport(MsiDll, CharSet = CharSet.Unicode)]
			internal static extern Error MsiRemovePatches(string arg0, string productCode, InstallType installType, string propertyList);
			[DllImport(MsiDll, CharSet = CharSet.Unicode)]
			internal static extern Error MsiSetExternalUIRecord(InstallUIHandlerRecord arg0, InstallLogMode mode, IntPtr arg2, out NativeMethods.InstallUIHandlerRecord previousHandler);
			[DllImport(MsiDll, CharSet = CharSet.Unicode)]
			internal static extern Error MsiSetExternalUI(InstallUIHandler arg0, InstallLogMode mode, IntPtr arg2);
			[DllImport(MsiDll, CharSet = CharSet.Unicode)]
			internal static extern InstallUiLevel MsiSetInternalUI(InstallUiLevel uiLevel, ref IntPtr windowHandle);
			[DllImport(MsiDll, CharSet = CharSet.Unicode)]
			internal static extern InstallState MsiUseFeature(string productCode, string feature);
			[DllImport(MsiDll, CharSet = CharSet.Unicode)]
			internal static extern InstallState MsiUseFeatureEx(string productCode, string feature, ReinstallMode installMode, int arg3);
			[DllImport(MsiDll, CharSet = CharSet.Unicode)]
			internal static extern Error MsiVerifyPackage(string packagePath);
			[DllImport(MsiDll, CharSet = CharSet.Unicode)]
			internal static extern Error MsiSummaryInfoGetProperty(uint handle, SummaryInfoProperty property, out SummaryInfoDataType type, out int value, out FILETIME filetime, StringBuilder stringValue, ref int bufferSize);
			[DllImport(MsiDll, CharSet = CharSet.Unicode)]
			internal static extern Error MsiSummaryInfoGetPropertyCount(uint handle, out int count);
			[DllImport(MsiDll, CharSet = CharSet.Unicode)]
			internal static extern Error MsiGetSummaryInformation(uint databaseHandle, string databasePath, int updateCount, out uint handle);
			[DllImport(MsiDll, CharSet = CharSet.Unicode)]
			internal static extern Error MsiSummaryInfoSetProperty(uint handle, SummaryInfoProperty property, SummaryInfoDataType dataType, int value, ref FILETIME filetime, string arg5);
			[DllImport(MsiDll, CharSet = CharSet.Unicode)]
			internal static extern Error MsiSummaryInfoPersist(uint handle);
			[DllImport(MsiDll, CharSet = CharSet.Unicode)]
			internal static extern Error MsiSourceListEnumMediaDisks(string code, string userSid, InstallContext context, SourceListOption options, int index, out int id, StringBuilder volume, ref int volumeName, StringBuilder prompt, ref int diskPrompt);
			[DllImport(MsiDll, CharSet = CharSet.Unicode)]
			internal static extern Error MsiDoAction(uint handle, string action);
			[DllImport(MsiDll, CharSet = CharSet.Unicode)]
			internal static extern Error MsiEnumComponentCosts(uint handle, string component, int index, InstallState state, StringBuilder driveBuf2, ref int driveBuf, out int cost, out int temp);
			[DllImport(MsiDll, CharSet = CharSet.Unicode)]
			internal static extern Condition MsiEvaluateCondition(uint handle, string condition);
			[DllImport(MsiDll, CharSet = CharSet.Unicode)]
			internal static extern uint MsiGetActiveDatabase(uint handle);
			[DllImport(MsiDll, CharSet = CharSet.Unicode)]
			internal static extern Error MsiGetComponentState(uint handle, string component, out InstallState currState, out InstallState actionState);
			[DllImport(MsiDll, CharSet = CharSet.Unicode)]
			internal static extern Error MsiGetFeatureCost(uint handle, string feature, CostTree costTree, InstallState state, out int cost);
			[DllImport(MsiDll, CharSet = CharSet.Unicode)]
			internal static extern Error MsiGetFeatureInfo(uint handle, string feature, out FeatureAttribute attributes, StringBuilder titleBuf2, ref int titleBuf, StringBuilder helpBuf2, ref int helpBuf);
			[DllImport(MsiDll, CharSet = CharSet.Unicode)]
			internal static extern Error MsiGetFeatureState(uint handle, string feature, out InstallState currState, out InstallState actionState);
			[DllImport(MsiDll, CharSet = CharSet.Unicode)]
			internal static extern Error MsiGetFeatureValidStates(uint handle, string feature, out InstallStateMask installStates);
			[DllImport(MsiDll, CharSet = CharSet.Unicode)]
			internal static extern short MsiGetLanguage(uint handle);
			[DllImport(MsiDll, CharSet = CharSet.Unicode)]
			internal static extern bool MsiGetMode(uint handle, RunMode mode);
			[DllImport(MsiDll, CharSet = CharSet.Unicode)]
			internal static extern Error MsiGetProductProperty(uint handle, string property, StringBuilder value, ref int buffer);
			[DllImport(MsiDll, CharSet = CharSet.Unicode)]
			internal static extern Error MsiGetProperty(uint handle, string property, StringBuilder buf, ref int buffer);
			[DllImport(MsiDll, CharSet = CharSet.Unicode)]
			internal static extern Error MsiGetSourcePath(uint handle, string directory, StringBuilder path, ref int buffer);
			[DllImport(MsiDll, CharSet = CharSet.Unicode)]
			internal static extern Error MsiGetTargetPath(uint handle, string directory, StringBuilder path, ref int buffer);
			[DllImport(MsiDll, CharSet = CharSet.Unicode)]
			internal static extern Id MsiProcessMessage(uint handle, InstallMessage messageType, uint recordHandle);
			[DllImport(MsiDll, CharSet = CharSet.Unicode)]
			internal static extern Error MsiSequence(uint handle, string table, SequenceMode arg2);
			[DllImport(MsiDll, CharSet = CharSet.Unicode)]
			internal static extern Error MsiSetComponentState(uint handle, string component, InstallState state);
			[DllImport(MsiDll, CharSet = CharSet.Unicode)]
			internal static extern Error MsiSetFeatureAttributes(uint handle, string feature, FeatureAttribute attributes);
			[DllImport(MsiDll, CharSet = CharSet.Unicode)]
			internal static extern Error MsiSetFeatureState(uint handle, string feature, InstallState state);
			[DllImport(MsiDll, CharSet = CharSet.Unicode)]
			internal static extern Error MsiSetInstallLevel(uint handle, int installLevel);
			[DllImport(MsiDll, CharSet = CharSet.Unicode)]
			internal static extern Error MsiSetMode(uint handle, RunMode runMode, bool state);
			[DllImport(MsiDll, CharSet = CharSet.Unicode)]
			internal static extern Error MsiSetProperty(uint handle, string property, string value);
			[DllImport(MsiDll, CharSet = CharSet.Unicode)]
			internal static extern Error MsiSetTargetPath(uint handle, string directory, string path);
			[DllImport(MsiDll, CharSet = CharSet.Unicode)]
			internal static extern Error MsiVerifyDiskSpace(uint handle);
			[DllImport(MsiDll, CharSet = CharSet.Unicode)]
			internal static extern Error MsiDatabaseApplyTransform(uint handle, string transformFile, TransformError suppressErrors);
			[DllImport(MsiDll, CharSet = CharSet.Unicode)]
			internal static extern Error MsiDatabaseCommit(uint handle);
			[DllImport(MsiDll, CharSet = CharSet.Unicode)]
			internal static extern Error MsiCreateTransformSummaryInfo(uint handle, uint referenceDatabaseHandle, string transformFile, TransformError suppressErrors, TransformValidation validation);
			[DllImport(MsiDll, CharSet = CharSet.Unicode)]
			internal static extern Error MsiDatabaseExport(uint handle, string tableName, string folderPath, string fileName);
			[DllImport(MsiDll, CharSet = CharSet.Unicode)]
			internal static extern Error MsiDatabaseGenerateTransform(uint handle, uint referenceDatabaseHandle, string transformFile, int arg3, int arg4);
			[DllImport(MsiDll, CharSet = CharSet.Unicode)]
			internal static extern Error MsiDatabaseGetPrimaryKeys(uint handle, string tableName, out uint result);
			[DllImport(MsiDll, CharSet = CharSet.Unicode)]
			internal static extern Error MsiDatabaseImport(uint handle, string folderPath, string fileName);
			[DllImport(MsiDll, CharSet = CharSet.Unicode)]
			internal static extern Condition MsiDatabaseIsTablePersistent(uint handle, string tableName);
			[DllImport(MsiDll, CharSet = CharSet.Unicode)]
			internal static extern Error MsiDatabaseMerge(uint handle, uint mergeDatabaseHandle, string errorTable);
			[DllImport(MsiDll, CharSet = CharSet.Unicode)]
			internal static extern Error MsiDatabaseOpenView(uint handle, string query, out uint result);
			[DllImport(MsiDll, CharSet = CharSet.Unicode)]
			internal static extern Error MsiEnableUIPreview(uint handle, out uint result);
			[DllImport(MsiDll, CharSet = CharSet.Unicode)]
			internal static extern DBState MsiGetDatabaseState(uint handle);
			[DllImport(MsiDll, CharSet = CharSet.Unicode)]
			internal static extern Error MsiCloseHandle(uint handle);
			[DllImport(MsiDll, CharSet = CharSet.Unicode)]
			internal static extern Error MsiEnumPatchesEx(string productCode, string userSid, Msi.InstallContext context, Msi.PatchState filter, int dwIndex, StringBuilder targetProductBuf, StringBuilder upgradeProductBuf, out InstallContext itt, StringBuilder userSidBuf, ref int bufLen);
			[DllImport(MsiDll, CharSet = CharSet.Unicode)]
			internal static extern Error MsiEnumProducts(int i, StringBuilder buf);
			[DllImport(MsiDll, CharSet = CharSet.Unicode)]
			internal static extern Error MsiEnumProductsEx(string productCode, string userSid, InstallContext context, int i, StringBuilder prodCode, out InstallContext contextBuf, StringBuilder userSidBuf, ref int bufLen);
			[DllImport(MsiDll, CharSet = CharSet.Unicode)]
			internal static extern Error MsiEnumRelatedProducts(string upgradeCode, int arg1, int index, StringBuilder buf);
			[DllImport(MsiDll, CharSet = CharSet.Unicode)]
			internal static extern Error MsiViewExecute(uint handle, uint recordHandle);
			[DllImport(MsiDll, CharSet = CharSet.Unicode)]
			internal static extern Error MsiViewFetch(uint handle, out uint record);
			[DllImport(MsiDll, CharSet = CharSet.Unicode)]
			internal static extern Error MsiViewGetColumnInfo(uint handle, ColumnInfo info, out uint arg2);
			[DllImport(MsiDll, CharSet = CharSet.Unicode)]
			internal static extern Error MsiViewModify(uint handle, ModifyMode modifyMode, uint recordHandle);
			[DllImport(MsiDll, CharSet = CharSet.Unicode)]
			internal static extern Error MsiViewClose(uint handle);
			[DllImport(MsiDll, CharSet = CharSet.Unicode)]
			internal static extern uint MsiCreateRecord(int fieldCount);
			[DllImport(MsiDll, CharSet = CharSet.Unicode)]
			internal static extern int MsiRecordGetFieldCount(uint handle);
			[DllImport(MsiDll, CharSet = CharSet.Unicode)]
			internal static extern Error MsiRecordClearData(uint handle);
			[DllImport(MsiDll, CharSet = CharSet.Unicode)]
			internal static extern int MsiRecordDataSize(uint handle, int field);
			[DllImport(MsiDll, CharSet = CharSet.Unicode)]
			internal static extern int MsiRecordGetInteger(uint handle, int field);
			[DllImport(MsiDll, CharSet = CharSet.Unicode)]
			internal static extern Error MsiRecordGetString(uint handle, int field, StringBuilder value, ref int length);
			[DllImport(MsiDll, CharSet = CharSet.Unicode)]
			internal static extern bool MsiRecordIsNull(uint handle, int field);
			[DllImport(MsiDll, CharSet = CharSet.Unicode)]
			internal static extern Error MsiRecordReadStream(uint handle, int field, byte[] buffer, ref int length);
			[DllImport(MsiDll, CharSet = CharSet.Unicode)]
			internal static extern Error MsiRecordSetInteger(uint handle, int field, int value);
			[DllImport(MsiDll, CharSet = CharSet.Unicode)]
			internal static extern Error MsiRecordSetStream(uint handle, int field, string filePath);
			[DllImport(MsiDll, CharSet = CharSet.Unicode)]
			internal static extern Error MsiRecordSetString(uint handle, int field, string value);
			[DllImport(MsiDll, CharSet = CharSet.Unicode)]
			internal static extern Error MsiEnumClients(string componentCode, int i, StringBuilder productCode);
			[DllImport(MsiDll, CharSet = CharSet.Unicode)]
			internal static extern Error MsiEnumComponentQualifiers(string componentCode, int index, StringBuilder qualifier, ref int qualifierBufferSize, StringBuilder applicationData, ref int applicationDataBufferSize);
			[DllImport(MsiDll, CharSet = CharSet.Unicode)]
			internal static extern Error MsiEnumComponents(int index, StringBuilder componentCode);
			[DllImport(MsiDll, CharSet = CharSet.Unicode)]
			internal static extern Error MsiEnumFeatures(string productCode, int index, StringBuilder featureCode, StringBuilder parentCode);
			[DllImport(MsiDll, CharSet = CharSet.Unicode)]
			internal static extern Error MsiEnumPatches(string productCode, int index, StringBuilder patchCode, StringBuilder transforms, ref int transformsCount);
		}
	}
}

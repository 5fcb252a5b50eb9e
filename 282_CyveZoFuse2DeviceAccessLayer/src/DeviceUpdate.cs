/*
 * Finds, validates and writes firmware update packages to one or both connected hearing
 * instruments, and reads the firmware version a device reports. UpdateFirmware checks the
 * connected sides, resolves each side's product through ConfigMan from the detected device
 * information, loads and validates the package file at the product's update path, and passes the
 * firmware data to FittingSession.WriteImage on a worker thread. Version lookups take one of two
 * routes: devices whose fitting network node is in Normal mode take the version from their device
 * name, and all others read a "FirmwareRevision" blackboard property, first refreshing it with a
 * device command when a channel exists. SetDeviceFirmwareVersionAsync stores the resulting
 * versions in the device session. All device, session and configuration state comes from members
 * inherited from DeviceHandler.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using CyveZo.Fuse2.DeviceAccessLayer.Interfaces;
using CyveZo.Fuse3.Configuration.Interfaces;
using CyveZo.Fuse3.DomainSupport;
using CyveZo.Fuse3.DomainSupport.Interfaces;
using CyveZo.Fuse3.Logging;
using CyveZo.Fuse3.Shared.Common;
using CyveZo.Ratatosk;
using CyveZo.Ratatosk.Fitting;
using CyveZo.Ratatosk.Fitting.Workflows;
using CyveZo.Ratatosk.NvramLayout;
using CyveZo.Ratatosk.Product;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.CommonDataFormatAPI.Models;
using CyveZo.XPlatform.Helpers;
using CyveZo.XPlatform.Logging.Interfaces;
using CyveZo.XPlatform.Transform.Parsers;

namespace CyveZo.Fuse2.DeviceAccessLayer
{
	/// <summary>
	/// Every public operation here works on the connection, detection, configuration, fitting
	/// session and device session objects held by the base DeviceHandler, so results depend on what
	/// those objects currently hold.
	/// </summary>
	internal class DeviceUpdate : DeviceHandler, IDeviceUpdate
	{
		/// <summary>
		/// Used only in GetVersion, where it is compared against version.Major (value 35).
		/// </summary>
		private const int _Dooku1BohriumVersionMinor = 35;
		/// <summary>
		/// Used only in GetVersion, where it is compared against version.Minor (value 0).
		/// </summary>
		private const int _Dooku1BohriumVersionMajor = 0;
		/// <summary>
		/// Value handed out by GetFirmwareUpdateFailedSide.
		/// </summary>
		private EarSide _FirmwareUpdateFailedSide;

		internal DeviceUpdate(DeviceManager deviceManager) : base(deviceManager)
		{
		}

		/// <summary>
		/// Returns null when the path is empty, the file does not exist or the package fails
		/// certificate or RFU validation; otherwise only the package's FirmwareData is wrapped.
		/// </summary>
		public async Task<DeviceUpdatePackage> GetDeviceUpdatePackage(string deviceupdateFilePath)
		{
			DeviceUpdatePackage deviceupdatePackage = null;

			FirmwareUpdatePackageData firmwareUpdatePackageData = await GetDeviceUpdatePackageData(deviceupdateFilePath);
			if (firmwareUpdatePackageData != null)
			{
				deviceupdatePackage = new DeviceUpdatePackage(firmwareUpdatePackageData.FirmwareData);
			}
			return deviceupdatePackage;
		}

		public async Task<CommunicationStatusMessage> UpdateFirmware(EarSide side)
		{
			// A single side must be among the connected sides, otherwise no write is attempted.
			if (side.IsMonaural() && !this.DeviceConnect.ConnectedSide.ContainsSide(side)) return CommunicationStatusMessage.NoCommunicationDeviceAttached;
			// A binaural request needs both the right and the left side connected.
			if (side.IsBinaural() && (!this.DeviceConnect.ConnectedSide.ContainsSide(EarSide.Right) || !this.DeviceConnect.ConnectedSide.ContainsSide(EarSide.Left))) return CommunicationStatusMessage.NoCommunicationDeviceAttached;

			CommunicationStatusMessage communicationStatusMessage = CommunicationStatusMessage.Success;
			WriteImagePackageConfiguration writeImagePackageConfigurationRight = null;
			WriteImagePackageConfiguration writeImagePackageConfigurationLeft = null;

			switch (side)
			{
				// Only runs when ConnectedSide is exactly Both; any other value leaves the switch
				// with the initial Success status and nothing written.
				case EarSide.Both:
					if (this.DeviceConnect.ConnectedSide == EarSide.Both)
					{
						// Both packages are fetched before device information is checked, and
						// either one missing fails the whole binaural update.
						DeviceUpdatePackage packageDataRight = await this.GetDeviceUpdatePackage(EarSide.Right);
						DeviceUpdatePackage packageDataLeft = await this.GetDeviceUpdatePackage(EarSide.Left);
						if (packageDataRight == null || packageDataLeft == null)
						{
							communicationStatusMessage = CommunicationStatusMessage.FirmwareUpdateFailed;
							// Leaves the switch so the failure status is returned without writing
							// either side.
							break;
						}
						DeviceInformation rightInfo = this.DeviceDetect.GetDeviceInformation(EarSide.Right) as DeviceInformation;
						DeviceInformation leftInfo = this.DeviceDetect.GetDeviceInformation(EarSide.Left) as DeviceInformation;

						// Both nodes must be in Normal mode; a missing or non-DeviceInformation
						// result for either side fails the update.
						if (rightInfo != null && leftInfo != null && rightInfo.FittingNetworkNode.Mode == FittingNetworkNodeMode.Normal && leftInfo.FittingNetworkNode.Mode == FittingNetworkNodeMode.Normal)
						{
							writeImagePackageConfigurationRight = new WriteImagePackageConfiguration(Side.Right, packageDataRight);
							writeImagePackageConfigurationLeft = new WriteImagePackageConfiguration(Side.Left, packageDataLeft);
							// Both sides go to WriteImage in one call, and the call runs on the
							// thread pool so the blocking write does not hold the caller's thread.
							await Task.Run(() => FittingSession.WriteImage(new[] { writeImagePackageConfigurationRight, writeImagePackageConfigurationLeft })).ConfigureAwait(false);
						}
						else
						{
							CyveZoLogger.Instance.Log("FirmwareUpdate:: Device Information was not defined after connecting:: Updated Failed", Category.Error);
							communicationStatusMessage = CommunicationStatusMessage.FirmwareUpdateFailed;
						}
					}
					break;
				case EarSide.Right:
					// A right-side update is accepted when the right side alone or both sides are
					// connected.
					if (this.DeviceConnect.ConnectedSide == EarSide.Right || this.DeviceConnect.ConnectedSide == EarSide.Both)
					{
						var deviceInformation = this.DeviceDetect.GetDeviceInformation(EarSide.Right) as DeviceInformation;

						// Unlike the binaural branch, the node mode is checked before the package
						// is loaded.
						if (deviceInformation != null && (deviceInformation.FittingNetworkNode.Mode == FittingNetworkNodeMode.Normal))
						{
							var packageData = await GetDeviceUpdatePackage(EarSide.Right);
							if (packageData == null)
							{
								communicationStatusMessage = CommunicationStatusMessage.FirmwareUpdateFailed;
								// Leaves the switch with the failure status before any write.
								break;
							}
							writeImagePackageConfigurationRight = new WriteImagePackageConfiguration(Side.Right, packageData);
							await Task.Run(() => this.FittingSession.WriteImage(new[] { writeImagePackageConfigurationRight })).ConfigureAwait(false);
						}
						else
						{
							CyveZoLogger.Instance.Log("FirmwareUpdate:: Device Information was not defined after connecting:: Updated Failed", Category.Error);
							communicationStatusMessage = CommunicationStatusMessage.FirmwareUpdateFailed;
						}
					}
					else
					{
						CyveZoLogger.Instance.Log("FirmwareUpdate:: Failed connected to be the wrong side. expected: Right or Binaural", Category.Error);
						communicationStatusMessage = CommunicationStatusMessage.FirmwareUpdateFailed;
					}
					break;
				case EarSide.Left:
					// Mirrors the right-side branch for the left side.
					if (this.DeviceConnect.ConnectedSide == EarSide.Left || this.DeviceConnect.ConnectedSide == EarSide.Both)
					{
						var deviceInformation = this.DeviceDetect.GetDeviceInformation(EarSide.Left) as DeviceInformation;

						if (deviceInformation != null && (deviceInformation.FittingNetworkNode.Mode == FittingNetworkNodeMode.Normal))
						{
							var packageData = await GetDeviceUpdatePackage(EarSide.Left);
							if (packageData == null)
							{
								communicationStatusMessage = CommunicationStatusMessage.FirmwareUpdateFailed;
								break;
							}
							writeImagePackageConfigurationLeft = new WriteImagePackageConfiguration(Side.Left, packageData);
							await Task.Run(() => this.FittingSession.WriteImage(new[] { writeImagePackageConfigurationLeft })).ConfigureAwait(false);
						}
						else
						{
							CyveZoLogger.Instance.Log("FirmwareUpdate:: Device Information was not defined after connecting:: Updated Failed", Category.Error);
							communicationStatusMessage = CommunicationStatusMessage.FirmwareUpdateFailed;
						}
					}
					else
					{
						CyveZoLogger.Instance.Log("FirmwareUpdate:: Failed connected to be the wrong side. expected: Left or Binaural", Category.Error);
						communicationStatusMessage = CommunicationStatusMessage.FirmwareUpdateFailed;
					}
					break;
			}
			return communicationStatusMessage;
		}

		/// <summary>
		/// Returns null for Both; otherwise the version comes from the update package for the
		/// side's product, or stays null when no valid package is found.
		/// </summary>
		public async Task<Version> GetJALLERIXDeviceFirmwareVersionFromRFU(EarSide side)
		{
			if (!side.IsMonaural()) return null;
			Version version = null;
			var deviceInformation = this.DeviceDetect.GetDeviceInformation(side);
			if (deviceInformation != null)
			{
				var deviceName = deviceInformation?.DeviceName?.Name;
				var cdiName = GetJALLERIXDeviceCDIName(side);
				// PrivateLabel falls back to 0 when the device information has none.
				var product = this.ConfigMan.GetProduct(deviceName, deviceInformation?.PrivateLabel ?? 0, false);
				// Despite the _Right suffix, this path is for whichever single side was passed.
				string productUpdatePackagePath_Right = await this.ConfigMan.GetProductUpdatePackageAsync(product);

				var firmwareUpdatePackageDataRight = await GetDeviceUpdatePackageData(productUpdatePackagePath_Right);
				if (firmwareUpdatePackageDataRight != null)
				{
					version = this.GetFWVersionFromDeviceUpdatePackageData(firmwareUpdatePackageDataRight);
					// A found package is logged at Warning level, with the CDI name included only
					// for context.
					CyveZoLogger.Instance.Log($"FirmwareUpdate:: FW Update Package for version {version} is available for CDI {cdiName} for {side}", Category.Warning);
				}
				else
				{
					CyveZoLogger.Instance.Log($"FirmwareUpdate:: No package data is available for CDI {cdiName} for {side}", Category.Error);
				}
			}
			return version;
		}

		/// <summary>
		/// Reads the version of the product's latest CDI without touching any package file; null
		/// for Both, unknown devices or products without a CDI.
		/// </summary>
		public Version GetJALLERIXDeviceFirmwareVersionFromCDI(EarSide side)
		{
			if (!side.IsMonaural()) return null;
			Version version = null;
			var deviceInformation = this.DeviceDetect.GetDeviceInformation(side);
			if (deviceInformation != null)
			{
				var deviceName = deviceInformation?.DeviceName?.Name;
				var product = this.ConfigMan.GetProduct(deviceName, deviceInformation?.PrivateLabel ?? 0, false);
				var target = product?.GetLatestCDI();
				version = target?.Version;
			}
			return version;
		}

		/// <summary>
		/// Plain substring test, so any name containing "D1" or "D2" anywhere matches, e.g.
		/// "X.D2.Y" and "AD10" both give true.
		/// </summary>
		internal bool IsDookuDevice(string deviceName)
		{
			bool isDooku = false;
			if (!string.IsNullOrEmpty(deviceName))
			{
				if (deviceName.Contains("D1") || deviceName.Contains("D2"))
				{
					isDooku = true;
				}
			}
			return isDooku;
		}

		/// <summary>
		/// Returns the second dot-separated segment only when there are at least three; "A.P6.B"
		/// gives "P6", "A.P6" gives null, and empty segments are dropped so "A..P6.B" also gives
		/// "P6".
		/// </summary>
		private string GetPlatformString(string fullname = null)
		{
			string computedDeviceOSString = null;
			if (!string.IsNullOrEmpty(fullname))
			{
				string[] splitstr = fullname.Split(new[] { '.' }, StringSplitOptions.RemoveEmptyEntries);
				if (splitstr.Length > 2)
				{
					computedDeviceOSString = splitstr[1];
				}
			}
			return computedDeviceOSString;
		}
		/// <summary>
		/// Maps the platform segment of the device name to the blackboard component name searched
		/// in GetCrypticDeviceFirmwareVersion; an unmatched segment yields null.
		/// </summary>
		private string GetDeviceOSString(IDeviceInformation deviceInformation1)
		{
			string returnString = null;
			switch (GetPlatformString(deviceInformation1?.DeviceName?.Name))
			{
				case "P6":
					returnString = "CyveZo.Ratatosk.Platforms.OperatingSystem.Palpatine6.BtleFittingData";
					break;
				case "D1":
					returnString = "CyveZo.Ratatosk.Platforms.OperatingSystem.Dooku1.BtleFittingData";
					break;
				case "D2":
					returnString = "CyveZo.OperatingSystem.Dooku2.Controls.BtleFittingData";
					break;
				case "D3":
					returnString = "CyveZo.OperatingSystem.Dooku3.Controls.BtleFittingData";
					break;
			}
			return returnString;
		}

		/// <summary>
		/// Short-circuits in order, so validation methods are never called on a null package.
		/// </summary>
		private bool IsValidFirmwareUpdatePackage(FirmwareUpdatePackageData firmwareUpdatePackageData)
		{
			return firmwareUpdatePackageData != null
				&& firmwareUpdatePackageData.IsPackageCertificateValid()
				&& firmwareUpdatePackageData.IsRFUPackageDataValid();
		}

		/// <summary>
		/// Reads the whole file as text and deserializes it; the result is null unless the path is
		/// non-empty, the file exists and the package passes IsValidFirmwareUpdatePackage.
		/// </summary>
		private async Task<FirmwareUpdatePackageData> GetDeviceUpdatePackageData(string deviceupdateFilePath)
		{
			FirmwareUpdatePackageData packageData = null;
			if (!string.IsNullOrEmpty(deviceupdateFilePath) && File.Exists(deviceupdateFilePath))
			{
				string deviceupdateFileContent = await File.ReadAllTextAsync(deviceupdateFilePath);
				if (deviceupdateFileContent != null)
				{
					var extractedPackageData = Serializer.Deserialize<FirmwareUpdatePackageData>(deviceupdateFileContent);
					if (this.IsValidFirmwareUpdatePackage(extractedPackageData))
					{
						packageData = extractedPackageData;
					}
				}
			}
			return packageData;
		}

		/// <summary>
		/// Parses FirmwareData.FirmwareVersion; a null package, missing firmware data or empty
		/// string gives null.
		/// </summary>
		private Version GetFWVersionFromDeviceUpdatePackageData(FirmwareUpdatePackageData packageData)
		{
			Version version = null;
			string firmwareVersionString = packageData?.FirmwareData?.FirmwareVersion;
			if (!string.IsNullOrEmpty(firmwareVersionString))
			{
				version = DeviceFirmwareVersionParser.ParseFirmwareVersionString(firmwareVersionString);
			}
			return version;
		}

		/// <summary>
		/// Applies the same connection rules as the start of UpdateFirmware and returns Success
		/// when they pass.
		/// </summary>
		private CommunicationStatusMessage DeviceConnectedStatus(EarSide side)
		{
			CommunicationStatusMessage communicationStatus = CommunicationStatusMessage.Success;
			if (side.IsMonaural() && !this.DeviceConnect.ConnectedSide.ContainsSide(side))
			{
				communicationStatus = CommunicationStatusMessage.NoCommunicationDeviceAttached;
				return communicationStatus;
			}
			if (side.IsBinaural())
			{
				if (!this.DeviceConnect.ConnectedSide.ContainsSide(EarSide.Right) || !this.DeviceConnect.ConnectedSide.ContainsSide(EarSide.Left))
				{
					communicationStatus = CommunicationStatusMessage.NoCommunicationDeviceAttached;
					return communicationStatus;
				}
			}
			return communicationStatus;
		}

		/// <summary>
		/// Name of the latest CDI for the side's product, used in the RFU log messages; null for
		/// Both or when no product or CDI is found.
		/// </summary>
		private string GetJALLERIXDeviceCDIName(EarSide side)
		{
			if (!side.IsMonaural()) return null;
			var deviceInformation = this.DeviceDetect.GetDeviceInformation(side);
			var deviceName = deviceInformation?.DeviceName?.Name;
			var product = this.ConfigMan.GetProduct(deviceName, deviceInformation?.PrivateLabel ?? 0, false);
			var target = product?.GetLatestCDI();
			return target?.Name;
		}

		private Version GetVersion(string deviceName, Version version)
		{
			if (version == null || string.IsNullOrEmpty(deviceName)) return null;
			var calculatedVersion = default(Version);
			if (this.IsDookuDevice(deviceName) && version.Major >= _Dooku1BohriumVersionMinor && version.Minor == _Dooku1BohriumVersionMajor)
			{
				// Dooku & D2 first generation devices use inverted versions
				calculatedVersion = new Version(version.Minor, version.Major, version.Build, version.Revision);
			}
			else
			{
				calculatedVersion = new Version(version.Major, version.Minor, version.Build, version.Revision);
			}
			return calculatedVersion;
		}

		/// <summary>
		/// Assumes connected one side/monaural at a time;
		/// </summary>
		public async Task<string> GetCrypticFirmwareVersionForConnectedDevice(EarSide side)
		{
			// Returns null for Both or when the requested side is not among the connected sides.
			if (!side.IsMonaural() || !this.DeviceConnect.ConnectedSide.ContainsSide(side)) return null;
			// retrieve hearing instrument for side to get access to blackboard and CDI for FW Version
			HearingInstrument hi = null;
			// hi stays null when the session has no instrument for the side, which makes the
			// helper return null.
			if(side == EarSide.Right && this.FittingSession.RightInstrument != null)
			{
				hi =this.FittingSession.RightInstrument;
			}
			else if(side == EarSide.Left && this.FittingSession.LeftInstrument != null)
			{
				hi = this.FittingSession.LeftInstrument;
			}

			var deviceInformation = this.DeviceDetect.GetDeviceInformation(side);
			string firmwareVersionString = await this.GetCrypticDeviceFirmwareVersion(side, hi, deviceInformation).ConfigureAwait(false);

			return firmwareVersionString;
		}

		/// <summary>
		/// Only reads the blackboard when the device information is not a DeviceInformation or its
		/// node is not in Normal mode; Normal-mode devices get null here and are handled by the
		/// caller from the device name.
		/// </summary>
		private async Task<string> GetCrypticDeviceFirmwareVersion(EarSide side, Ratatosk.Product.HearingInstrument hi, IDeviceInformation deviceInformation)
		{
			string crypticVersion = null;

			if (hi != null && deviceInformation != null)
			{
				try
				{
					// to get FW version, get the add objects version property from the Blackboard
					var deviceInformation1 = deviceInformation as DeviceInformation;

					if (deviceInformation1 == null || (deviceInformation1.FittingNetworkNode.Mode != FittingNetworkNodeMode.Normal))
					{
						string deviceOSString = GetDeviceOSString(deviceInformation);
						// The refresh command below runs only when a channel exists for the side;
						// without one, the blackboard is read as it currently stands.
						Channel channel = this.DeviceCommunication.GetChannel(side);

						// if Btle interface, refresh blackboard with FW and Config versions for current instrument
						if (channel != null && hi.Commands.ContainsKey("BtleFittingData.ReadFirmwareAndConfigurationVersions"))
						{
							// Executing the command first makes the blackboard hold the device's
							// current firmware and configuration versions before the property is
							// read.
							await DeviceTask.Run(() => 
							{
								var result = hi.Commands["BtleFittingData.ReadFirmwareAndConfigurationVersions"].Execute(channel);
								CyveZoLogger.Instance.Log("FirmwareUpdate:: " + "BtleFittingData.ReadFirmwareAndConfigurationVersions" + " command returned: " + result, Category.Info);
							}, "BtleFittingData.ReadFirmwareAndConfigurationVersions", side).ConfigureAwait(false);
						}

						// Picks the first blackboard component whose name equals the OS string
						// from GetDeviceOSString.
						var FirmwareAndConfigurationVersions = hi.Program?.BlackboardComponents?.FirstOrDefault(b => b.Name == deviceOSString);
						// The ContainsKey check returns null for a missing property instead of
						// letting the indexer throw.
						var FirmwareRevisionBlackboardProperty = FirmwareAndConfigurationVersions?.Blackboard.Properties.ContainsKey("FirmwareRevision") == true ? FirmwareAndConfigurationVersions.Blackboard.Properties["FirmwareRevision"] : null;
						crypticVersion = FirmwareRevisionBlackboardProperty?.Value?.ToString();
					}
				}
				catch (Exception ex)
				{
					// Any failure while running the command or reading the blackboard is logged
					// and reported as a null version.
					crypticVersion = null;
					CyveZoLogger.Instance.LogException(ex);
				}
			}
			return crypticVersion;
		}

		/// <summary>
		/// Returns null for Both or a disconnected side.
		/// </summary>
		public async Task<Version> GetFirmwareVersionForConnectedDeviceAsync(EarSide side)
		{
			if (!side.IsMonaural() || !this.DeviceConnect.ConnectedSide.ContainsSide(side)) return null;
			Version version = null;

			var deviceInformation = this.DeviceDetect.GetDeviceInformation(side) as DeviceInformation;

			// if BTLE return early with version determined from the device name, otherwise get it from the blackboard
			if (deviceInformation != null && (deviceInformation.FittingNetworkNode.Mode == FittingNetworkNodeMode.Normal))
			{
				version = new Version(deviceInformation.DeviceName.Version.Major, deviceInformation.DeviceName.Version.Minor);
			}
			else
			{
				string crypticVersion = await this.GetCrypticFirmwareVersionForConnectedDevice(side).ConfigureAwait(false);
				if (!string.IsNullOrEmpty(crypticVersion))
				{
					// Other devices get the version by parsing the blackboard FirmwareRevision
					// string; an empty string leaves null.
					version = DeviceFirmwareVersionParser.ParseFirmwareVersionString(crypticVersion);
				}
			}
			return version;
		}

		/// <summary>
		/// Sets the firmware versions of the connected devices in the device session.
		/// </summary>
		public async Task SetDeviceFirmwareVersionAsync(EarSide side)
		{
			// For Both, the right version is fetched and stored before the left; a side that
			// returns no version is stored as null.
			if (side.ContainsSide(EarSide.Right))
			{
				this.DeviceSession.RightDeviceVersion = await this.GetFirmwareVersionForConnectedDeviceAsync(EarSide.Right).ConfigureAwait(false);
			}
			if (side.ContainsSide(EarSide.Left))
			{
				this.DeviceSession.LeftDeviceVersion = await this.GetFirmwareVersionForConnectedDeviceAsync(EarSide.Left).ConfigureAwait(false);
			}
		}

		public EarSide GetFirmwareUpdateFailedSide()
		{
			return _FirmwareUpdateFailedSide;
		}

		/// <summary>
		/// Assumes the device is connected when called.
		/// </summary>
		private async Task<DeviceUpdatePackage> GetDeviceUpdatePackage(EarSide side)
		{
			// Returns null for Both, since a package belongs to a single device.
			if (!side.IsMonaural()) return null;

			DeviceUpdatePackage package = null;
			var deviceInformation = this.DeviceDetect.GetDeviceInformation(side);
			// The product is looked up by device name and private label (0 when absent), the same
			// lookup the version methods use.
			var product = this.ConfigMan.GetProduct(deviceInformation.DeviceName?.Name, deviceInformation?.PrivateLabel ?? 0, false);

			string productUpdatePackagePath = await this.ConfigMan.GetProductUpdatePackageAsync(product);

			if (!string.IsNullOrEmpty(productUpdatePackagePath))
			{
				package = await this.GetDeviceUpdatePackage(productUpdatePackagePath);
			}
			else
			{
				// A product with no update package path is logged as a warning and yields null,
				// which UpdateFirmware reports as a failed update.
				CyveZoLogger.Instance.Log($"FirmwareUpdate:: Cannot find RFU package for device for {side}", Category.Warning);
			}
			return package;
		}

		/// <summary>
		/// The override does nothing; package files are read to completion inside
		/// GetDeviceUpdatePackageData, so no file handle stays open between calls.
		/// </summary>
		public override void Dispose()
		{
		}
	}

}

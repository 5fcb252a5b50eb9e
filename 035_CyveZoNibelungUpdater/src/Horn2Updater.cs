/*
 * Drives a full firmware update of a two-chip device, and separately a credential refresh, by
 * switching one USB device between a normal BLE connection, a HID bootloader connection and an NRF
 * bootloader connection as each stage needs. RunHorn2ToHorn2Updater erases, writes and reads back
 * the PIC program over HID. It then reboots into the radio chip's bootloader to write the security
 * module, the NRF firmware and their certificates, checks the PIC serial number two ways, and
 * finishes with the certificate step that RunCertificateUpdate also runs on its own. The three
 * controller fields are the shared state: each Switch method closes whatever is open first, so at
 * most one controller is live, and the mode flags are just null checks on them. Every stage
 * reports through the IProgress members, which count steps into a percentage, remember the last
 * operation and message, and stop raising events once 100 has been reported.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Management;
using System.Text;
using System.Threading;
using NLog;
using CyveZo.Nibelung.Communication;
using CyveZo.Nibelung.Communication.Base.HCI.Response;
using CyveZo.Nibelung.Core;
using CyveZo.Nibelung.Device;
using CyveZo.Nibelung.NoahLink;
using CyveZo.Nibelung.Updater.Controllers;

namespace CyveZo.Nibelung.Updater
{
	[ExcludeFromCodeCoverage]
	public class Horn2Updater : IProgress
	{
		private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

		/// <summary>
		/// Set only by SwitchToHidDevice and cleared only by CloseModes; IsHidMode is simply a null
		/// test on it, as the two fields below are for their modes.
		/// </summary>
		private HidControllerImpl HidController;

		private BleControllerImpl BleController;

		private NrfBleControllerImpl NrfBleController;

		private readonly Horn2UpdateData _updateData;

		private readonly CloudSecurityProvider _securityProviderLogic;

		private bool IsBleMode => BleController != null;

		private bool IsNrfBleMode => NrfBleController != null;

		private bool IsHidMode => HidController != null;

		/// <summary>
		/// When this is null at the start of a full update, it is filled by USB detection that
		/// expects exactly one device; it is passed to the BLE and NRF controllers when they are
		/// created.
		/// </summary>
		private string _devicePath;

		private readonly TimeKeeper _timeKeeper;

		/// <summary>
		/// Copied from the Run argument so that DoUpdateCertificate writes new credentials even
		/// when the device already holds version 2.
		/// </summary>
		private bool _forceUpdateCertificate;

		/// <summary>
		/// Highest value UpdateProgress lets _progress reach. Keeping it two below the maximum
		/// holds step-based percentages under 100: (100/700)*698 is about 99.7, truncated to 99.
		/// Only the SetMax reports show 100.
		/// </summary>
		private int ProgressMaxSet => _progressMax - 2;

		/// <summary>
		/// Last values passed to IProgress.ReportProgress; ReportSameProgress and the parameterless
		/// overloads replay them.
		/// </summary>
		private string _prevOperation;
		private string _prevMessage;
		private int _prevPercentage;
		private LogLevel _prevLogLevel;
		private int _progress;
		/// <summary>
		/// Stays -1 until a Run method sets it to 700 or 10.
		/// </summary>
		private int _progressMax = -1;

		private const int ProgressUpdateSteps = 1;

		private const int UpdaterProgressMax = 700;
		private const int CertificateOnlyUpdaterProgressMax = 10;

		/// <summary>
		/// Attempt limit shared by the NRF reboot loop and the serial number loop.
		/// </summary>
		private const int NrfRebootMaxRetries = 5;

		/// <summary>
		/// Not raised once a report of 100 percent has gone out.
		/// </summary>
		public event EventHandler<Airlink2UpdateProgressEventArgs> Progress;

		/// <summary>
		/// updateData may be null, because ValidateUpdateData accepts it; such an instance can only
		/// run the certificate update. Only RunHorn2ToHorn2Updater looks up a null devicePath.
		/// </summary>
		public Horn2Updater(Horn2UpdateData updateData, CloudSecurityProvider securityProviderLogic,
			string devicePath)
		{
			_devicePath = devicePath;
			_timeKeeper = new TimeKeeper();

			ValidateUpdateData(updateData);
			_updateData = updateData;
			_securityProviderLogic = securityProviderLogic;
		}

		/// <summary>
		/// These checks run before anything touches the device: update data must exist, and forcing
		/// a certificate needs a security provider. Progress starts at step 7 of 700.
		/// </summary>
		public void RunHorn2ToHorn2Updater(bool forceFullUpdate, bool forceUpdateCertificate)
		{
			ApiLoggingHelpers.LogLifetimeApiCall(Logger, $"RunHorn2ToHorn2Updater(forceFullUpdate: {{0}}, forceUpdateCertificate: {{1}})", forceFullUpdate, forceUpdateCertificate);

			if (_updateData == null) throw new InvalidOperationException("Update should be specified");
			if (forceUpdateCertificate && _securityProviderLogic == null) throw new ArgumentException("forceUpdateCertificate cannot be set when securityProviderLogic is null");

			if (_devicePath == null)
			{
				var usbBusDeviceDetectHelper = new UsbBusDeviceDetectHelper();
				_devicePath = usbBusDeviceDetectHelper.FindExactlyOneDevice();
			}

			_forceUpdateCertificate = forceUpdateCertificate;

			_progressMax = UpdaterProgressMax;
			_progress = 7;

			try
			{
				ReportProgress("Update started", LogLevel.Info, GetPercentage(), "Airlink2 C/S update started");

				RunHorn2ToHorn2UpdaterProcess();

				UpdateReportProgressSetMax("Update completed", "The device was successfully updated");
			}
			catch (Exception e)
			{
				// On failure the error is logged and reported at 100 percent with Error level,
				// which also silences later progress events, and is then rethrown to the caller.
				Logger.Error(e, "Update Error: {0}", e.Message);
				UpdateReportErrorProgressSetMax("Unexpected Error", "There was an unexpected error when updating the device : {0}", e.Message);
				throw;
			}
			finally
			{
				// Runs on success and on failure: whichever controller is open is disposed and
				// both Bluetooth stacks are shut down. The "Closing ..." reports are only logged,
				// because 100 percent has already been reported.
				CloseModes();

				// Make sure bluetooth is closed down properly
				BleControllerImpl.CloseDown();
				NrfBleControllerImpl.CloseDown();
			}

			// Reached only on success, since the catch rethrows.
			Logger.Debug("Updater timings:\n{0}", _timeKeeper);
		}

		/// <summary>
		/// Needs a security provider but not update data. With a maximum of 10, each step is worth
		/// exactly 10 percent and ProgressMaxSet caps step reports at 80; for example, the third
		/// step reports 30.
		/// </summary>
		public void RunCertificateUpdate(bool forceUpdateCertificate)
		{
			Logger.Debug($"RunCertificateUpdate(forceUpdateCertificate: {{0}})", forceUpdateCertificate);
			if (_securityProviderLogic == null) throw new InvalidOperationException("SecurityProviderLogic should be specified");

			_forceUpdateCertificate = forceUpdateCertificate;

			_progressMax = CertificateOnlyUpdaterProgressMax;
			_progress = 0;

			try
			{
				ReportProgress("Update started", LogLevel.Info, GetPercentage(), $"Certificate update started");

				RunHorn2CertificateOnlyUpdaterProcess();

				UpdateReportProgressSetMax("Update completed", "The certificate was successfully updated");
			}
			catch (Exception e)
			{
				Logger.Error(e, "Certificate Update Error: {0}", e.Message);
				// Reported at 100 percent and rethrown, like the error path of the full update.
				UpdateReportProgressSetMax("Unexpected Error", "There was an unexpected error when updating the certificate : {0}", e.Message);
				throw;
			}
			finally
			{
				CloseModes();

				// Make sure bluetooth is closed down properly
				BleControllerImpl.CloseDown();
			}
		}

		/// <summary>
		/// The stages run in a fixed order because each one depends on the connection the previous
		/// one left open; any failure throws up to RunHorn2ToHorn2Updater.
		/// </summary>
		private void RunHorn2ToHorn2UpdaterProcess()
		{
			using (_timeKeeper.Add(nameof(InitializeControllers)))
			{
				InitializeControllers();
			}

			// Set only when the device answered in BLE mode. If InitializeControllers fell back to
			// HID, the device is taken to be in the bootloader already and the PIC stages start
			// directly.
			var needToChangeToPicBootLoaderMode = false;

			if (IsBleMode)
			{
				UpdateReportProgress("#1 - Init",
					"request firmware version: hci_command_firmware_version");
				using (_timeKeeper.Add("#1 Init"))
				{
					// A firmware version reply means the application is running and must be sent
					// to the PIC bootloader. Otherwise the device must already be in the
					// bootloader, which CheckIfInBootloaderModeAlready confirms over HID or else
					// throws.
					if (BleController.hci_GetFirmwareVersion())
					{
						needToChangeToPicBootLoaderMode = true;
					}
					else
					{
						CheckIfInBootloaderModeAlready();
					}
				}
			}

			// Stays true unless the NRF version query made before entering the bootloader fails.
			// It chooses between a plain NRF reboot and the reboot-and-verify loop after the PIC
			// is written.
			var fullUpdateNotForced = true;
			if (needToChangeToPicBootLoaderMode)
			{
				var tChange = _timeKeeper.Add("Change to PIC Boot-loader Mode", false);
				var tNrfGetNrfVersion = _timeKeeper.Add(" GetNrfVersion");
				fullUpdateNotForced = BleController.airlink_GetNrfVersion();
				tNrfGetNrfVersion.Stop();
				UpdateReportProgress("#2 - PIC Update",
					"go to boot-loader: hci_command_pic_bootloader");
				using (_timeKeeper.Add(" EnterPicBootloaderMode"))
				{
					BleController.airlink_EnterPicBootloaderMode(_timeKeeper);
				}
				using (_timeKeeper.Add(" SwitchToHidDevice"))
				{
					SwitchToHidDevice();
				}
				tChange.Stop();
			}

			UpdateReportProgress("#5 - PIC Update", "query boot loader: query_device");
			var t1 = _timeKeeper.Add(nameof(HidController.QueryDevice));
			// Up to 5 attempts, 500 ms apart. Exceptions are swallowed, and a reply is accepted
			// only from bootloader "AL" at version 1.5 or later. A rejected reply is cleared, so
			// leaving the loop with null means every attempt failed.
			var retry = 5;
			PicQueryResponse picInfo = null;
			while (retry > 0)
			{
				try
				{
					picInfo = HidController.QueryDevice();
				}
				catch
				{
					// Ignored here
				}

				if (picInfo != null)
				{
					Logger.Debug($"PicQueryResponse: {picInfo}");

					var validBootLoaderId = "AL";
					var minBootLoaderVersion = new Version(1, 5);
					if (picInfo.BootloaderId == validBootLoaderId && picInfo.BootloaderVersion >= minBootLoaderVersion)
					{
						break;
					}
				}

				picInfo = null;

				retry -= 1;
				if (retry > 0)
				{
					Thread.Sleep(500);
				}
				Logger.Debug($"{nameof(HidController.QueryDevice)}: Retry = {{0}}", retry);
			}
			t1.Stop();

			if (picInfo == null)
			{
				throw new UpdaterException($"{nameof(HidController.QueryDevice)} failed");
			}

			var t2 = _timeKeeper.Add(nameof(HidController.EraseDevice));
			UpdateReportProgress("#6 - PIC Update", "erase flash: erase_device");
			// A false return only adds a 2 second wait; whether the erase happened is decided by
			// the read-back below.
			if (!HidController.EraseDevice())
			{
				Thread.Sleep(2000);
			}

			// Check that flash was erased
			const int erasedAreaAddress = 4096;
			// Erased flash reads back as 0xFF, so any other byte among the last 16 bytes read at
			// address 4096 means the erase did not take effect.
			var readBuf = HidController.DirectRead(erasedAreaAddress, 16);
			Logger.Debug($"Read PIC flash address {erasedAreaAddress} after erase. Data found: {(readBuf == null ? "<read failed>" : LoggingHelpers.DebugBufferToString(readBuf))}");
			if (readBuf == null) throw new UpdaterException("Unable to read erased area. The PIC flash was not erased.");
			if (readBuf.Skip(readBuf.Length - 16).Any(b => b != 0xFF)) throw new UpdaterException("The PIC flash was not erased.");
			t2.Stop();

			// Uses the program address and length reported by the bootloader; the same chunk list
			// is written and then compared record by record.
			var picFirmware = UpdateData.GetFirmwareChunksToWrite(_updateData.PicFirmware, picInfo.PicFirmwareAddress,
				picInfo.PicFirmwareLength);

			UpdateReportProgress("#7 - PIC Update", "write flash: write_program_data");
			using (_timeKeeper.Add(nameof(WritePicFirmware)))
			{
				WritePicFirmware(picFirmware);
			}

			UpdateReportProgress("#8 - PIC Update", "read flash: read_program_data");
			using (_timeKeeper.Add(nameof(ReadAndValidatePicFirmware)))
			{
				ReadAndValidatePicFirmware(picFirmware);
			}

			var t3 = _timeKeeper.Add("ResetBootLoader");
			UpdateReportProgress("#9 - PIC Update", "reset boot loader: reset_bootloader");
			// After the reset the HID device disappears and the normal BLE device comes back; the
			// waits give it time before it is opened without a reset.
			HidController.ResetBootloader();

			// Give HID device a few seconds to disappear
			Thread.Sleep(3000);
			Thread.Sleep(2000);
			t3.Stop();

			using (_timeKeeper.Add(nameof(SwitchToNormalDevice)))
			{
				SwitchToNormalDevice(false);
			}
			var t4 = _timeKeeper.Add("NrfReboot+check");
			// With a known NRF version the radio chip is simply rebooted. Otherwise it is rebooted
			// over HCI and its version re-read, up to 5 times, throwing if it never answers.
			if (fullUpdateNotForced)
			{
				// Device is already running, disconnect the device to make sure next BLE device created will use the new version
				BleController.airlink_NrfReboot();
				Thread.Sleep(3000);
			}
			else
			{
				var retryCount = 0;
				bool error;
				do
				{
					UpdateReportProgress("#12 - PIC Update", "reset radio chip: hci_command_nrf_reboot");
					BleController.hci_NrfReboot();

					// Give device some time to process the reboot
					Thread.Sleep(2000);

					UpdateReportProgress("#13 - PIC Update", "read firmware version: hci_command_nrf_version");
					error = !BleController.airlink_GetNrfVersion();
					if (!error)
					{
						break;
					}
				} while (++retryCount < NrfRebootMaxRetries);

				if (error) throw new UpdaterException($"Failed to get NRF Version");
			}
			t4.Stop();

			// Ok. Sofar so good, now on to the NRF update

			UpdateReportProgress("#14 - NRF Update", "jump to boot loader: hci_command_nrf_bootloader");
			// Here we need a special device which only responds to nordic specific HCI commands

			using (_timeKeeper.Add(nameof(SwitchToNrfBleDevice), false))
			{
				// This is the Nordic-specific bootloader connection that UpdateNrfFirmware and
				// UpdateCertificate both call through NrfBleController.
				SwitchToNrfBleDevice();
			}

			UpdateReportProgress("#15 - NRF Update",
				"write and verify security module");
			// The security module area ends at 31744 + 13312 = 45056, below the NRF firmware area
			// that starts at 46080. It is written without read-back validation.
			const int securityModuleEraseBeginAddress = 31744;
			const int securityModuleEraseLength = 13312;
			using (_timeKeeper.Add("UpdateNrfFirmware - SM"))
			{
				UpdateNrfFirmware(_updateData.SecurityModule, securityModuleEraseBeginAddress, securityModuleEraseLength, false);
			}
			using (_timeKeeper.Add("UpdateCertificate - SM"))
			{
				UpdateCertificate(_updateData.SecurityModuleCertificate);
			}

			UpdateReportProgress("#19 - NRF Update",
				"Write and verify firmware");
			const int nrfEraseBeginAddress = 46080;
			// The erase length is the total length of the NRF firmware chunks, so the whole target
			// range is cleared once before writing.
			var nrfEraseLength = UpdateData.TotalLength(_updateData.NrfFirmware);
			using (_timeKeeper.Add("UpdateNrfFirmware - NRF"))
			{
				UpdateNrfFirmware(_updateData.NrfFirmware, nrfEraseBeginAddress, nrfEraseLength);
			}

			UpdateReportProgress("#19 - NRF Update",
				"Write and verify firmware certificate");
			using (_timeKeeper.Add("UpdateCertificate - NRF"))
			{
				UpdateCertificate(_updateData.NrfFirmwareCertificate);
			}

			// Returns to the normal BLE connection, without a reset, for the reboot, the serial
			// number checks and the certificate step.
			SwitchToNormalDevice(false);

			UpdateReportProgress("#21b - NRF Update",
				"Reboot radio chip: command_nrf_reboot");
			using (_timeKeeper.Add("NrfReboot"))
			{
				BleController.airlink_NrfReboot();
			}

			UpdateReportProgress("#21 - NRF Update",
				"Get PIC Serial Number via HCI");

			var t9 = _timeKeeper.Add("GetPicSerialNumbers", false);
			var t10 = _timeKeeper.Add($" {nameof(GetPicSerialNumber)}");

			string hciSerialNumber = GetPicSerialNumber();
			t10.Stop();
			UpdateReportProgress("#21 - NRF Update",
				"Get PIC Serial Number direct");

			string directSerialNumber;
			var t11 = _timeKeeper.Add($" {nameof(BleController.GetPicSerialNumberDirect)}");
			directSerialNumber = BleController.GetPicSerialNumberDirect();
			t11.Stop();

			// The serial number read through HCI after the radio update must equal the one read
			// directly; a mismatch stops the update before credentials are requested with that
			// number.
			if (hciSerialNumber != directSerialNumber)
			{
				throw new UpdaterException("PIC Serial numbers doesn't match");
			}
			t9.Stop();

			using (_timeKeeper.Add(nameof(DoUpdateCertificate)))
			{
				DoUpdateCertificate();
			}
		}

		/// <summary>
		/// The device must come up in normal BLE mode; if it falls back to HID, it is not in a
		/// state for a credential update.
		/// </summary>
		private void RunHorn2CertificateOnlyUpdaterProcess()
		{
			InitializeControllers();

			if (!IsBleMode) throw new UpdaterException("Not a valid AirLink 2");

			DoUpdateCertificate();
		}

		/// <summary>
		/// Skips with a progress step when no security provider was given, or when the device
		/// already holds version 2 credentials and no force was requested. Otherwise it fetches a
		/// valid serial number and runs the cloud exchange.
		/// </summary>
		private void DoUpdateCertificate()
		{
			if (_securityProviderLogic == null)
			{
				Logger.Debug($"SecurityProviderLogic not specified. Skipping Certificate update!");
				// Skipped
				UpdateReportProgress("#22 - Certificate",
					$"Skipping (user)");
				return;
			}

			bool needCertificate = CheckNeedNewCetificate();
			Logger.Debug($"Does AirLink need a new certificate : {needCertificate}");
			if (!needCertificate && !_forceUpdateCertificate)
			{
				Logger.Debug($"AirLink certificate is up-to-date. Skipping certificate update. Specify ForceUpdateCertificate to force an update!");
				// Skipped
				UpdateReportProgress("#22 - Certificate",
					$"Skipping (up-to-date)");
				return;
			}

			UpdateReportProgress("#21 - NRF Update",
				"Get PIC Serial Number via HCI");
			var picSerialNumber = GetPicSerialNumber();

			// Handle certificate
			UpdateReportProgress("#22 - Certificate",
				"Get and write Cloud Certificate");
			GetAndWriteCloudCertificate(picSerialNumber);
		}

		/// <summary>
		/// Version 2 is the target; a device with no credentials reports 0 and so needs one.
		/// </summary>
		private bool CheckNeedNewCetificate()
		{
			int latestVersion = GetLatestCredentialVersion();
			bool needNewCertificate = latestVersion < 2;
			return needNewCertificate;
		}

		/// <summary>
		/// Each attempt waits 1 second, reads the serial number over HCI and returns it if it is
		/// all digits. Otherwise the radio chip is rebooted, and the fifth failure throws after
		/// that reboot.
		/// </summary>
		private string GetPicSerialNumber()
		{
			var retryCount = 0;

			while (true)
			{
				Thread.Sleep(1000);
				UpdateReportProgress("#21 - NRF Update",
					"Read serial number: hci_get_pic_serial_number");
				string picSerialNumber = BleController.exthci_GetPicSerialNumber();

				if (IsValidPicSerialNumber(picSerialNumber))
				{
					return picSerialNumber;
				}

				UpdateReportProgress("#21b - NRF Update",
					"Reboot radio chip: command_nrf_reboot");
				BleController.airlink_NrfReboot();

				if (++retryCount >= NrfRebootMaxRetries)
				{
					throw new UpdaterException("Failed to get PIC Serial Number");
				}
			}
		}

		/// <summary>
		/// Rejects null, empty or blank text and any non-digit character; for example, "0042"
		/// passes and "12A4" fails.
		/// </summary>
		private static bool IsValidPicSerialNumber(string picSerialNumber)
		{
			return !string.IsNullOrWhiteSpace(picSerialNumber) && picSerialNumber.All(char.IsDigit);
		}

		/// <summary>
		/// Transfers and then writes, both through the NRF bootloader connection; if either step
		/// fails, this throws.
		/// </summary>
		private void UpdateCertificate(Byte[] certificate)
		{
			UpdateReportProgress("write certificate: bootloader_command_transfer_certificate");

			if (!NrfBleController.exthci_TransferCertificate(certificate))
			{
				throw new UpdaterException("Error transferring certificate");
			}

			UpdateReportProgress("write certificate: bootloader_command_write_certificate");

			if (!NrfBleController.exthci_WriteCertificate())
			{
				throw new UpdaterException("Error writing certificate");
			}
		}

		/// <summary>
		/// Erases the whole range once, then writes each chunk at its own address. When doValidate
		/// is set, it reads the same number of bytes back and compares them. ReportSameProgress
		/// after each chunk keeps the UI updating without moving the percentage.
		/// </summary>
		private void UpdateNrfFirmware(IEnumerable<UpdateData> firmwareUpdates, int eraseAddress, int eraseLength, bool doValidate = true)
		{
			UpdateReportProgress("erase flash: bootloader_command_erase_pages");
            if (!NrfBleController.exthci_ErasePages(eraseAddress, eraseLength))  // erase whole area
			{
				throw new UpdaterException("Error erasing NRF firmware pages");
			}
			foreach (var nrfFirmware in firmwareUpdates)
			{
				var address = nrfFirmware.Address;
				var data = nrfFirmware.Data;
				if (!NrfBleController.exthci_Write(data, address))
				{
					throw new UpdaterException("Error writing NRF firmware");
				}
				if (doValidate)
				{
					var readBuf = NrfBleController.exthci_Read(address, data.Count);
					if (readBuf == null)
					{
						throw new UpdaterException("Error reading NRF firmware");
					}
					if (!data.SequenceEqual(readBuf))
					{
						throw new UpdaterException("The NRF firmware data was corrupted when written to flash");
					}
				}

				ReportSameProgress();
			}
		}

		private void InitializeControllers()
		{
			Logger.Debug($"{nameof(InitializeControllers)}()");

			try
			{
				// Opens the normal BLE device with a reset. Any exception from that is logged and
				// the HID bootloader device is opened instead, so only exceptions from
				// SwitchToHidDevice reach the caller.
				SwitchToNormalDevice(true);
			}
			catch (Exception e)
			{
				Logger.Info(e, "Failed to connect in normal mode. Trying HID mode");
				SwitchToHidDevice();
			}
		}

		private void ReadAndValidatePicFirmware(IList<UpdateData> picFirmware)
		{
			// The counts must match before the index-by-index comparison, so a short read cannot
			// pass by comparing fewer records.
			var reads = HidController.ReadProgramData(picFirmware).ToArray();
			if (reads.Length != picFirmware.Count)
			{
				throw new UpdaterException("PIC program data was corrupted when written to flash");
			}

			if (reads.Where((record, i) => !picFirmware[i].Data.SequenceEqual(record.Data)).Any())
			{
				throw new UpdaterException("PIC program data was corrupted when written to flash");
			}
		}

		private void WritePicFirmware(IEnumerable<UpdateData> picFirmware)
		{
			// Chunks are aligned and padded before writing, and ReportSameProgress is passed as
			// the per-write callback. ReadAndValidatePicFirmware compares against the original
			// list, not these chunks.
			var picFirmwareChunks = UpdateData.AlignAndPadUpdateData(picFirmware);
			if (!HidController.WriteProgramData(picFirmwareChunks, ReportSameProgress))
			{
				throw new UpdaterException("Error writing PIC firmware");
			}
		}

		private void GetAndWriteCloudCertificate(string picSerialNumber)
		{
			// The serial number is sent as its ASCII digits, both in the credential requests and
			// to the security provider.
			var serialAsciiBytes = Encoding.ASCII.GetBytes(picSerialNumber);

			UpdateReportProgress("Get Import Credential #1");
			byte[] creds1 = BleController.exthci_GetImportCredentials(serialAsciiBytes, 1);

			UpdateReportProgress("Get Import Credential #2");
			byte[] creds2 = BleController.exthci_GetImportCredentials(serialAsciiBytes, 2);

			UpdateReportProgress("Get Import Credential #3");
			byte[] creds3 = BleController.exthci_GetImportCredentials(serialAsciiBytes, 3);

			// Records from requests 1, 2 and 3 are joined in that order into one buffer for the
			// provider.
			var allRecords = creds1.Concat(creds2).Concat(creds3).ToArray();

			UpdateReportProgress("Invoking Certificate Service");
			var response = _securityProviderLogic.Invoke(serialAsciiBytes, allRecords);

			if (response == null)
			{
				throw new UpdaterException("No certificate was returned from the Cloud certificate service");
			}

			// Ok. All is good, lets write it
			UpdateReportProgress("#23 - Certificate",
				"save certificate: hci_put_import_certificate_response");

			if (!BleController.exthci_PutImportCredentials(response))
			{
				throw new UpdaterException("Failed to write the Airlink2 credentials");
			}

			// Check that it was actually successful written
			UpdateReportProgress("#24 - Certificate",
				"verify certificate: hci_get_supported_security_credentials");
			// Success requires the highest key version on the device to be exactly 2 after
			// writing.
			int latestVersion = GetLatestCredentialVersion();
			if (latestVersion != 2)
			{
				throw new UpdaterException(
					"Build 2 credentials were not found in the device even after update");
			}
		}

		/// <summary>
		/// Returns the highest KeyVersion among the supported credentials, or 0 when the device
		/// lists none.
		/// </summary>
		private int GetLatestCredentialVersion()
		{
			CredentialInfo[] credentialInfos = BleController.hci_GetSupportedCredentials().ToArray();
			if (!credentialInfos.Any()) return 0;
			return credentialInfos.Max(c => c.KeyVersion);
		}

		/// <summary>
		/// Switching closes the BLE connection. Unlike the retry loop, only one query is made and
		/// only the bootloader id "AL" is checked, not the version.
		/// </summary>
		private void CheckIfInBootloaderModeAlready()
		{
			SwitchToHidDevice();

			UpdateReportProgress("query boot loader: query_device");
			var picInfo = HidController.QueryDevice();

			if (picInfo == null)
			{
				throw new UpdaterException("QueryDevice failed (2)");
			}

			if (picInfo.BootloaderId != "AL")
			{
				throw new UpdaterException("Wrong Boot-loader Id");
			}
		}

		/// <summary>
		/// Each Switch method refuses to reopen its own mode and closes any open controller first,
		/// which keeps at most one connection open.
		/// </summary>
		private void SwitchToHidDevice()
		{
			if (IsHidMode) throw new UpdaterException("Already in HID mode");

			CloseModes();

			UpdateReportProgress("Switching to HID");

			UpdateReportProgress("Opening HID");
			HidController = HidControllerImpl.Create(this);
		}

		private void SwitchToNormalDevice(bool doReset)
		{
			if (IsBleMode) throw new UpdaterException("Already in BLE mode");

			CloseModes();

			UpdateReportProgress("Switching to BLE");
			BleController = BleControllerImpl.Create(this, doReset, _devicePath);
		}

		private void SwitchToNrfBleDevice()
		{
			if (IsNrfBleMode) throw new UpdaterException("Already in NRF BLE mode");

			using (_timeKeeper.Add($" {nameof(CloseModes)}"))
			{
				CloseModes();
			}

			var t12 = _timeKeeper.Add($" Create NrfBle");
			NrfBleController = NrfBleControllerImpl.Create(this, _devicePath);
			t12.Stop();
		}

		/// <summary>
		/// Disposes and clears each open controller. It does nothing when none is open, so the
		/// finally blocks can call it after a stage already has.
		/// </summary>
		private void CloseModes()
		{
			if (IsHidMode)
			{
				UpdateReportProgress("Closing HID");
				HidController.Dispose();
				HidController = null;
			}

			if (IsBleMode)
			{
				UpdateReportProgress("Closing BLE");
				BleController.Dispose();
				BleController = null;
			}

			if (IsNrfBleMode)
			{
				UpdateReportProgress("Closing NRF BLE");
				NrfBleController.Dispose();
				NrfBleController = null;
			}
		}

		/// <summary>
		/// Once a previous report has reached 100, the percentage is pinned at 100 and the event is
		/// no longer raised, though the message is still logged. The formatted message and the
		/// other values are stored for later replays. Warn level and above mark the event as an
		/// error.
		/// </summary>
		void IProgress.ReportProgress(string operation, LogLevel logLevel, int percentComplete, string format, params object[] args)
		{
			var done = _prevPercentage >= 100;
			if (done)
            {
				percentComplete = 100;
            }

			var message = string.Format(format, args);
            _prevOperation = operation;
            _prevMessage = message;
            _prevPercentage = percentComplete;
            _prevLogLevel = logLevel;
            Logger.Log(logLevel, $"{operation}: {message}");
			
			if (!done)
            {
				Progress?.Invoke(this, new Airlink2UpdateProgressEventArgs(operation, message, percentComplete, logLevel >= LogLevel.Warn));
            }
		}

		/// <summary>
		/// Advances the step counter before reporting, at Debug level.
		/// </summary>
		void IProgress.UpdateReportProgress(string operation, string format, params object[] args)
		{
			((IProgress)this).ReportProgress(operation, LogLevel.Debug, UpdateProgress(), format, args);
		}

		/// <summary>
		/// Reuses the last operation name; calling it before any report has been made throws.
		/// </summary>
		void IProgress.UpdateReportProgress(string format, params object[] args)
		{
			if (_prevOperation == null)
			{
				throw new InvalidOperationException($"{nameof(ReportProgress)} must be called operation and message first");
			}
			((IProgress)this).ReportProgress(_prevOperation, LogLevel.Debug, UpdateProgress(), format, args);
		}

		/// <summary>
		/// Replays the last report at 100 percent.
		/// </summary>
		void IProgress.UpdateReportProgressSetMax()
		{
			((IProgress)this).ReportProgress(_prevOperation, _prevLogLevel, 100, _prevMessage);
		}

		private void ReportProgress(string operation, LogLevel logLevel, int percentComplete, string format = "", params object[] args)
		{
			((IProgress)this).ReportProgress(operation, logLevel, percentComplete, format, args);
		}

		/// <summary>
		/// Repeats the last percentage with " (UI update)" appended, then restores the saved
		/// message so the suffix does not pile up on repeated calls.
		/// </summary>
		private void ReportSameProgress()
		{
			var s = _prevMessage;
			ReportProgress(_prevOperation, _prevLogLevel, _prevPercentage, $"{s} (UI update)");
			_prevMessage = s;
		}

		private void UpdateReportProgress(string operation, string format, params object[] args)
		{
			((IProgress)this).UpdateReportProgress(operation, format, args);
		}

		private void UpdateReportProgress(string format, params object[] args)
		{
			((IProgress)this).UpdateReportProgress(format, args);
		}

		private void UpdateReportProgressSetMax(string operation, string format, params object[] args)
		{
			((IProgress)this).ReportProgress(operation, LogLevel.Debug, 100, format, args);
		}

		private void UpdateReportErrorProgressSetMax(string operation, string format, params object[] args)
		{
			((IProgress)this).ReportProgress(operation, LogLevel.Error, 100, format, args);
		}

		/// <summary>
		/// Adds one step and clamps it at ProgressMaxSet, logging how far it went over.
		/// </summary>
		private int UpdateProgress()
		{
			_progress++;
			if (_progress > ProgressMaxSet)
			{
				Logger.Debug($"Progress overflowed by: {_progress - ProgressMaxSet}");
				_progress = ProgressMaxSet;
			}

			return GetPercentage();
		}

		private int GetPercentage()
		{
			// The cast truncates. For example, with a maximum of 10 and 3 steps, 10.0 * 3 gives
			// 30.
			return (int)((100.0 / _progressMax) * _progress);
		}

		/// <summary>
		/// Null is accepted here so that a certificate-only updater can be built; any non-null data
		/// must have all five parts.
		/// </summary>
		private static void ValidateUpdateData(Horn2UpdateData updateData)
		{
			if (updateData == null) return;

			if (updateData.PicFirmware == null) throw new ArgumentNullException(nameof(updateData), "PicProgram cannot be NULL");

			if (updateData.SecurityModule == null) throw new ArgumentNullException(nameof(updateData), "SecurityModule cannot be NULL");
			if (updateData.SecurityModuleCertificate == null) throw new ArgumentNullException(nameof(updateData), "SecurityModule cannot be NULL");

			if (updateData.NrfFirmware == null) throw new ArgumentNullException(nameof(updateData), "NrfFirmware cannot be NULL");
			if (updateData.NrfFirmwareCertificate == null) throw new ArgumentNullException(nameof(updateData), "NrfFirmwareCertificate cannot be NULL");
		}
	}
}

/*
 * Runs a firmware update over a Channel in one of two ways, chosen each time by whether the
 * protocol has the BluetoothGatt flag: GATT writes that wait for a notification value, or firmware
 * variable symbols written and then a status symbol polled. UpdateFlash writes the certificate,
 * then each chunk in order, then asks for the image check, then resets the device. Any failure
 * throws and stops the sequence before the reset. BootIntoDfuMode sets the boot mode flag and
 * boots the device in DFU mode. Every symbol is looked up through DfuFirmware, and every wait is
 * bounded by one shared static timeout.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CyveZo.XPlatform.BLE.TALDERIO.Contracts;
using CyveZo.Ratatosk;
using CyveZo.Ratatosk.FirmwareHelpers;
using CyveZo.Ratatosk.NvramLayout;
using CyveZo.Ratatosk.Product;
using NLog;
using BitConverter = System.BitConverter;
using CyveZo.Algorithm.Core;
using CyveZo.Algorithm.Dooku2;

namespace CyveZo.OperatingSystem.Dooku2.Controls
{
	public class DeviceFlashUpdater : BlackboardComponent
	{
		/// <summary>
		/// Status that ends the image check: the polled value on the symbol path, and the third
		/// byte of the expected GATT notification.
		/// </summary>
		private const short DfuStatusAllCheckPassed = 14;

		/// <summary>
		/// Status expected after each certificate or chunk write on the symbol path; it matches the
		/// third byte of the expected GATT value {32,0,1,0}.
		/// </summary>
		private const short DfuNotifyNextData = 1;

		private const short DfuCmdUpdateComplete = 2;

		private const short DfuCmdRestart = 3;

		private const string CertificateBuffer = "certbuf";

		private const string CertDataByteCount = "CertDataByteCount";

		private const string ImageBuffer = "imageBuf";

		private const string ImageDataByteCount = "ImageDataByteCount";

		private const string OsWlImageUpdated = "osWlImageUpdated";

		private const string DfuUpdateStatus = "dfuUpdateStatus";

		private const string BootModeFlag = "BootModeFlag";

		private const string OsDfuCodeSlot = "DfuDspCodeSlot";

		/// <summary>
		/// Timeout in milliseconds, used by WaitForDone and by every WriteGattAndAwait call.
		/// </summary>
		private static readonly int DeviceFlashUpdateTimeOut;

		private static readonly Logger Logger;

		public Firmware DfuFirmware
		{
			get
			{
				// Searches the storage layout again on every access and throws if no firmware item
				// is named DfuDspCodeSlot.
				FirmwareItem firmwareItem = base.Blackboard.StorageLayout.LayoutItems.Values.FirstOrDefault((LayoutItem p) => p is FirmwareItem && p.DisplayName == OsDfuCodeSlot) as FirmwareItem;
				if (firmwareItem == null)
				{
					throw new BlackboardException(string.Format("Missing layoutitem {0} in the storage layout", OsDfuCodeSlot));
				}
				return firmwareItem.Firmware;
			}
		}

		static DeviceFlashUpdater()
		{
			// The default of 20000 ms is replaced only by a setting that exists and is greater
			// than zero. An exception while reading settings keeps the default.
			DeviceFlashUpdater.DeviceFlashUpdateTimeOut = 20000;
			DeviceFlashUpdater.Logger = LogManager.GetLogger("Ratatosk.Dfu");
			try
			{
				RatatoskSettings settings = RatatoskConfiguration.GetSettings();
				if (settings.ContainsKey("DeviceFlashUpdateTimeOut") && settings.Value<int>("DeviceFlashUpdateTimeOut") > 0)
				{
					DeviceFlashUpdater.DeviceFlashUpdateTimeOut = settings.Value<int>("DeviceFlashUpdateTimeOut");
				}
			}
			catch
			{
			}
		}

		public void UpdateFlash(Channel channel, DeviceUpdatePackage package)
		{
			WriteCertificate(channel, package.CertificateChunk);
			DeviceFlashUpdater.Logger.Trace("C  Certificate is written.");
			int chunkNo = 1;
			foreach (DeviceUpdateChunk chunk in package.Chunks)
			{
				WriteChunk(channel, chunk);
				DeviceFlashUpdater.Logger.Trace("C  No. {0} / {1} chunk is written.", chunkNo++, package.Chunks.Count);
			}
			DeviceFlashUpdater.Logger.Trace("C  All chunks are written.");
			CheckImageAgainstCertificate(channel);
			DeviceFlashUpdater.Logger.Trace("C  DFU-package-update is accepted");
			ResetDevice(channel);
			DeviceFlashUpdater.Logger.Trace("C  Device is reset after the DFU");
		}

		/// <summary>
		/// Writes the certificate and then the first stopAfterChunkNo chunks, with no image check
		/// and no reset. For example, stopAfterChunkNo = 2 writes chunks 1 and 2, breaks when
		/// chunkNo reaches 3, and prints 2. A value of 0 writes no chunk.
		/// </summary>
		[Hidden]
		public void StartFlashUpdateAndPause(Channel channel, DeviceUpdatePackage package, int stopAfterChunkNo)
		{
			WriteCertificate(channel, package.CertificateChunk);
			Console.WriteLine("FwUpd: Certificate is written");
			int chunkNo = 1;
			foreach (DeviceUpdateChunk chunk in package.Chunks)
			{
				if (chunkNo == stopAfterChunkNo + 1)
				{
					break;
				}
				WriteChunk(channel, chunk);
				chunkNo++;
			}
			Console.WriteLine("\nFwUpd: The DFU update process is paused after writing {0} chunks to the HI", chunkNo - 1);
		}

		/// <summary>
		/// On GATT, sends the restart command without waiting for a reply. Otherwise it writes the
		/// boot mode flag as 0, then boots in Normal mode and retries once. A second failure
		/// propagates.
		/// </summary>
		private void ResetDevice(Channel channel)
		{
			if (channel.CurrentProtocol.HasFlag(Protocols.BluetoothGatt))
			{
				channel.WriteGatt(BleDfuCharacteristics.DfuCommand, BitConverter.GetBytes(DfuCmdRestart));
				return;
			}
			I2CSetBootModeFlag(channel, enable: false);
			try
			{
				channel.Boot(BootType.Normal);
			}
			catch (Exception)
			{
				DeviceFlashUpdater.Logger.Trace("C2  Booting to Normal Mode failed try again");
				channel.Boot(BootType.Normal);
			}
		}

		private void WriteCertificate(Channel channel, DeviceUpdateChunk certificate)
		{
			if (channel.CurrentProtocol.HasFlag(Protocols.BluetoothGatt))
			{
				BleWrite(channel, BleDfuCharacteristics.DfuCertificateWrite, certificate.Data, new byte[4] { 32, 0, 1, 0 });
			}
			else
			{
				// The certificate bytes become shorts, and their byte count goes into
				// CertDataByteCount. The call then polls until the status is 1.
				WriteData(channel, CertificateBuffer, certificate.Data.GetInt16Array(), CertDataByteCount, DfuNotifyNextData);
			}
		}

		private void WriteChunk(Channel channel, DeviceUpdateChunk chunk)
		{
			if (channel.CurrentProtocol.HasFlag(Protocols.BluetoothGatt))
			{
				BleWrite(channel, BleDfuCharacteristics.DfuFlashWrite, chunk.Data, new byte[4] { 32, 0, 1, 0 });
			}
			else
			{
				WriteData(channel, ImageBuffer, chunk.Data.GetInt16Array(), ImageDataByteCount, DfuNotifyNextData);
			}
		}

		private void CheckImageAgainstCertificate(Channel channel)
		{
			if (channel.CurrentProtocol.HasFlag(Protocols.BluetoothGatt))
			{
				// Sends UpdateComplete and waits for a DfuNotify value whose third byte is 14.
				channel.WriteGattAndAwait(BleDfuCharacteristics.DfuCommand, BitConverter.GetBytes(DfuCmdUpdateComplete), BleDfuCharacteristics.DfuNotify, new byte[4] { 32, 0, (byte)DfuStatusAllCheckPassed, 0 }, DeviceFlashUpdater.DeviceFlashUpdateTimeOut);
				return;
			}
			// After the last chunk the status is still 1. WaitForDone throws on any nonzero value
			// other than the one expected, so without this clear the wait for 14 would fail on its
			// first read.
			ClearUpdateStatus(channel);
			WriteData(channel, OsWlImageUpdated, new short[1] { 1 });
			WaitForDone(channel, DfuStatusAllCheckPassed, OsWlImageUpdated);
		}

		/// <summary>
		/// An array symbol takes the whole array, and a scalar symbol takes only the first element.
		/// First throws on empty data. The value is sent only by Write at the end.
		/// </summary>
		private void WriteData(Channel channel, string target, IEnumerable<short> data)
		{
			VariableSymbol variableSymbol = DfuFirmware.Variables[target];
			short[] array = data as short[] ?? data.ToArray();
			if (variableSymbol.Type is ArraySymbolType)
			{
				variableSymbol.Value = array;
			}
			else
			{
				variableSymbol.Value = array.First();
			}
			DeviceFlashUpdater.Logger.Trace("C2  Writing data to the symbol {0}:", target);
			DeviceFlashUpdater.Logger.Trace("C2  " + ArrayStringSerializer<byte>.ToString(array.SelectMany(BitConverter.GetBytes).ToArray()));
			variableSymbol.Write(channel);
		}

		private void WriteData(Channel channel, string target, IEnumerable<short> data, string notification)
		{
			short[] array = data as short[] ?? data.ToArray();
			WriteData(channel, target, array);
			ClearUpdateStatus(channel);
			// The count is in bytes, for example 128 shorts gives 256. The status is cleared
			// before this write so that the poll that follows starts from 0.
			WriteData(channel, notification, new short[1] { (short)(array.Length * 2) });
		}

		private void WriteData(Channel channel, string target, IEnumerable<short> data, string notification, short expectedStatus)
		{
			WriteData(channel, target, data, notification);
			// The target name is passed only for use in error messages.
			WaitForDone(channel, expectedStatus, target);
		}

		/// <summary>
		/// Polls every 10 ms. The expected status ends the wait, 0 keeps it going, and any other
		/// value throws. The status is checked before the elapsed time, so a match read just after
		/// the limit still counts as success.
		/// </summary>
		private void WaitForDone(Channel channel, short expectedStatus, string target)
		{
			DateTime start = DateTime.Now;
			do
			{
				short status = ReadUpdateStatus(channel);
				if (status == expectedStatus)
				{
					break;
				}
				if (status != 0)
				{
					throw new BlackboardException($"Error status \"{status}\" detected while writing \"{target}\". Expected status \"{expectedStatus}\".");
				}
				System.Threading.Thread.Sleep(10);
				TimeSpan timeSpan = DateTime.Now - start;
				if (timeSpan.TotalMilliseconds > (double)DeviceFlashUpdater.DeviceFlashUpdateTimeOut)
				{
					throw new BlackboardException($"Timeout of writing \"{target}\".");
				}
			}
			while (true);
		}

		private short ReadUpdateStatus(Channel channel)
		{
			VariableSymbol variableSymbol = DfuFirmware.Variables[DfuUpdateStatus];
			variableSymbol.Read(channel);
			// Reads the symbol from the device first, so Value holds the current device status and
			// not a stale one.
			return (short)variableSymbol.Value;
		}

		private void ClearUpdateStatus(Channel channel)
		{
			// A one-element array holds 0, which WaitForDone treats as still pending.
			WriteData(channel, DfuUpdateStatus, new short[1]);
		}

		public void BootIntoDfuMode(Channel channel)
		{
			SetBootModeFlag(channel, enable: true);
			channel.Boot(BootType.DfuMode);
			DeviceFlashUpdater.Logger.Trace("C  Booted into the DFU mode.");
		}

		private void SetBootModeFlag(Channel channel, bool enable)
		{
			if (channel.CurrentProtocol.HasFlag(Protocols.BluetoothGatt))
			{
				BleSetBootModeFlag(channel, enable);
			}
			else
			{
				I2CSetBootModeFlag(channel, enable);
			}
		}

		/// <summary>
		/// Writes the int 1 or 0 as its 4 BitConverter bytes at offset 0 of the BootModeFlag item.
		/// ResetDevice also uses this path to clear the flag whenever the channel is not GATT.
		/// </summary>
		private void I2CSetBootModeFlag(Channel channel, bool enable)
		{
			LayoutItem bootFlagLayoutItem = base.Blackboard.StorageLayout.LayoutItems.Values.FirstOrDefault((LayoutItem p) => p is FixedSizeLayoutItem && p.DisplayName == BootModeFlag);
			if (bootFlagLayoutItem == null)
			{
				throw new BlackboardException(string.Format("Missing layoutitem {0} in the storage layout", BootModeFlag));
			}
			bootFlagLayoutItem.SetRange(0, BitConverter.GetBytes(enable ? 1 : 0));
			bootFlagLayoutItem.Write(channel);
		}

		private static void BleSetBootModeFlag(Channel channel, bool enable)
		{
			// The GATT path sends the same 4 bytes of the int 1 or 0 to the flag commit
			// characteristic.
			channel.WriteGattLargeBuffer(BleFitCharacteristics.FitDfuModeFlagCommit, BitConverter.GetBytes(enable ? 1 : 0));
		}

		private static void BleWrite(Channel channel, string gattCharacteristic, byte[] data, byte[] expectedValues)
		{
			// The payload size is rounded down to an even number, for example 21 becomes 20.
			int maxGattPacketDataLength = channel.GetMaxGattPacketDataLength();
			// A size of 1 or less would round to 0, so the loop would never advance.
			if (maxGattPacketDataLength <= 1)
			{
				throw new PlatformException($"Invalid MTU: {maxGattPacketDataLength}");
			}
			maxGattPacketDataLength = maxGattPacketDataLength / 2 * 2;
			DeviceFlashUpdater.Logger.Trace("C2  Max payload is:" + maxGattPacketDataLength);
			int offset = 0;
			int length = data.Length;
			int packetNo = 0;
			bool isLastPacket = false;
			// For example, 50 bytes with a limit of 20 are sent as 20 and 20 by plain WriteGatt,
			// then the last 10 by WriteGattAndAwait. Exactly 40 bytes are sent as 20, then a last
			// 20. Empty data sends nothing and waits for nothing.
			while (offset < length)
			{
				int packetLength = length - offset;
				if (packetLength > maxGattPacketDataLength)
				{
					packetLength = maxGattPacketDataLength;
				}
				else
				{
					isLastPacket = true;
				}
				List<byte> packet = new List<byte>();
				packet.AddRange(data.SubArray(offset, packetLength));
				packetNo++;
				if (!isLastPacket)
				{
					channel.WriteGatt(gattCharacteristic, packet.ToArray());
				}
				else
				{
					DeviceFlashUpdater.Logger.Trace("C  Last package (no. {0}) => channel.WriteGattAndAwait()", packetNo);
					channel.WriteGattAndAwait(gattCharacteristic, packet.ToArray(), BleDfuCharacteristics.DfuNotify, expectedValues, DeviceFlashUpdater.DeviceFlashUpdateTimeOut);
					break;
				}
				offset += packetLength;
			}
		}
	}
}

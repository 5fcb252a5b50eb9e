/*
 * Drives a bootloader command protocol over an HID device. Each command is a group code plus an
 * opcode, padded to a fixed 65-byte report and written, and then one 65-byte report is read back
 * as the reply. Flash reads and writes are split into chunks of at most 58 bytes, and each chunk
 * is checked by comparing the reply's leading bytes with the command it echoes. The query reply is
 * parsed by PicQueryResponse, and the serial number is read as ASCII through ReadFlash. Every call
 * except ResetBootLoader sends and then reads one reply.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using CyveZo.Nibelung.Core;
using CyveZo.Nibelung.Device.HID;

namespace CyveZo.Nibelung.NoahLink
{
    internal class PicBootloader : IPicBootloader
    {
        #region nested types

        /// <summary>
        /// Sent as the second byte of every command; the first byte is GroupCode.
        /// </summary>
        private enum OpCode : byte { QueryDevice = 2, EraseDevice = 4, WriteFlash = 5, ReadFlash = 7, ResetBootloader = 8 };

        #endregion

        private readonly IHidDevice _hidDevice;

        // From PIC18F46J50 (I don't know if this applies to all 18F PICs, but it should be correct)
        private const byte GroupCode = 0x00;

        /// <summary>
        /// Largest payload per read or write chunk, so a 100-byte request goes out as chunks of 58
        /// and 42 bytes.
        /// </summary>
        private const byte MaxChunkSize = 58;
        private const int BufferSize = 64;
        private const int ActualBufferSize = BufferSize + 1; // hidLib insists on adding an extra report Id!

        public PicBootloader(IHidDevice hidDevice)
        {
            if (hidDevice == null)
                throw new ArgumentNullException(nameof(hidDevice));

            _hidDevice = hidDevice;
        }


        /// <summary>
        /// Returns null rather than throwing when the reply is shorter than 27 bytes, so Parse's
        /// length check is not hit from here.
        /// </summary>
        public PicQueryResponse QueryDevice()
        {
            var queryCommand = new byte[] { GroupCode, (byte)OpCode.QueryDevice };
            SendHidCommand(queryCommand);
            var response = ReadHidResponse();
            if (response.Length < 27)
                return null;

            return PicQueryResponse.Parse(response);
        }

        public bool EraseDevice()
        {
            var command = new byte[] { GroupCode, (byte)OpCode.EraseDevice };
            SendHidCommand(command);
            // Erase counts as successful only if the reply begins with the same group code and
            // opcode that were sent.
            var result = ReadHidResponse().Take(command.Length).ToArray();
            return result.SequenceEqual(command);
        }
        public byte[] ReadFlash(int address, int length, ReadWriteFlashProgressCallback progressCallback = null)
        {
            var localLength = length;
            var localAddress = address;
            var chunkCounter = 1;

            using (var readBuffer = new MemoryStream())
            {
                // A zero or negative length skips the loop and returns an empty array.
                while (localLength > 0)
                {
                    var chunkSize = Math.Min(MaxChunkSize, localLength);

                    progressCallback?.Invoke(localAddress, chunkSize, chunkCounter);

                    var command = StructPack.Pack("BBIB",
                        GroupCode, OpCode.ReadFlash, localAddress, chunkSize);
                    SendHidCommand(command);

                    var result = ReadHidResponse().ToArray();

                    // A chunk whose reply does not echo the command's first six bytes aborts the
                    // whole read with null, and any bytes already gathered are discarded.
                    if (!result.Take(6).SequenceEqual(command.Take(6)))
                        return null;

                    // The chunk's bytes sit at the end of the reply, so a 65-byte reply for a
                    // 42-byte chunk yields bytes 23 to 64.
                    var start = result.Length - chunkSize;
                    readBuffer.Append(result.Skip(start).Take(chunkSize).ToArray());

                    localLength -= chunkSize;
                    localAddress += chunkSize;
                    chunkCounter++;
                }
                return readBuffer.ToArray();
            }
        }

        public bool WriteFlash(int address, byte[] data, int length, ReadWriteFlashProgressCallback progressCallback = null)
        {
            if (data == null)
                throw new ArgumentNullException(nameof(data));

            var chunkCounter = 1;
            while (length > 0)
            {
                var chunkSize = Math.Min(MaxChunkSize, length);
                // The offset counts back from the end of data, so the bytes written are the last
                // length bytes; with 100 bytes and length 100, the chunks start at offsets 0 and
                // 58.
                var dataPosition = data.Length - length;
                var chunkData = new List<byte>();

                // Zero padding goes before the payload, which right-aligns a short final chunk in
                // the 58-byte field, the same placement ReadFlash reads from.
                chunkData.AddRange(Enumerable.Repeat<byte>(0, MaxChunkSize - chunkSize));
                chunkData.AddRange(data.Skip(dataPosition).Take(chunkSize));

                progressCallback?.Invoke(address, chunkSize, chunkCounter);

                var command = StructPack.Pack("BBIBb", GroupCode, OpCode.WriteFlash, address, chunkSize, chunkData);
                SendHidCommand(command);

                // Address and remaining length advance before the reply is checked; a failed check
                // returns false and no later chunk is sent.
                length -= chunkSize;
                address += chunkSize;

                var result = ReadHidResponse();
                // For writes only the group code and opcode are compared, not the six bytes
                // ReadFlash checks.
                if (!result.Take(2).SequenceEqual(command.Take(2)))
                    return false;

                chunkCounter++;
            }
            return true;
        }

        public void ResetBootLoader()
        {
            var command = new byte[] { GroupCode, (byte)OpCode.ResetBootloader };
            // No reply is read after a reset.
            SendHidCommand(command);
        }

        public string GetPicSerialNumberFromBootloader()
        {
            // Reads ten bytes as ASCII; returns null when the read fails its echo check.
            var response = ReadFlash(0xFC01, 10);
            if (response != null)
                return Encoding.ASCII.GetString(response);
            return null;
        }

        private void SendHidCommand(params byte[] data)
        {
            if (data == null)
                throw new ArgumentNullException(nameof(data));

            data = PrepareDataForWrite(data);

            _hidDevice.Write(data);
        }

        private static byte[] PrepareDataForWrite(byte[] data)
        {
            if (data == null)
                throw new ArgumentNullException(nameof(data));

            // HID always expects 64 bytes
            if (data.Length > ActualBufferSize)
                throw new ArgumentException("Cannot write more than 64 bytes", nameof(data));

            // Shorter commands are zero-padded to exactly ActualBufferSize, so every write has the
            // same length; longer ones have already thrown above.
            if (data.Length != ActualBufferSize)
            {
                //According to: https://msdn.microsoft.com/en-us/ms173077.aspx#Remarks : 
                //"Calling the WriteFile or ReadFile functions to transfer data to or from a 
                //communications device can cause your application to fail if you do not use the following guidelines: 
                //Use a multiple of the maximum packet size for each transfer request."

                // Therefore we need to pad the byte array to make a multiple of 64 bytes!
                var paddedData = new byte[ActualBufferSize];
                Buffer.BlockCopy(data, 0, paddedData, 0, data.Length);
                data = paddedData;
            }
            return data;
        }

        private byte[] ReadHidResponse()
        {
            // Every reply is requested as one full 65-byte report, the same size that is written.
            return _hidDevice.Read(ActualBufferSize);
        }
    }
}

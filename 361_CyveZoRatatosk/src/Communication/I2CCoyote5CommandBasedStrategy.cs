/*
 * Splits memory, register and flash reads and writes into I2C command and reply exchanges. Each
 * exchange must fit both the host's reported maximum message size and the device's own send or
 * receive limit. Every exchange goes through WriteOneCommand or ReadOneCommand: these build a
 * request carrying a 24-bit address, send it and wait for the reply in one
 * I2CCommunicationDeviceBatch, and pass the reply to AckCheck before any data is used.
 * ReadMaxMessageSize queries the host limit that callers pass back in as maxMessageSize, and
 * DetectI2CFastMode stores it on the platform.
 */
using System;
using System.Linq;
using NLog;
using CyveZo.Ratatosk;

namespace CyveZo.Ratatosk.Communication
{
	internal class I2CCoyote5CommandBasedStrategy
	{
		/// <summary>
		/// Retry timeout passed to every ReceiveWithRetry call in this class.
		/// </summary>
		static int retryTimeout = 1000;

		/// <summary>
		/// Asks the host for its maximum message size with a two-byte request and a four-byte
		/// reply. The reply byte is doubled, so a reply value of 64 gives 128.
		/// </summary>
		public static int ReadMaxMessageSize(I2CCommunicationDevice device, Side side)
		{
			if (device == null) throw new ArgumentNullException("device");

			using (var batch = new I2CCommunicationDeviceBatch(device, side))
			{
				var byteCount = 0;
				// The request carries no parameters, so byteCount stays zero and the buffer holds
				// only the request byte and the command byte.
				var sendBuffer = new byte[2+byteCount];
				sendBuffer[0] = I2CCoyote5Formatter.I2C_RDHI_REQUEST;
				sendBuffer[1] = I2CCoyote5Formatter.I2C_READ_HOST_I2C_MAX_MESSAGE_SIZE_COMMAND;
				var receiveBuffer = new byte[4];
				
				batch.Send(I2CCoyote5Formatter.I2C_COMMAND, sendBuffer);
				batch.ReceiveWithRetry(I2CCoyote5Formatter.I2C_COMMAND, receiveBuffer, retryTimeout);
				// Send and receive are only queued until Execute runs them, so receiveBuffer is
				// read only after this call.
				batch.Execute();

				if(!AckCheck(receiveBuffer, sendBuffer[0]))
				{
					throw new CommunicationException(side, "Ack check is failed for the command {0}, {1}", sendBuffer[0], sendBuffer[1]); 
				}

				return receiveBuffer[I2CCoyote5Formatter.I2C_ACK_DATA_START_POSITION] * 2;
			}
		}

		/// <summary>
		/// Builds one write request: byte 0 is the request type, byte 1 the location, byte 2 the
		/// word count, bytes 3 to 5 the address from low byte to high byte. The data follows at
		/// I2C_DATA_PARAMETER_OFFSET, and paddingCount zero bytes end the buffer. The (byte) cast
		/// keeps only the low 8 bits of wordsToWrite.
		/// </summary>
		static void WriteOneCommand(I2CCommunicationDevice device, Side side, byte location, int address, byte[] array, int offset, int wordsToWrite, int wordSize, int paddingCount)
		{
			var commandBuffer = new byte[2 + 4 + wordsToWrite * wordSize + paddingCount];
			// A word size of 3 selects the byte-write request; any other size selects the
			// word-write request.
			commandBuffer[0] = wordSize == 3 ? I2CCoyote5Formatter.I2C_BYTEWR_REQUEST : I2CCoyote5Formatter.I2C_WORDWR_REQUEST;
			commandBuffer[1] = location;
			commandBuffer[2] = (byte)wordsToWrite;
			commandBuffer[3] = (byte)(address & I2CCoyote5Formatter.I2C_ADDRESS_PARAMETER_BYTE1_FILTER);
			commandBuffer[4] = (byte)((address >> 8) & I2CCoyote5Formatter.I2C_ADDRESS_PARAMETER_BYTE2_FILTER);
			commandBuffer[5] = (byte)((address >> 16) & I2CCoyote5Formatter.I2C_ADDRESS_PARAMETER_BYTE3_FILTER);
			Buffer.BlockCopy(array, offset, commandBuffer, I2CCoyote5Formatter.I2C_DATA_PARAMETER_OFFSET, wordsToWrite * wordSize);

			using (var batch = new I2CCommunicationDeviceBatch(device, side))
			{
				// A write reply holds only the echoed request byte and the ack byte.
				const int replyBufferSize = 2;
				var replyBuffer = new byte[replyBufferSize];
				batch.Send(I2CCoyote5Formatter.I2C_COMMAND, commandBuffer);
				batch.ReceiveWithRetry(I2CCoyote5Formatter.I2C_COMMAND, replyBuffer, retryTimeout);
				batch.Execute();

				if (!AckCheck(replyBuffer, commandBuffer[0]))
				{
					throw new CommunicationException(side, "Invalid ack(0x{0:x}{1:x}) for the command 0x{2:x}, 0x{3:x}.",
						replyBuffer[0], replyBuffer[1], commandBuffer[0], commandBuffer[1]);
				}
			}
		}

		/// <summary>
		/// Addresses advance in words and the array offset advances in bytes. With wordSize 2 and a
		/// 10-word limit, a 46-byte array becomes chunks of 10, 10 and 3 words at address,
		/// address+10 and address+20. Trailing bytes that do not fill a whole word are not sent.
		/// </summary>
		internal static void WriteMemory(I2CCommunicationDevice device, Side side, int maxMessageSize, byte location, int address, byte[] array, int wordSize)
		{
			var commandCount = 0;
			var remainingWords = 0;
			var remainingWordsCount = array.Length / wordSize;
			int maxPayloadInWords = 0, paddingCount = 0;

			(maxPayloadInWords, paddingCount) = GetMaxPayloadAndPaddingCount(device, side, maxMessageSize, wordSize);
			
			while (commandCount < remainingWordsCount)
			{
				var wordsToWrite = remainingWordsCount - commandCount;

				// Full chunks keep the padding from GetMaxPayloadAndPaddingCount. Only a shorter
				// final chunk gets its padding recomputed.
				if (wordsToWrite > maxPayloadInWords)
				{
					wordsToWrite = maxPayloadInWords;
				}
				else if (wordsToWrite < maxPayloadInWords)
				{
					paddingCount = AdjustPadding(wordsToWrite, device, wordSize);
				}

				WriteOneCommand(device, side, location, address, array, remainingWords, wordsToWrite, wordSize, paddingCount);
				address += wordsToWrite;
				remainingWords += wordsToWrite * wordSize;
				commandCount += wordsToWrite;
			}
		}

		/// <summary>
		/// Returns the number of zero bytes needed to make the data plus the header an even length:
		/// 1 if that total is odd, else 0.
		/// </summary>
		private static int AdjustPadding(int wordsToWrite, I2CCommunicationDevice device, int wordSize)
		{
			const int alignment = 2;
			int effectivePacketSize = wordsToWrite * wordSize + I2CCoyote5Formatter.I2C_WORD_COMMAND_HEADER_SIZE;
			if ((effectivePacketSize % alignment) != 0)
			{
				return alignment - (effectivePacketSize % alignment);
			}
			return 0;
		}

		/// <summary>
		/// Rounds the smaller of the host limit and device.MaxSendBytes down to an even size, so
		/// 129 and 200 give 128. The payload that fits after the header is then lowered one word at
		/// a time until payload, header and padding together fit. It throws when no payload of at
		/// least one word fits.
		/// </summary>
		private static (int maxPayloadInWords, int paddingCount) GetMaxPayloadAndPaddingCount(I2CCommunicationDevice device, Side side, int maxMessageSizeSupportedByHI, int wordSize)
		{
			var paddingCount = 0;
			const int alignment = 2;
			var maxMessageBytesSize = (Math.Min(maxMessageSizeSupportedByHI, device.MaxSendBytes) / alignment) * alignment;
			var maxPayloadInWords = (maxMessageBytesSize - I2CCoyote5Formatter.I2C_WORD_COMMAND_HEADER_SIZE) / wordSize;
			
			for (; maxPayloadInWords > 0; maxPayloadInWords--)
			{
				var effectivePacketSize = maxPayloadInWords * wordSize + I2CCoyote5Formatter.I2C_WORD_COMMAND_HEADER_SIZE;
				paddingCount = ((effectivePacketSize % alignment) == 0) ? 0 : (alignment - (effectivePacketSize % alignment));
				if ((paddingCount + effectivePacketSize) <= maxMessageBytesSize)
				{
					break;
				}
			}

			if (maxPayloadInWords == 0)
			{
				throw new PlatformException(side, $"Unable to find out the max payload for word size({wordSize}) using max MessageBytesSizeSupportedByHI:{maxMessageSizeSupportedByHI}, device({device.Name}) max send bytes:{device.MaxSendBytes}");
			}
			return (maxPayloadInWords, paddingCount);
		}

		/// <summary>
		/// Works in bytes: the chunk limit is found with a word size of 1, and each chunk is sent
		/// as wordsToWrite/2 16-bit words. The address advances by the byte count. Progress events
		/// report the share of bytes already sent, so 256 of 1024 reports 25. An empty array sends
		/// no command and raises only the final 100 event.
		/// </summary>
		internal static void WriteFlash(I2CCommunicationDevice device, Side side, int maxMessageSize, int address, byte[] array)
		{
			int commandCount = 0;
			int remainingWords = 0;
			int paddingCount = 0;
			var location = I2CCoyote5Formatter.LOC_XDID;
			int maxPayloadInWords = 0;

			(maxPayloadInWords, paddingCount) = GetMaxPayloadAndPaddingCount(device, side, maxMessageSize, sizeof(byte));

			while (commandCount < array.Length)
			{
				device.OnCommunicationDeviceEvent(new CommunicationDeviceProgressEvent(commandCount * 100 / array.Length, "Writing flash", side));
				int wordsToWrite = array.Length - commandCount;

				if (wordsToWrite > maxPayloadInWords)
				{
					wordsToWrite = maxPayloadInWords;
				}
				else
				{
					if (wordsToWrite < maxPayloadInWords)
					{
						paddingCount = AdjustPadding(wordsToWrite / 2, device, sizeof(short));
					}
					// The chunk that reaches the end of the array, even one that exactly fills a
					// command, is written to LOC_TAPR; all earlier chunks go to LOC_XDID.
					location = I2CCoyote5Formatter.LOC_TAPR;
				}

				WriteOneCommand(device, side, location, address, array, remainingWords, wordsToWrite / 2, sizeof(short), paddingCount);
				address += wordsToWrite;
				remainingWords += wordsToWrite;
				commandCount += wordsToWrite;
			}
			device.OnCommunicationDeviceEvent(new CommunicationDeviceProgressEvent(100, "Writing flash", side));
		}

		/// <summary>
		/// Same chunking as WriteMemory, but address is never advanced, so every chunk is written
		/// to the same address.
		/// </summary>
		internal static void WriteRegister(I2CCommunicationDevice device, Side side, int maxMessageSize, byte location, int address, byte[] array, int wordSize)
		{
			var commandCount = 0;
			var remainingWords = 0;
			var remainingWordsCount = array.Length / wordSize;
			int maxPayloadInWords = 0, paddingCount = 0;

			(maxPayloadInWords, paddingCount) = GetMaxPayloadAndPaddingCount(device, side, maxMessageSize, wordSize);

			while (commandCount < remainingWordsCount)
			{
				var wordsToWrite = remainingWordsCount - commandCount;

				if (wordsToWrite > maxPayloadInWords)
				{
					wordsToWrite = maxPayloadInWords;
				}
				else if (wordsToWrite < maxPayloadInWords)
				{
					paddingCount = AdjustPadding(wordsToWrite, device, wordSize);
				}

				WriteOneCommand(device, side, location, address, array, remainingWords, wordsToWrite, wordSize, paddingCount);
				remainingWords += wordsToWrite * wordSize;
				commandCount += wordsToWrite;
			}
		}

		/// <summary>
		/// The reply is a two-byte ack header followed by the data, padded with one zero byte when
		/// its length is odd. For example, 5 words of 3 bytes gives 2+15=17, padded to 18. The data
		/// is copied into array only after the ack passes, so a failed read leaves array unchanged.
		/// </summary>
		private static void ReadOneCommand(I2CCommunicationDevice device, Side side, byte location, int address, byte[] array, int offset, int wordsToRead, int wordSize)
		{
			const int replyHeaderSize = 2;
			var commandBuffer = new byte[I2CCoyote5Formatter.I2C_WORD_COMMAND_HEADER_SIZE];
			var replyBuffer = new byte[replyHeaderSize + wordsToRead * wordSize];

			if((replyBuffer.Length%2) != 0)
			{
				replyBuffer = replyBuffer.Concat(new byte[1]).ToArray();
			}

			// A word size of 3 selects the byte-read request, mirroring the write request choice.
			commandBuffer[0] = wordSize == 3 ? I2CCoyote5Formatter.I2C_BYTERD_REQUEST : I2CCoyote5Formatter.I2C_WORDRD_REQUEST;
			commandBuffer[1] = location;
			commandBuffer[2] = (byte)wordsToRead;
			commandBuffer[3] = (byte)(address & I2CCoyote5Formatter.I2C_ADDRESS_PARAMETER_BYTE1_FILTER);
			commandBuffer[4] = (byte)(((address >> 8) & I2CCoyote5Formatter.I2C_ADDRESS_PARAMETER_BYTE2_FILTER));
			commandBuffer[5] = (byte)(((address >> 16) & I2CCoyote5Formatter.I2C_ADDRESS_PARAMETER_BYTE3_FILTER));

			using (var batch = new I2CCommunicationDeviceBatch(device, side))
			{
				batch.Send(I2CCoyote5Formatter.I2C_COMMAND, commandBuffer);
				batch.ReceiveWithRetry(I2CCoyote5Formatter.I2C_COMMAND, replyBuffer, retryTimeout);
				batch.Execute();

				if (!AckCheck(replyBuffer, commandBuffer[0]))
				{
					throw new CommunicationException(side, "Invalid ack(0x{0:x}{1:x}) for the command 0x{2:x}, 0x{3:x}.", replyBuffer[0], replyBuffer[1], commandBuffer[0], commandBuffer[1]);
				}
			}

			Buffer.BlockCopy(replyBuffer, replyHeaderSize, array, offset, wordsToRead * wordSize);
		}

		/// <summary>
		/// The chunk limit is the smaller of maxMessageSize and device.MaxReceiveBytes, rounded
		/// down to even, minus the two-byte reply header. A limit of 64 with wordSize 2 allows 31
		/// words per read. Addresses advance in words and offsets in bytes.
		/// </summary>
		internal static void ReadMemory(I2CCommunicationDevice device, Side side, int maxMessageSize, byte location, int address, byte[] array, int wordSize)
		{
			var maxMessageBytesSize = ((Math.Min(maxMessageSize, device.MaxReceiveBytes) / 2) * 2) - 2;
			var maxPayloadInWords = maxMessageBytesSize / wordSize;
			var commandCount = 0;
			var remainingWords = 0;
			var remainingWordsCount = array.Length / wordSize;

			while (commandCount < remainingWordsCount)
			{
				var wordsToRead = remainingWordsCount - commandCount;

				if (wordsToRead > maxPayloadInWords)
				{
					wordsToRead = maxPayloadInWords;
				}

				ReadOneCommand(device, side, location, address, array, remainingWords, wordsToRead, wordSize);
				address += wordsToRead;
				remainingWords += wordsToRead * wordSize;
				commandCount += wordsToRead;
			}
		}

		/// <summary>
		/// Same chunking as ReadMemory, but address is never advanced, so every chunk reads from
		/// the same address.
		/// </summary>
		internal static void ReadRegister(I2CCommunicationDevice device, Side side, int maxMessageSize, byte location, int address, byte[] array, int wordSize)
		{
			var maxMessageBytesSize = ((Math.Min(maxMessageSize, device.MaxReceiveBytes) / 2) * 2) - 2;
			var maxPayloadInWords = maxMessageBytesSize / wordSize;
			var commandCount = 0;
			var remainingWords = 0;
			var remainingWordsCount = array.Length / wordSize;

			while (commandCount < remainingWordsCount)
			{
				var wordsToRead = remainingWordsCount - commandCount;

				if (wordsToRead > maxPayloadInWords)
				{
					wordsToRead = maxPayloadInWords;
				}

				ReadOneCommand(device, side, location, address, array, remainingWords, wordsToRead, wordSize);
				remainingWords += wordsToRead * wordSize;
				commandCount += wordsToRead;
			}
		}

		/// <summary>
		/// Chunks are capped in bytes at the header-adjusted receive limit and read as
		/// wordsToRead/2 16-bit words from LOC_XDID. The address and offset advance by the byte
		/// count, and progress is reported as in WriteFlash.
		/// </summary>
		internal static void ReadFlash(I2CCommunicationDevice device, Side side, int maxMessageSize, int address, byte[] array)
		{
			var maxMessageBytesSize = ((Math.Min(maxMessageSize, device.MaxReceiveBytes) / 2) * 2) - 2;
			var commandCount = 0;
			var remainingWords = 0;
			var location = I2CCoyote5Formatter.LOC_XDID;

			while (commandCount < array.Length)
			{
				device.OnCommunicationDeviceEvent(new CommunicationDeviceProgressEvent(commandCount * 100 / array.Length, "Reading flash", side));
				int wordsToRead = array.Length - commandCount;

				if (wordsToRead > maxMessageBytesSize)
				{
					wordsToRead = maxMessageBytesSize;
				}
				ReadOneCommand(device, side, location, address, array, remainingWords, wordsToRead / 2, 2);
				address += wordsToRead;
				remainingWords += wordsToRead;
				commandCount += wordsToRead;
			}
			device.OnCommunicationDeviceEvent(new CommunicationDeviceProgressEvent(100, "Reading flash", side));
		}
		
		/// <summary>
		/// A valid reply echoes the request byte in byte 0 and carries I2C_ACK_DATA in byte 1; a
		/// null or shorter buffer fails.
		/// </summary>
		private static bool AckCheck(byte[] buffer, byte command)
		{
			return (buffer != null && buffer.Length >= 2 && buffer[0] == command && buffer[1] == I2CCoyote5Formatter.I2C_ACK_DATA);
		}

		/// <summary>
		/// Clears the fast-mode state first, then tries to store the host's maximum message size on
		/// the platform. Any exception from the query is swallowed, so a failed or skipped query
		/// leaves the platform as ClearI2CFastMode set it, and the result comes from the platform's
		/// own IsI2CFastModeSupported.
		/// </summary>
		internal static bool DetectI2CFastMode(Coyote5Platform platform, I2CCommunicationDevice device, Side side)
		{
			platform.ClearI2CFastMode(device, side);
			try
			{
				if (device != null)
				{
					platform.HostI2CMaxMessageSize = I2CCoyote5CommandBasedStrategy.ReadMaxMessageSize(device, side);
				}
			}
			catch
			{
			}

			return platform.IsI2CFastModeSupported;
		}
	}
}

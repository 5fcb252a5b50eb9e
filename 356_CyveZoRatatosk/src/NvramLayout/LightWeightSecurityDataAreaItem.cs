/*
 * Models a fixed-size NVRAM area that holds several copies (pages) of one security data block; one
 * active page is edited, and the other pages are kept the same size. Each page has an 8-byte
 * header (magic, version, payload size). After it come 18-byte common secret records, 18-byte app
 * key records, 4-byte logging records and a 16-byte shared key, at offsets that RecalculateOffsets
 * derives from the table counts. Table setters rewrite the active page's bytes, resize the same
 * table on the inactive pages, shift the later offsets and refresh the CRC. Read loads every page
 * from consecutive flash pages and then settles on a single active page. Token base keys are
 * SHA-256 digests of a common secret that is either reused or newly inserted.
 */
namespace CyveZo.Ratatosk.NvramLayout
{
	using CyveZo.Ratatosk.Core;
	using CyveZo.Ratatosk.Properties;
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Security.Cryptography;

	/// <summary>
	/// Pairs a derived token base key with the Index of the common secret entry it was derived
	/// from.
	/// </summary>
	public struct TokenBaseKey
	{
		public byte[] Key { get; set; }
		public int Index { get; set; }
    }

	public class LightWeightSecurityDataAreaItem
		: FixedSizeLayoutItem
	{
		private const string LayoutItemDisplayName = "LightWeightSecurityDataArea";
		protected const int InitialLayoutAddress = 0x00;
		private const int DefaultSizeInBytes = 4096;
		protected const bool CrcRequested = false;

		private const int DefaultPageCount = 2;
		private const int SharedKeySizeInBytes = 16;
		private const int CommonSecretsDefaultCount = 10;
		private const int AppKeysDefaultCount = 5;
		private const int LoggingInfoDefaultCount = 10;

		private readonly RandomNumberGenerator random = RandomNumberGenerator.Create();

		/// <summary>
		/// Byte offsets into a page's Data, with the header included; they are valid only for the
		/// current counts, so RecalculateOffsets must run after any count changes.
		/// </summary>
		private int commonSecretsRawDataOffset;
		private int appKeysRawDataOffset;
		private int loggingInfoRawDataOffset;
		private int sharedKeyRawDataOffset;
		private int commonSecretsCount;
		private int appKeysCount;
		private int loggingInfoCount;

		public int PageCount
		{
			get
			{
				return Pages.Count();
			}

			// Shrinking keeps the first value pages. Growing appends copies of the active page
			// whose version and payload size are reset to 0xFFFF, so the active page must already
			// exist.
			set
			{
				if (value < 1)
				{
					throw new ArgumentException(string.Format(Resources.SizeTooSmall, 1), "value");
				}

				int difference = value - Pages.Count();
				if (difference < 0)
				{
					this.Pages = Pages.Take(value);
				}
				else if (difference > 0)
				{
					var result = Pages.ToList();
					for (int i = 0; i < difference; i++)
					{
						result.Add(this.DuplicateActivePage());
					}

					this.Pages = result;
				}
			}
		}

		public byte[] Crc32
		{
			get
			{
				// Returns a copy, so changing the returned array does not change the page's CRC.
				return this.ActivePage.Crc32.ToArray();
			}
			set
			{
				this.ActivePage.Crc32 = value;
			}
		}

		public int Version
		{
			get
			{
				return this.ActivePage.Version;
			}
			set
			{
				this.ActivePage.Version = value;
				this.ActivePage.RecalculateCrc();
			}
		}

		public int PayloadSize
		{
			get
			{
				return this.ActivePage.PayloadSize;
			}
			set
			{
				this.ActivePage.PayloadSize = value;
				this.ActivePage.RecalculateCrc();
			}
		}

		internal IEnumerable<SecurityDataKeyEntry> UsedCommonSecret
		{
			get
			{
				// Entries whose HistoryList is 0xFF count as empty; InsertNewCommonSecret uses the
				// same test.
				return this.CommonSecret.Where((entry) => entry.HistoryList != 0xFF);
			}
		}

		[CustomDataSerializer(typeof(SecurityDataKeyTableSerializer))]
		public IEnumerable<SecurityDataKeyEntry> CommonSecret
		{
			get
			{
				var result = new List<SecurityDataKeyEntry>();
				// Records are 18 bytes each, so a count of 10 reads 180 bytes starting at offset 8
				// and yields 10 entries.
				var source = this.ActivePage.Data.Skip(this.commonSecretsRawDataOffset).Take(this.commonSecretsCount * 18).ToArray();

				for (int i = 0; i < (this.commonSecretsCount * 18); i += 18)
				{
					result.Add(SecurityDataKeyEntry.FromBytes(source.GetRange(i, 18).ToArray()));
				}


				return result;
			}
			set
			{
				if (value == null)
				{
					throw new ArgumentNullException("value");
				}

				// The old count is kept because ReplaceRange has to remove exactly the bytes of
				// the old table before the new bytes go in.
				var oldCommonSecretsCount = this.commonSecretsCount;
				this.commonSecretsCount = value.Count();

				var list = new List<byte>();
				foreach (var entry in value)
				{
					list.AddRange(entry.ToBytes());
				}


				this.ActivePage.ReplaceRange(this.commonSecretsRawDataOffset, oldCommonSecretsCount * 18, list);

				// Only a change in count moves bytes. The payload size becomes every byte from the
				// first table to the end of the page; inactive pages get the same resize, and the
				// offsets of the later tables shift.
				if (oldCommonSecretsCount != this.commonSecretsCount)
				{
					this.PayloadSize = this.ActivePage.Data.Skip(this.commonSecretsRawDataOffset).Count();
					this.ResizeInactivePages(oldCommonSecretsCount, this.commonSecretsCount, this.commonSecretsRawDataOffset, 18);
					this.RecalculateOffsets();
				}

				this.ActivePage.RecalculateCrc();
			}
		}

		public int CommonSecretsCount
		{
			get
			{
				return this.commonSecretsCount;
			}
			set
			{
				if (value < 1)
				{
					throw new ArgumentException(string.Format(Resources.SizeTooSmall, 1), "value");
				}

				// Growing appends default entries after the existing ones; shrinking drops entries
				// from the end. Both go through the table setter, so the layout is recomputed
				// there.
				if (value > this.commonSecretsCount)
				{
					var table = this.CommonSecret.ToList();
					table.AddRange(Enumerable.Repeat(new SecurityDataKeyEntry(), value - this.commonSecretsCount));
					this.CommonSecret = table;
				}
				else
				{
					this.CommonSecret = this.CommonSecret.Take(value);
				}

				this.ActivePage.RecalculateCrc();
			}
		}

		[CustomDataSerializer(typeof(SecurityDataKeyTableSerializer))]
		public IEnumerable<SecurityDataKeyEntry> AppKeys
		{
			get
			{
				var result = new List<SecurityDataKeyEntry>();
				var source = this.ActivePage.Data.Skip(this.appKeysRawDataOffset).Take(this.appKeysCount * 18).ToArray();

				for (int i = 0; i < (this.appKeysCount * 18); i += 18)
				{
					result.Add(SecurityDataKeyEntry.FromBytes(source.GetRange(i, 18).ToArray()));
				}

				return result;
			}
			set
			{
				if (value == null)
				{
					throw new ArgumentNullException("value");
				}

				var oldCommonSecretsCount = this.appKeysCount;
				this.appKeysCount = value.Count();

				var list = new List<byte>();
				foreach (var entry in value)
				{
					list.AddRange(entry.ToBytes());
				}

				// Same procedure as the CommonSecret setter: splice the bytes in the active page
				// and, if the count changed, resize the inactive pages and shift the later
				// offsets.
				this.ActivePage.ReplaceRange(this.appKeysRawDataOffset, oldCommonSecretsCount * 18, list);

				if (oldCommonSecretsCount != this.appKeysCount)
				{
					this.PayloadSize = this.ActivePage.Data.Skip(this.commonSecretsRawDataOffset).Count();
					this.ResizeInactivePages(oldCommonSecretsCount, this.appKeysCount, this.appKeysRawDataOffset, 18);
					this.RecalculateOffsets();
				}

				this.ActivePage.RecalculateCrc();
			}
		}

		public int AppKeysCount
		{
			get
			{
				return this.appKeysCount;
			}
			set
			{
				if (value < 1)
				{
					throw new ArgumentException(string.Format(Resources.SizeTooSmall, 1), "value");
				}

				if (value > this.appKeysCount)
				{
					var table = this.AppKeys.ToList();
					table.AddRange(Enumerable.Repeat(new SecurityDataKeyEntry(), value - this.appKeysCount));
					this.AppKeys = table;
				}
				else
				{
					this.AppKeys = this.AppKeys.Take(value);
				}

				this.ActivePage.RecalculateCrc();
			}
		}

		[CustomDataSerializer(typeof(SecurityDataLogTableSerializer))]
		public IEnumerable<SecurityDataLoggingInfo> LoggingInfo
		{
			get
			{
				var result = new List<SecurityDataLoggingInfo>();
				var source = this.ActivePage.Data.Skip(this.loggingInfoRawDataOffset).Take(this.loggingInfoCount * 4).ToArray();

				for (int i = 0; i < (this.loggingInfoCount * 4); i += 4)
				{
					result.Add(SecurityDataLoggingInfo.FromBytes(source.GetRange(i, 4).ToArray()));
				}

				return result;
			}
			set
			{
				if (value == null)
				{
					throw new ArgumentNullException("value");
				}

				var oldLogginInfoCount = this.loggingInfoCount;
				this.loggingInfoCount = value.Count();

				var list = new List<byte>();
				foreach (var entry in value)
				{
					list.AddRange(entry.ToBytes());
				}

				// Logging records are 4 bytes, so 10 entries take 40 bytes at
				// loggingInfoRawDataOffset.
				this.ActivePage.ReplaceRange(this.loggingInfoRawDataOffset, oldLogginInfoCount * 4, list);

				if (oldLogginInfoCount != this.loggingInfoCount)
				{
					this.PayloadSize = this.ActivePage.Data.Skip(this.commonSecretsRawDataOffset).Count();
					this.ResizeInactivePages(oldLogginInfoCount, this.loggingInfoCount, this.loggingInfoRawDataOffset, 4);
					this.RecalculateOffsets();
				}

				this.ActivePage.RecalculateCrc();
			}
		}

		public int LoggingInfoCount
		{
			get
			{
				return this.loggingInfoCount;
			}
			set
			{
				if (value < 1)
				{
					throw new ArgumentException(string.Format(Resources.SizeTooSmall, 1), "value");
				}

				if (value > this.loggingInfoCount)
				{
					var table = this.LoggingInfo.ToList();
					table.AddRange(Enumerable.Repeat(new SecurityDataLoggingInfo(), value - this.loggingInfoCount));
					this.LoggingInfo = table;
				}
				else
				{
					this.LoggingInfo = this.LoggingInfo.Take(value);
				}

				this.ActivePage.RecalculateCrc();
			}
		}

		public byte[] TempAppSharedKey
		{
			get
			{
				// The shared key sits after the logging table; with the default counts that is
				// offset 318, ending at byte 334, which equals 8 header bytes plus 326.
				return this.ActivePage.Data.Skip(this.sharedKeyRawDataOffset).Take(SharedKeySizeInBytes).ToArray();
			}
			set
			{
				if (value == null)
				{
					throw new ArgumentNullException("value");
				}

				if (value.Length != SharedKeySizeInBytes)
				{
					throw new ArgumentException(string.Format(Resources.LengthMismatch, SharedKeySizeInBytes), "value");
				}

				this.ActivePage.ReplaceRange(this.sharedKeyRawDataOffset, SharedKeySizeInBytes, value);
				this.ActivePage.RecalculateCrc();
			}
		}

		protected IEnumerable<SecurityDataPage> Pages { get; set; }

		protected SecurityDataPage ActivePage
		{
			get
			{
				// Throws when no page reports IsActive, so callers that reach this need at least
				// one active page.
				return this.Pages.First(p => p.IsActive);
			}
		}

		protected virtual int DefaultPayloadSize
		{
			get
			{
				return 326;
			}
		}

		protected virtual int ConfiguredPayloadSize
		{
			get
			{
				// With the default counts: 18*10 + 18*5 + 4*10 + 16 = 326, which matches
				// DefaultPayloadSize.
				return 18 * this.commonSecretsCount + 18 * this.appKeysCount + 4 * this.loggingInfoCount + SharedKeySizeInBytes;
			}
		}

		public LightWeightSecurityDataAreaItem()
			: this(LayoutItemDisplayName, InitialLayoutAddress, DefaultSizeInBytes, CrcRequested)
		{
		}

		protected LightWeightSecurityDataAreaItem(string name, int address, int size, bool isCrcRequested)
			: base(name, address, size, isCrcRequested)
		{
			// The default page is created with Version 0xFFFF and gets Version 0 here before
			// PageCount duplicates it into the second page. The counts are set after that, and the
			// offsets are computed last from those counts.
			this.Pages = new List<SecurityDataPage>
			{
				this.CreateDefaultPage()
			};

			this.Pages.ElementAt(0).Version = 0;
			this.PageCount = DefaultPageCount;
			this.commonSecretsCount = CommonSecretsDefaultCount;
			this.appKeysCount = AppKeysDefaultCount;
			this.loggingInfoCount = LoggingInfoDefaultCount;

			this.RecalculateOffsets();
		}

		public override void Read(Channel channel)
		{
			if (channel == null)
			{
				throw new ArgumentNullException("channel");
			}

			// Page n is read at StartAddress + n * FlashPageSize; SetupPages then resolves which
			// page is active.
			var address = this.StartAddress;
			foreach (var page in this.Pages)
			{
				page.ReadPage(channel, address, this.MemorySpace);
				address += this.StorageLayout.Platform.FlashPageSize;
			}

			this.SetupPages();
		}

		private void SetupPages()
		{
			// An empty page list leaves nothing to resolve and also skips the payload size check
			// below.
			if (this.Pages.Any() == false)
			{
				return;
			}

			// When no page is active, the first page is given Version 0 and the payload size
			// expected from the current counts.
			if (this.Pages.All((p) => p.IsActive == false))
			{
				this.Pages.First().Version = 0;
				this.Pages.First().PayloadSize = this.ConfiguredPayloadSize;
			}
			else
			{
				// Active pages are ordered by LastVersionByte, highest first. Normally the highest
				// is the newest; if the highest is 0xFE and the lowest is 0x01, the counter has
				// wrapped, so the second page is taken. For example, bytes [0xFE, 0x01] give the
				// 0x01 page.
				var serveralIsActivePages = this.Pages.Where((p) => p.IsActive).OrderByDescending((p) => p.LastVersionByte);
				if (serveralIsActivePages.Count() > 1)
				{
					var first = serveralIsActivePages.First();
					var last = serveralIsActivePages.Last();
					var newest = first;
					if (first.LastVersionByte == 0xFE && last.LastVersionByte == 0x01)
					{
						newest = serveralIsActivePages.ElementAt(1);
					}

					foreach (var p in serveralIsActivePages)
					{
						if (p != newest)
						{
							// Every active page other than the newest gets Version 0xFFFF, the
							// same value that default and duplicated pages start with.
							p.Version = 0xFFFF;
						}
					}
				}
			}

			// A header whose payload size differs from the configured table sizes fails the read
			// with FirmwareException.
			if (this.ConfiguredPayloadSize != this.ActivePage.PayloadSize)
			{
				throw new FirmwareException("Expected a payload of {0} bytes but the active header stated {1}", this.ConfiguredPayloadSize, this.ActivePage.PayloadSize);
			}
		}

		public override void Write(Channel channel)
		{
			if (channel == null)
			{
				throw new ArgumentNullException("channel");
			}

			var address = this.StartAddress;
			foreach (var page in this.Pages)
			{
				page.WritePage(channel, address, this.MemorySpace);
				address += this.StorageLayout.Platform.FlashPageSize;
			}
		}

		public override void BeforeWrite()
		{
			// The CRC is refreshed first so that the bytes copied into the item at offset 0
			// include a current checksum.
			ActivePage.RecalculateCrc();
			this.SetRange(0, this.ActivePage.Data.ToArray());
		}

		private void ResizeInactivePages(int oldCount, int newCount, int offset, int entrySize)
		{
			foreach (var p in this.Pages.Where(p => !p.IsActive))
			{
				// offset is the resized table's own offset, which does not move when its own count
				// changes. That lets this run before RecalculateOffsets.
				var entries = p.Data.Skip(offset).Take(oldCount * entrySize).ToList();
				if (oldCount < newCount)
				{
					// New slots on inactive pages are filled with 0xFF, so their entries read as
					// empty.
					entries.AddRange(Enumerable.Repeat((byte)0xFF, ((newCount - oldCount) * entrySize)));
					p.ReplaceRange(offset, oldCount * entrySize, entries);
				}
				else
                {
					p.ReplaceRange(offset, oldCount * entrySize, entries.Take(newCount * entrySize));
				}

				p.PayloadSize = this.ActivePage.PayloadSize;
			}
		}

		protected virtual void RecalculateOffsets()
		{
			// 8 is the header length: 4 magic bytes, 2 version bytes and 2 payload size bytes.
			commonSecretsRawDataOffset = 8;
			appKeysRawDataOffset = commonSecretsRawDataOffset + 18 * commonSecretsCount;
			loggingInfoRawDataOffset = appKeysRawDataOffset + 18 * appKeysCount;
			sharedKeyRawDataOffset = loggingInfoRawDataOffset + 4 * loggingInfoCount;
		}

		private SecurityDataPage CreateDefaultPage()
		{
			var data = new List<byte>();

			data.AddRange(new byte[] { 0xAC, 0x6B, 0x91, 0x6E });    //Magic
			data.AddRange(new byte[] { 0xFF, 0xFF });    //Version
			// The payload size is stored as a two-byte ushort from BitConverter, so it uses the
			// machine's byte order.
			data.AddRange(BitConverter.GetBytes((ushort)DefaultPayloadSize));    //PayloadSize
			data.AddRange(Enumerable.Repeat((byte)0xFF, DefaultPayloadSize));


			return new SecurityDataPage(data)
			{
				Version = 0xFFFF,
			};
		}

		private SecurityDataPage DuplicateActivePage()
		{
			// ActivePage throws rather than returning null, so the missing-page case surfaces from
			// that call.
			if (ActivePage == null)
			{
				throw new FirmwareException("There is no active page.");
			}

			var data = new byte[ActivePage.Data.Count()];
			ActivePage.Data.ToArray().CopyTo(data, 0);

			var page = new SecurityDataPage(data);
			page.Version = 0xFFFF;
			page.PayloadSize = 0xFFFF;
			return page;
		}

		public TokenBaseKey GenerateTokenBaseKey()
		{
			return this.GenerateTokenBaseKey(reuse: false);
		}

		public TokenBaseKey GenerateTokenBaseKey(bool reuse)
		{
			var index = 0;

			var usedEntries = UsedCommonSecret.ToArray();
			// With reuse, the used entry with the smallest HistoryList is taken; since each insert
			// resets the new entry to 0 and ages the others, that is the most recently inserted
			// one. Otherwise a fresh secret is inserted.
			if (reuse && usedEntries.Any())
			{
				index = usedEntries.First(entry => entry.HistoryList == usedEntries.Min(e => e.HistoryList)).Index;
			}
			else
			{
				index = InsertNewCommonSecret();
			}

			var key = GenerateTokenBaseKey(index);

			return new TokenBaseKey
			{
				Index = index,
				Key = key
			};
		}

		private byte[] GenerateTokenBaseKey(int index)
		{
            var entry = CommonSecret.FirstOrDefault(e => e.Index == index);

            if(entry == null)
            {
                throw new FirmwareException("There is no common secret with the index " + index.ToString());
            }

			var tempKey = new byte[] { 0x74, 0x6F, 0x6B, 0x65, 0x6e, 0x42, 0x61, 0x73, 0x65, 0x4B, 0x65, 0x79 }; // tokenBaseKey
			// The entry key plus a fixed 12-byte suffix is hashed, giving a 32-byte key.
			var bytes = new List<byte>(entry.Key.ToArray());
			bytes.AddRange(tempKey);

			var hash = SHA256.Create();
			hash.Initialize();
			return hash.ComputeHash(bytes.ToArray());
		}

		private int InsertNewCommonSecret()
		{
			var workingSecretTable = this.CommonSecret.ToArray();

			var key = new byte[SharedKeySizeInBytes];
			random.GetBytes(key);

			// usedEntries is a lazy query over workingSecretTable, so the Count and Contains calls
			// further down run it again after the HistoryList increments.
			var usedEntries = workingSecretTable.Where(entry => entry.HistoryList != 0xFF);

			var index = (byte)0;

			if (usedEntries.Any())
			{
				// choose the next free index after the highest used one
				var freeIndex = usedEntries.Max(entry => entry.Index);
				index = freeIndex;
				// The search starts at the highest used index and steps forward until it finds a
				// free one, wrapping to 0 at 0xFF so that 0xFF is never assigned. For example,
				// used indices 3 and 4 give 5.
				while (usedEntries.Any(entry => entry.Index == index))
				{
					index++;
					if (index == 0xFF)
					{
						index = 0;
					}
				}
			}

			// Every used entry ages by one, so HistoryList orders the entries from newest (0) to
			// oldest.
			foreach (var entry in usedEntries)
			{
				entry.HistoryList++;
			}

			SecurityDataKeyEntry selectedEntry;

			if (usedEntries.Count() != this.commonSecretsCount)
			{
				// select first empty entry
				selectedEntry = workingSecretTable.First(entry => !usedEntries.Contains(entry));
			}
			else
			{
				// select entry with highest history
				selectedEntry = workingSecretTable.First(entry => entry.HistoryList == workingSecretTable.Max(h => h.HistoryList));

			}

			// update entry and commit
			selectedEntry.Index = index;
			selectedEntry.HistoryList = 0;
			selectedEntry.Key = key;

			// The entries in workingSecretTable were changed in place; assigning the array back
			// serializes it into the active page and recomputes the CRC.
			this.CommonSecret = workingSecretTable;

			return index;
		}
    }
}

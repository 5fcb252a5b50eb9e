namespace CyveZo.Ratatosk.NvramLayout
{
	using System;
	using System.Collections.Generic;
	using System.Data;
	using System.Linq;
	using System.Globalization;

	using Properties;

	/// <summary>
	/// <c>InternalHardwareDataItem</c> represents the 'INTERNAL_HARDWARE_DATA' data block (dynamic) in NVRAM.
	/// </summary>
	public abstract class InternalHardwareDataItem : FixedSizeLayoutItem
	{
		private Firmware firmware;
		private HardwareConfiguration hardwareConfiguration;
		private HardwareConfiguration32 hardwareConfiguration32;
		private HardwareConfigurationInt16Array hardwareConfigurationInt16Array;
		private readonly HardwareConfigurationAspect hardwareConfigurationAspect;

		private InternalHardwareConfiguration internalHardwareConfiguration;

		/// <summary>
		/// Gets or sets the dictionary of configuration items (hardware e.g. "VIN_SENSE", value). This property is only used by the Compiler to write folder mode tasks into the firmware.
		/// </summary>
		public virtual HardwareConfiguration HardwareConfiguration
		{
			get
			{
				if (this.hardwareConfiguration == null)
				{
					this.Create();
				}

				return this.hardwareConfiguration;
			}

			set
			{
				this.hardwareConfiguration = value;
			}
		}

		/// <summary>
		/// Gets or sets the dictionary of configuration items (hardware e.g. "VIN_SENSE", value). This property is only used by the Compiler to write folder mode tasks into the firmware.
		/// </summary>
		public virtual HardwareConfiguration32 HardwareConfiguration32
		{
			get
			{
				// This checks the 16-bit dictionary rather than its own field, so a null 32-bit
				// dictionary is returned without rebuilding.
				if (this.hardwareConfiguration == null)
				{
					this.Create();
				}

				return this.hardwareConfiguration32;
			}

			set
			{
				this.hardwareConfiguration32 = value;
			}
		}

		/// <summary>
		/// Gets or sets the dictionary of configuration items (hardware e.g. "VIN_SENSE", value). This property is only used by the Compiler to write folder mode tasks into the firmware.
		/// </summary>
		public virtual HardwareConfigurationInt16Array HardwareConfigurationInt16Array
		{
			get
			{
				if (this.hardwareConfiguration == null)
				{
					this.Create();
				}

				return this.hardwareConfigurationInt16Array;
			}

			set
			{
				this.hardwareConfigurationInt16Array = value;
			}
		}

		/// <summary>
		/// Gets or sets the internal firmware.
		/// </summary>
		/// <value>
		/// The internal firmware.
		/// </value>
		public virtual Firmware Firmware
		{
			get
			{
				return this.firmware;
			}

			set
			{
				// must reset HardwareConfiguration when the firmware changes
				if (this.firmware != null && this.firmware.Name != value.Name)
				{
					this.hardwareConfiguration = null;
				}

				this.firmware = value;
				this.internalHardwareConfiguration = new InternalHardwareConfiguration(this.firmware, this.hardwareConfigurationAspect);

				// The dictionaries are rebuilt when they are empty or were cleared by a change of
				// firmware name; a same-named firmware keeps existing edits.
				if (this.hardwareConfiguration == null || !this.hardwareConfiguration.Any())
				{
					this.Create();
				}
			}
		}

		/// <summary>
		/// Gets a value indicating whether this instance is calibration.
		/// </summary>
		/// <value>
		/// <c>true</c> if this instance is calibration; otherwise, <c>false</c>.
		/// </value>
		public virtual Boolean IsCalibration => false;

		/// <summary>
		/// Initializes a new instance of the <see cref="InternalHardwareDataItem"/> class. For the default constructor when used by the Compiler. The Firmware property must be set.
		/// </summary>
		private InternalHardwareDataItem()
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="InternalHardwareDataItem"/> class.
		/// </summary>
		/// <param name="name">The name.</param>
		/// <param name="startAddress">The start address.</param>
		/// <param name="length">The length.</param>
		/// <param name="aspect">The aspect.</param>
		internal InternalHardwareDataItem(String name, Int32 startAddress, Int16 length, HardwareConfigurationAspect aspect)
			: base(name, startAddress, length)
		{
			this.IgnoreCrc = true;
			// Size is reduced to the base class minimum; the data written later by BeforeWrite
			// starts at offset 0.
			this.Size = this.MinimumSize;

			// we don't use these dictionaries when reading from the firmware
			this.hardwareConfiguration = null;
			this.hardwareConfiguration32 = null;
			this.hardwareConfigurationInt16Array = null;
			this.hardwareConfigurationAspect = aspect;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="InternalHardwareDataItem"/> class.
		/// </summary>
		/// <param name="name">The name.</param>
		/// <param name="startAddress">The start address.</param>
		/// <param name="length">The length.</param>
		/// <param name="fw">The firmware.</param>
		/// <param name="aspect">The aspect.</param>
		internal InternalHardwareDataItem(String name, Int32 startAddress, Int16 length, Firmware fw, HardwareConfigurationAspect aspect)
			: this(name, startAddress, length, aspect)
		{
			if (fw == null)
			{
				throw new ArgumentNullException(nameof(fw));
			}
			this.Firmware = fw;
		}

		private InternalHardwareDataItem(DataRow row)
			: base(row)
		{
		}

		private void Create()
		{
			// Without a firmware there is nothing to build from, so all three dictionaries stay
			// null and the getters return null.
			if (this.firmware == null)
			{
				this.hardwareConfiguration = null;
				this.hardwareConfiguration32 = null;
				this.hardwareConfigurationInt16Array = null;
				return;
			}

			if (this.internalHardwareConfiguration == null)
			{
				this.internalHardwareConfiguration = new InternalHardwareConfiguration(this.firmware, this.hardwareConfigurationAspect);
			}

			this.hardwareConfiguration = this.internalHardwareConfiguration.Create();
			var config32 = this.internalHardwareConfiguration.Create32();

			// An empty 32-bit or Int16-array result is stored as null, so callers and
			// GetFormatedAsChunks see null rather than an empty dictionary.
			if ((config32 != null) && config32.Count > 0)
			{
				this.hardwareConfiguration32 = config32;
			}
			else
			{
				this.hardwareConfiguration32 = null;
			}

			var configInt16Array = this.internalHardwareConfiguration.CreateInt16Array();

			if ((configInt16Array != null) && configInt16Array.Count > 0)
			{
				this.hardwareConfigurationInt16Array = configInt16Array;
			}
			else
			{
				this.hardwareConfigurationInt16Array = null;
			}
		}

		/// <summary>
		/// Gets the internal hardware data formatted as chunks.
		/// </summary>
		/// <returns></returns>
		public Byte[] GetFormatedAsChunks()
		{
			// Blocks are added in a fixed order of 16-bit, then 32-bit, then Int16 array, and
			// CreateFromChunks reads the three kinds back from the same list.
			var memoryBlocks = new List<MemoryBlock>();

			if (this.hardwareConfiguration != null)
			{
				memoryBlocks.AddRange(this.internalHardwareConfiguration.FormatIntoMemoryBlocks(this.hardwareConfiguration));
			}

			if (this.hardwareConfiguration32 != null)
			{
				memoryBlocks.AddRange(this.internalHardwareConfiguration.FormatIntoMemoryBlocks(this.hardwareConfiguration32));
			}

			if (this.hardwareConfigurationInt16Array != null)
			{
				memoryBlocks.AddRange(this.internalHardwareConfiguration.FormatIntoMemoryBlocks(this.hardwareConfigurationInt16Array));
			}

			// This needs internalHardwareConfiguration, which is only set once a firmware has been
			// assigned.
			return this.internalHardwareConfiguration.Format(memoryBlocks);
		}

		/// <summary>
		/// Creates from chunks.
		/// </summary>
		/// <param name="data">The data.</param>
		public void CreateFromChunks(Byte[] data)
		{
			var chunkedBlocks = this.internalHardwareConfiguration.ParseIntoMemoryBlocks(data);

			this.hardwareConfiguration = this.internalHardwareConfiguration.Parse16(chunkedBlocks);
			this.hardwareConfiguration32 = this.internalHardwareConfiguration.Parse32(chunkedBlocks);
			this.hardwareConfigurationInt16Array = this.internalHardwareConfiguration.ParseInt16Array(chunkedBlocks);
		}

		/// <summary>
		/// Befores the write.
		/// </summary>
		public override void BeforeWrite()
		{
			// Chunks are written only when a firmware is known; otherwise the raw data is written
			// as it stands.
			if (this.firmware != null)
			{
				var chunkedBlocks = this.GetFormatedAsChunks();
				this.SetRange(0, chunkedBlocks);
			}

			base.BeforeWrite();
		}
		/// <summary>
		/// Afters the read.
		/// </summary>
		public override void AfterRead()
		{
			// The base read fills RawData first, and the chunks are then parsed from it.
			base.AfterRead();

			if (this.firmware != null)
			{
				this.CreateFromChunks(this.RawData);
			}
		}

		public override IEnumerable<KeyValuePair<String, Object>> GetCustomData()
		{
			// The Int16-array dictionary is left out of the custom data, so it does not take part
			// in the key/value round trip.
			return base.GetCustomData().Where(p => !(p.Value is HardwareConfigurationInt16Array));
		}

		/// <summary>
		/// Sets the custom data that will participate in updating the memory content. The data is passed as a key/value pair where the 
		/// key indicates which part of the internal data structure must be set and the value indicates the actual data in a hashkey format
		/// (<c>"<1st key>=<1st value>,<2nd key>=<2nd value>,&#8230;"</c>).
		/// </summary>
		/// <param name="data">The data to be set.</param>
		/// <exception cref="CyveZo.Ratatosk.BadDataException">The data with the key ='" + 1st key + "' and value '" + 1st value + "' could not be converted from the database.</exception>
		public override void SetCustomData(IEnumerable<KeyValuePair<String, String>> data)
		{
			// Keys naming the configuration dictionaries are handled here; all other keys go to
			// the base class.
			var configNames = new[] { nameof(this.HardwareConfiguration), nameof(this.HardwareConfiguration32) };
			var totalSet = data.ToList();

			var filteredDataToBeSent = totalSet.Where(p => !configNames.Contains(p.Key)).ToList();
			base.SetCustomData(filteredDataToBeSent);

			// When there are no configuration keys, the method returns early as there is nothing
			// more to apply.
			if (!totalSet.Any(p => configNames.Contains(p.Key)))
			{
				return;
			}

			foreach (var dataPerConfigName in (from p in totalSet where configNames.Contains(p.Key) select (p.Value)).ToList())
			{
				foreach (var item in dataPerConfigName.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
				{
					// Each item must have the form key=value; an item without '=' or with an empty
					// value makes kvp[1] throw.
					var kvp = item.Split(new[] { '=' }, StringSplitOptions.RemoveEmptyEntries);
					var key = kvp[0].Trim();
					var value = kvp[1].Trim();

					if (this.HardwareConfiguration.ContainsKey(key))
					{
						// Values are hexadecimal without a "0x" prefix, for example "7FFF" parses
						// to 32767.
						this.HardwareConfiguration[key] = Int16.Parse(value, NumberStyles.AllowHexSpecifier);
					}
					else if (this.HardwareConfiguration32 != null && this.HardwareConfiguration32.ContainsKey(key))
					{
						this.HardwareConfiguration32[key] = Int32.Parse(value, NumberStyles.AllowHexSpecifier);
					}
					else
					{
						// A key found in neither dictionary stops processing; entries applied
						// before it stay set.
						throw new BadDataException("The data with the key ='" + key + "' and value '" + value + "' could not be converted from the database.");
					}
				}
			}
		}

		/// <summary>
		/// Overriden read method to swap the first word in the hardware configuration 32.
		/// </summary>
		/// <param name="channel">The communication channel.</param>
		public override void Read(Channel channel)
		{
			base.Read(channel);

			// hw configuration 32 is optional
			if (this.HardwareConfiguration32 == null || this.HardwareConfiguration32.Count == 0)
			{
				return;
			}

			// The keys are copied to a list first because the loop assigns into the same
			// dictionary.
			foreach (var key in this.HardwareConfiguration32.Keys.ToList())
			{
				var value = this.HardwareConfiguration32[key];

				// swap the upper and lower byte: this is due to the 16-bit word being written across a 32-bit word boundary check ch5544 for more details.
				this.HardwareConfiguration32[key] = ExConversions.SwapUpperAndLower16Bits(value);
			}
		}
	}
}

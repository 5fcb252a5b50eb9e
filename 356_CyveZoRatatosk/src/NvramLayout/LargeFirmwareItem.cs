namespace CyveZo.Ratatosk.NvramLayout
{
	using System;
	using System.Diagnostics;

	using Properties;
	/// <summary>
	/// <c>LargeFirmwareItem</c> represents the BOOT and APPLICATION section in the 130A firmware. This uses an ID value with 2 Bytes.
	/// </summary>
	public class LargeFirmwareItem : FirmwareItem
	{
		/// <summary>
		/// Gets the maximum number of bytes for Length / Id / Crc fields. Default implementation is 2. Mainly for 130A, where this is 4.
		/// </summary>
		/// <value>
		/// The maximum length of the number of bytes for Length field.
		/// </value>
		protected override Int32 NumberOfBytesForLength => 4;

		/// <summary>
		/// Initializes a new instance of the <see cref="LargeFirmwareItem"/> class.
		/// </summary>
		public LargeFirmwareItem()
			: this("LargeFirmwareItem", 0, 38, false, true, true, IntegrityCheckAlgorithm.SHA3_256)
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="LargeFirmwareItem"/> class.
		/// </summary>
		/// <param name="name">Layout Item name.</param>
		/// <param name="startAddress">Start Address in NVRam.</param>
		/// <param name="initialSize">Initial Size in Bytes.</param>
		public LargeFirmwareItem(String name, Int32 startAddress, Int32 initialSize)
			: this(name, startAddress, initialSize, false, true, true, IntegrityCheckAlgorithm.SHA3_256)
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="LargeFirmwareItem"/> class.
		/// </summary>
		/// <param name="name">Layout Item name.</param>
		/// <param name="startAddress">Start Address in NVRam.</param>
		/// <param name="initialSize">Initial Size in Bytes.</param>
		/// <param name="ignoreCrc">if set to <c>true</c> [ignore CRC].</param>
		/// <param name="includeLength">if set to <c>true</c> [include length].</param>
		/// <param name="includeIntegrityCheckAlgorithm">if set to <c>true</c> [include integrity check algorithm].</param>
		/// <param name="integrityCheckAlgorithm">The algorithm.</param>
		public LargeFirmwareItem(String name, Int32 startAddress, Int32 initialSize, Boolean ignoreCrc, Boolean includeLength, Boolean includeIntegrityCheckAlgorithm, IntegrityCheckAlgorithm integrityCheckAlgorithm = IntegrityCheckAlgorithm.SHA3_256)
			: base(name, startAddress, initialSize, ignoreCrc, includeLength, includeIntegrityCheckAlgorithm, integrityCheckAlgorithm)
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="LargeFirmwareItem"/> class.
		/// </summary>
		/// <param name="fw">The firmware.</param>
		/// <exception cref="System.ArgumentNullException">fw</exception>
		public LargeFirmwareItem(Firmware fw)
			: this()
		{
			if (fw == null)
			{
				throw new ArgumentNullException(nameof(fw));
			}

			// The processor type is taken from the firmware before the Firmware property is set.
			this.ProcessorType = fw.ProcessorType;
			this.Firmware = fw;
		}

		/// <summary>
		/// Returns a <see cref="System.String" /> that represents this instance.
		/// </summary>
		/// <returns>
		/// A <see cref="System.String" /> that represents this instance.
		/// </returns>
		[DebuggerNonUserCode]
		public override String ToString()
		{
			if (this.InternalFirmware != null)
			{
				// The address prints as 6 hex digits and the size as 4; larger values just print
				// wider.
				return "{" + String.Format("'{0}',0x{1:x6},0x{2:x4}", this.InternalFirmware.Name, this.StartAddress, this.Size) + "}";
			}

			return "{<null>}";
		}
	}
}

/*
 * Maps a 2048-byte fixed-size layout block onto four packed fields: a 32-bit end time, its
 * 128-byte signature, a price point of up to three ASCII characters, and that price point's
 * signature. Each property reads or writes the base class's raw data at a constant offset. The
 * constructor fills every field with defaults.
 */
namespace CyveZo.Ratatosk.NvramLayout
{
	using System;
	using System.Linq;
	using System.Text;

	using Properties;

	/// <summary>
	/// <c>HIConfigureLayoutItem</c> represents the HIConfigure field in the 130A firmware.
	/// </summary> 
	public class HIConfigureLayoutItem : FixedSizeLayoutItem
	{
		private const string LayoutItemDisplayName = "HIConfigureSecureItem";

		private const Int32 InitialLayoutAddress = 0;
		private const Int32 DefaultSizeInBytes = 2048;
		private const Int32 SignatureSizeInBytes = 128;
		private const Int32 PricePointSizeInBytes = 3;

		private const Boolean NoCrc = true;

		private const Int32 EndTimeRawDataOffset = 0;
		private const Int32 EndTimeRawDataSize = sizeof(Int32);

		/// <summary>
		/// The offsets chain one after another: end time at bytes 0–3, its signature at 4–131, the
		/// price point at 132–134 and its signature at 135–262.
		/// </summary>
		private const Int32 EndTimeSignatureRawDataOffset = EndTimeRawDataOffset + EndTimeRawDataSize;

		private const Int32 PricePointRawDataOffset = EndTimeSignatureRawDataOffset + SignatureSizeInBytes;

		private const Int32 PricePointSignatureRawDataOffset = PricePointRawDataOffset + PricePointSizeInBytes;

		private readonly Encoding asciiEncoder;

		/// <summary> Gets or sets the end time. </summary>
		public Int32 EndTime
		{
			get { return this.GetInt32(EndTimeRawDataOffset); }
			set { this.SetData(EndTimeRawDataOffset, value); }
		}

		/// <summary> Signature for <see cref="EndTime"/>. </summary>
		public Byte[] EndTimeSignature
		{
			get { return this.GetRange(EndTimeSignatureRawDataOffset, SignatureSizeInBytes); }
			set
			{
				if (value == null)
				{
					throw new ArgumentNullException(nameof(value), nameof(this.EndTimeSignature));
				}

				// Any length other than 128 is rejected, so a write never spills into the
				// neighbouring price point bytes.
				if (value.Count() != SignatureSizeInBytes)
				{
					throw new ArgumentException(String.Format(Resources.LengthMismatch, SignatureSizeInBytes), nameof(value));
				}

				this.SetRange(EndTimeSignatureRawDataOffset, value.ToArray());
			}
		}

		/// <summary> Raw data for <see cref="PricePoint"/>. </summary>
		public String PricePoint
		{
			get
			{
				// Zero bytes are dropped wherever they occur, so the setter's padding vanishes on
				// read: stored bytes 'A',0,0 come back as "A".
				var data = this.GetRange(PricePointRawDataOffset, PricePointSizeInBytes).Where(b => b != 0).ToArray();
				return new String(this.asciiEncoder.GetChars(data));
			}

			set
			{
				if (value == null)
				{
					throw new ArgumentNullException(nameof(value));
				}

				// This limit counts characters. The exception fallback makes GetBytes throw on any
				// non-ASCII character, so each character becomes exactly one byte.
				if (value.Length > PricePointSizeInBytes)
				{
					throw new ArgumentException(String.Format(Resources.SizeTooBig, PricePointSizeInBytes + " characters"), nameof(value));
				}

				var result = this.asciiEncoder.GetBytes(value);
				// The value is padded with zeros to exactly three bytes: "A" becomes 41 00 00,
				// while "NIL" needs no padding.
				result = result.Concat(Enumerable.Repeat((Byte)0, PricePointSizeInBytes - result.Length)).ToArray();
				this.SetRange(PricePointRawDataOffset, result);
			}
		}

		/// <summary> Signature for <see cref="PricePoint"/>. </summary>
		public Byte[] PricePointSignature
		{
			get { return this.GetRange(PricePointSignatureRawDataOffset, SignatureSizeInBytes); }
			set
			{
				if (value == null)
				{
					throw new ArgumentNullException(nameof(value));
				}

				if (value.Count() != SignatureSizeInBytes)
				{
					throw new ArgumentException(String.Format(Resources.LengthMismatch, SignatureSizeInBytes), nameof(value));
				}

				this.SetRange(PricePointSignatureRawDataOffset, value.ToArray());
			}
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="HIConfigureLayoutItem"/> class.
		/// </summary>
		public HIConfigureLayoutItem()
			: base(LayoutItemDisplayName, InitialLayoutAddress, DefaultSizeInBytes, NoCrc)
		{
			// This must be assigned before PricePoint is set below, because that setter encodes
			// through this encoder.
			this.asciiEncoder = Encoding.GetEncoding("us-ascii", new EncoderExceptionFallback(), new DecoderExceptionFallback());

			this.EndTime = 0;
			this.EndTimeSignature = Enumerable.Repeat((Byte)0, SignatureSizeInBytes).ToArray();

			this.PricePoint = "NIL";
			this.PricePointSignature = Enumerable.Repeat((Byte)0, SignatureSizeInBytes).ToArray();
		}
	}
}

/*
 * Base class for listeners that turn six-byte IMC packets into measurement data. Each packet holds
 * three 16-bit values read with BitConverter: frequency in bytes 0–1, input in 2–3 and output in
 * 4–5. A frequency equal to the sentinel, with input and output both 1 or both 2, marks the end of
 * a measurement or the end of a sweep. UpdateState stops the current listener and returns a new
 * one for the next mode on the same IMC client, so callers must replace their reference with the
 * returned instance.
 */
using System.Linq;
using PrileNor;
using CyveZo.Fuse.Common.Validation;
using CyveZo.Fuse.Library.RealEarMeasurement.PublicApi.DataTransfer;
using CyveZo.Fuse.Library.RealEarMeasurement.PublicApi.Enums;

namespace CyveZo.Fuse.Library.RealEarMeasurement.Common
{
    /// <summary>
    /// Encapsulated behavior for listening to Auricalplus IMC data
    /// </summary>
    internal abstract class ImcDataListener
	{
		private readonly IMCClientCtrl _ImcClient;
		private readonly ArgumentValidator _Validator = new ArgumentValidator();
		public const int EndOfMeasurement = 1;
		/// <summary>
		/// Each decoder also returns this value when its field can't be read, so a short or null
		/// packet decodes to the same frequency the device uses in its end markers.
		/// </summary>
		public const int EndOfMeasurementFrequency = -32767;
		public const int EndOfSweep = 2;

		/// <summary>
		/// Determines whether this instance is left side measurement.
		/// </summary>
		/// <returns>a default true</returns>
		public abstract bool IsLeftSideMeasurement { get; }

		/// <summary>
		/// Initializes a new instance of the <see cref="ImcDataListener"/> class.
		/// </summary>
		internal ImcDataListener() : this(new IMCClientCtrl()) { }

		protected internal ImcDataListener(IMCClientCtrl imcClient)
		{
			_Validator.VerifyNonNull(imcClient);
			_ImcClient = imcClient;
		}

		internal ImcDataListener UpdateState(MeasurementMode mode)
		{
			// StopListening runs first so the old listener is finished before its replacement is
			// used. Fourier and Insertion both get a FourierListener, while None and any mode not
			// listed yield null.
			StopListening();

			switch (mode)
			{
				case MeasurementMode.Sweep:
					return new SweepListener(_ImcClient);
				case MeasurementMode.Fourier:
				case MeasurementMode.Insertion:
					return new FourierListener(_ImcClient);
				case MeasurementMode.None:
				default:
					return null;
			}
		}

		internal abstract void StopListening();
		internal abstract void DataReady(object data);
		internal abstract MeasurementData GetData();
		internal abstract MeasurementData GetLeftData();
		internal abstract MeasurementData GetRightData();
		protected PrileNor.IMCClientCtrl ImcClient { get { return _ImcClient; } }
		protected ArgumentValidator Validator { get { return _Validator; } }

		protected static int GetOutput(byte[] data)
		{
			try
			{
				// If Skip/Take leaves fewer than two bytes, or the array is null, an exception is
				// thrown here and caught below.
				return System.BitConverter.ToInt16(data.Skip(4).Take(2).ToArray(), 0);
			}
			catch
			{
				return EndOfMeasurementFrequency;
			}
		}

		protected static int GetInput(byte[] data)
		{
			try
			{
				return System.BitConverter.ToInt16(data.Skip(2).Take(2).ToArray(), 0);
			}
			catch
			{
				return EndOfMeasurementFrequency;
			}
		}

		protected static int GetFrequency(byte[] data)
		{
			try
			{
				return System.BitConverter.ToInt16(data.Take(2).ToArray(), 0);
			}
			catch
			{
				return EndOfMeasurementFrequency;
			}
		}

		protected static bool IsEndOfMeasurement(byte[] data)
		{
			if (data == null)
				return true;

			var frequency = GetFrequency(data);
			var input = GetInput(data);
			var output = GetOutput(data);

			// For example, frequency -32767 with input 1 and output 1 ends the measurement, while
			// input 2 and output 2 only satisfy IsEndOfSweep.
			return frequency == EndOfMeasurementFrequency &&
				input == EndOfMeasurement &&
				output == EndOfMeasurement;
		}

		protected static bool IsEndOfSweep(byte[] data)
		{
			if (data == null)
				return true;

			var frequency = GetFrequency(data);
			var input = GetInput(data);
			var output = GetOutput(data);

			return frequency == EndOfMeasurementFrequency && 
				input == EndOfSweep && 
				output == EndOfSweep;
				
		}
	}
}

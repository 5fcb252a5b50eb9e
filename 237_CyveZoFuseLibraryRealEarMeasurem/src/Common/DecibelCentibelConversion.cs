using CyveZo.Fuse.Common;

namespace CyveZo.Fuse.Library.RealEarMeasurement.Common
{
	/// <summary>
	/// Utility class to compute centibel equivalent of decibels and vice versa.
	/// </summary>
	public static class DecibelCentibelConversion
	{
		private const int DecibelToCentibelFactor = 10;

        /// <summary>
        /// The enum's numeric value is treated as decibels; for example a value of 65 gives 650.
        /// </summary>
        public static int InputLevelToCentibels(InputLevels inputLevel)
		{
			return (int)inputLevel * DecibelToCentibelFactor;
		}

		/// <summary>
		/// converts decibels to centibels.
		/// </summary>
		/// <param name="decibels">The decibels.</param>
		/// <returns></returns>
		public static int DecibelToCentibels(int decibels)
		{
			// There is no overflow check; values beyond roughly ±214 million wrap.
			return decibels * DecibelToCentibelFactor;
		}
	}
}

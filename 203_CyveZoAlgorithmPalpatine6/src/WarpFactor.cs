namespace CyveZo.Algorithm.Palpatine6
{
	/// <summary>
	/// The all-pass warp factor of the filter bank for one audio bandwidth.
	/// </summary>
	public class WarpFactor
	{
		/// <summary>
		/// Gets or sets the audio bandwidth the factor is for.
		/// </summary>
		public string Bandwidth { get; set; }

		/// <summary>
		/// Gets or sets the warp factor.
		/// </summary>
		public double Factor { get; set; }
	}
}

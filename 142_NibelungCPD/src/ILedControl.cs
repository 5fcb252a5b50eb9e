namespace Nibelung.CPD
{
	/// <summary>
	/// Interface for controlling the leds of the device. 
	/// </summary>
	public interface ILedControl
	{
		/// <summary>
		/// Sets the patterns for the left and right led.
		/// </summary>
		void SetLeds(LedPattern left, LedPattern right);

		/// <summary>
		/// Sets the patterns for the left and right led.
		/// </summary>
		/// <param name="left"></param>
		/// <param name="right"></param>
		void SetLeds(LedPattern? left, LedPattern? right);

		/// <summary>
		/// Sets both leds with same pattern
		/// </summary>
		/// <param name="both">The pattern for both leds</param>
		void SetLeds(LedPattern both);

		/// <summary>
		/// Turns off both leds.
		/// </summary>
		void SetLedsOff();
	}
}

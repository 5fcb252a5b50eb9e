namespace CyveZo.XPlatform.Common
{
	/// <summary>
	/// The value is not the handle count: Standard2 is 1 and Standard20 is 13. Map to counts by
	/// name, never by number.
	/// </summary>
	public enum GainHandleOptions
	{
		Undefined = 0,

		/// <summary>
		/// 2 Gain Control handles
		/// </summary>
		Standard2 = 1,

		/// <summary>
		/// 3 Gain Control handles
		/// </summary>
		Standard3 = 2,

		/// <summary>
		/// 4 Gain Control handles
		/// </summary>
		Standard4 = 3,

		/// <summary>
		/// 6 Gain Control handles
		/// </summary>
		Standard6 = 4,

		/// <summary>
		/// 7 Gain Control handles
		/// </summary>
		Standard7 = 5,

		/// <summary>
		/// 8 Gain Control handles
		/// </summary>
		Standard8 = 6,

		/// <summary>
		/// 9 Gain Control handles
		/// </summary>
		Standard9 = 7,

		/// <summary>
		/// 10 Gain Control handles
		/// </summary>
		Standard10 = 8,

		/// <summary>
		/// 12 Gain Control handles
		/// </summary>
		Standard12 = 9,

		/// <summary>
		/// 14 Gain Control handles
		/// </summary>
		Standard14 = 10,

		/// <summary>
		/// 16 Gain Control handles
		/// </summary>
		Standard16 = 11,

		/// <summary>
		/// 17 Gain Control handles
		/// </summary>
		Standard17 = 12,

		/// <summary>
		/// 20 Gain Control handles
		/// </summary>
		Standard20 = 13,

		/// <summary>
		/// Extended 2 Gain Control handles
		/// </summary>
		Extended2 = 14,

		/// <summary>
		/// Extended 3 Gain Control handles
		/// </summary>
		Extended3 = 15,

		/// <summary>
		/// Extended 4 Gain Control handles
		/// </summary>
		Extended4 = 16,

		/// <summary>
		/// Extended 6 Gain Control handles
		/// </summary>
		Extended6 = 17,

		/// <summary>
		/// Extended 7 Gain Control handles
		/// </summary>
		Extended7 = 18,

		/// <summary>
		/// Extended 8 Gain Control handles
		/// </summary>
		Extended8 = 19,

		/// <summary>
		/// Extended 9 Gain Control handles
		/// </summary>
		Extended9 = 20,

		/// <summary>
		/// Extended 10 Gain Control handles
		/// </summary>
		Extended10 = 21,

		/// <summary>
		/// Extended 12 Gain Control handles
		/// </summary>
		Extended12 = 22,

		/// <summary>
		/// Extended 14 Gain Control handles
		/// </summary>
		Extended14 = 23,

		/// <summary>
		/// Extended 16 Gain Control handles
		/// </summary>
		Extended16 = 24,

		/// <summary>
		/// Extended 17 Gain Control handles
		/// </summary>
		Extended17 = 25,

		/// <summary>
		/// Extended 20 Gain Control handles
		/// </summary>
		Extended20 = 26,

		/// <summary>
		/// Limited 2 Gain Control handles
		/// </summary>
		Limited2 = 27,

		/// <summary>
		/// Limited 3 Gain Control handles
		/// </summary>
		Limited3 = 28,

		/// <summary>
		/// Limited 4 Gain Control handles
		/// </summary>
		Limited4 = 29,

		/// <summary>
		/// Limited 6 Gain Control handles
		/// </summary>
		Limited6 = 30,

		/// <summary>
		/// Limited 7 Gain Control handles
		/// </summary>
		Limited7 = 31,

		/// <summary>
		/// Limited 8 Gain Control handles
		/// </summary>
		Limited8 = 32,

		/// <summary>
		/// Limited 9 Gain Control handles
		/// </summary>
		Limited9 = 33,

		/// <summary>
		/// Limited 10 Gain Control handles
		/// </summary>
		Limited10 = 34,

		/// <summary>
		/// Limited 12 Gain Control handles
		/// </summary>
		Limited12 = 35,

		/// <summary>
		/// Limited 14 Gain Control handles
		/// </summary>
		Limited14 = 36,

		/// <summary>
		/// Limited 17 Gain Control handles
		/// </summary>
		Limited17 = 37,

		/// <summary>
		/// First and last of the CIC transmitter handles
		/// </summary>
		Hp_xyzCIC_Tx = 38,
		Hp_xyzCIC_Tx_19 = 39,
		Standard
	}
}

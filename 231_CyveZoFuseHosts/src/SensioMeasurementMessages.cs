/*
 * Three enums stored as 16-bit values, each using 0 for unknown, 1 for none, small named codes,
 * and user slots at 21 to 23.
 */
namespace CyveZo.Fuse.Hosts
{
	/// <summary>
	/// Named codes come in pairs: each plain code is even and its _FFEQ partner is the next odd
	/// number, so 2 pairs with 3.
	/// </summary>
	public enum TTransCalStand : short
	{
		tc_Unknown         = 0,
		tc_NoTransCalStand = 1,
		tc_ISO389          = 2,
		tc_ISO389_FFEQ     = 3,
		tc_ISO7566         = 4,
		tc_ISO7566_FFEQ    = 5,
		tc_ISO8798         = 6,
		tc_ISO8798_FFEQ    = 7,
		tc_ISO226          = 8,
		tc_ISO226_FFEQ     = 9,
		tc_ANSIS36         = 10,
		tc_ANSIS36_FFEQ    = 11,
		/// <summary>
		/// No enum here assigns 12 to 20, so casting one of those numbers gives an unnamed value.
		/// </summary>
		tc_User1           = 21,
		tc_User2           = 22,
		tc_User3           = 23
	}

	public enum TTransType : short
	{
		tt_Unknown     = 0,
		tt_NoTransType = 1,
		tt_TDH39       = 2,
		tt_HDA200      = 3,
		tt_EARTONE3A   = 4,
		tt_DT48        = 5,
		tt_TDH49       = 6,
		tt_B71         = 7,
		tt_B72         = 8,
		tt_Beoton      = 9,
		tt_Holmberg    = 10,
		tt_User1       = 21,
		tt_User2       = 22,
		tt_User3       = 23
	}

	public enum TdBWeighting : short
	{
		dw_Unknown     = 0,
		dw_NodBWeighting = 1,
		dw_HTL         = 2,
		dw_SPL         = 3,
		dw_ABS         = 4,
		dw_CSL         = 5,
		dw_User1       = 21,
		dw_User2       = 22,
		dw_User3       = 23
	}
}

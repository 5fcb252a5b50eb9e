/*
 * Holds the string keys for the telecoil noise reduction parameters. It does this in a nested
 * static class of the partial TeleCoilNoiseReduction class, where each getter returns a fixed
 * literal.
 */
using System;
using CyveZo.Algorithm.Core;
using CyveZo.Ratatosk.Product;

namespace CyveZo.Algorithm.Palpatine6
{
	public partial class TeleCoilNoiseReduction
	{
		/// <summary>
		/// Getters return constant literals, so callers always get the same key text; changing a
		/// literal changes which parameter is addressed.
		/// </summary>
		public static class TeleCoilNoiseReductionSymbols
		{
			public static String TCNREnable						{ get { return "tcnr_MasterTCNREnable"; } }
			public static String BlockAverageForTCNoise			{ get { return "tcnr_BlockAverageForTCNoise"; } }
            public static String OneDivLoops					{ get { return "tcnr_OneDivLoops"; } }
            public static String StartTCInitAfterBlocks			{ get { return "tcnr_StartTCInitAfterBlocks"; } }
            public static String Powerthreshold					{ get { return "tcnr_powerthresh_tcnr"; } }
		}
	}
}

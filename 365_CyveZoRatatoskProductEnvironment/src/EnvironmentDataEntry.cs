/*
 * Holds one environment's formatted bytes with its id and its offset within the combined data;
 * Size is 0 when Data is null.
 */
using System;

namespace CyveZo.Ratatosk.Product.Environment
{
	public class EnvironmentDataEntry
	{
        internal short Id { get; set; }

		public int Offset { get; internal set; }

		public byte[] Data { get; internal set; }

		public int Size {
			get {
				return Data != null ? Data.Length : 0;
			}
		}
	}
}

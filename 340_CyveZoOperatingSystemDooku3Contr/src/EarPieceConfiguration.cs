/*
 * Holds three earpiece bytes and packs them, in field order, into one array.
 */
using System;

namespace CyveZo.OperatingSystem.Dooku3.Controls
{
	public class EarPieceConfiguration
	{
		public byte VentConfiguration;
		public byte TubeLength;
		public byte DomeSize;

		internal byte[] ToByteArray()
		{
			return new[] { VentConfiguration, TubeLength, DomeSize };
		}
	}
}

using System;

namespace CyveZo.Algorithm.Palpatine6
{
	/// <summary>
	/// Freqlow level definition of format "Level:Kneepoint;CompressionRatio" .
	/// </summary>
	public class FreqlowLevel
	{
		/// <summary>
		/// Shared by both format checks in Parse, so the two failures give the same message.
		/// </summary>
		private const string formatError_ = "The format of the FreqlowLevel is not correct, it should be like [Level:Kneepoint;CompressionRatio]";

		/// <summary>
		/// Gets or sets the level.
		/// </summary>
		/// <value>The level.</value>
		public string Level { get; set; }

		/// <summary>
		/// Gets or sets the kneepoint.
		/// </summary>
		/// <value>The kneepoint.</value>
		public string Kneepoint { get; set; }

		/// <summary>
		/// Gets or sets the compression ratio.
		/// </summary>
		/// <value>The compression ratio.</value>
		public string CompressionRatio { get; set; }

		/// <summary>
		/// Parses a string with order like (Level:Kneepoint;CompressionRatio ).
		/// </summary>
		/// <returns>The parsed freqlow level.</returns>
		/// <param name="freqlowLevelString">The string containing the freqlow level.</param>
		public static FreqlowLevel Parse (string freqlowLevelString)
		{
			FreqlowLevel structure = new FreqlowLevel ();
			string[] levelToOtherpart = freqlowLevelString.Split (new char[]{ ':' });
			// Exactly one ':' is allowed, so "A:1;2" passes while "1;2" or "A:B:1;2" throw. A null
			// input throws from Split before this check.
			if (levelToOtherpart.Length != 2)
				throw new FormatException (formatError_);
			structure.Level = levelToOtherpart [0].Trim ();
			// Only Level is trimmed; Kneepoint and CompressionRatio keep any surrounding spaces,
			// so " 2 ; 3 " stays as " 2 " and " 3 ".
			string[] otherpartsplit = levelToOtherpart [1].Split (new char[]{ ';' });
			// Exactly one ';' must follow the colon. Empty parts still pass, so "A:;" yields an
			// empty kneepoint and ratio.
			if (otherpartsplit.Length != 2)
				throw new FormatException (formatError_);
			structure.Kneepoint = otherpartsplit [0];
			structure.CompressionRatio = otherpartsplit [1];
			return structure;
		}

		/// <summary>
		/// Returns a <see cref="System.String"/> that represents the current <see cref="CyveZo.Algorithm.Palpatine6.FreqlowLevel"/>.
		/// </summary>
		/// <returns>A <see cref="System.String"/> that represents the current <see cref="CyveZo.Algorithm.Palpatine6.FreqlowLevel"/>.</returns>
		public override System.String ToString ()
		{
			// Writes the same layout Parse reads, so "A:1;2" round-trips unchanged. Null parts are
			// written as empty text.
			return Level + ":" + Kneepoint + ";" + CompressionRatio;
		}
	}

	/// <summary>
	/// Freqlow level serializer.
	/// </summary>
	public class FreqlowLevelSerializer : CyveZo.Ratatosk.ValueSerializer, CyveZo.Ratatosk.IStringSerializer<FreqlowLevel>
	{
		public FreqlowLevel FromString (string text)
		{
			return FreqlowLevel.Parse (text);
		}

		public String ToString (FreqlowLevel instance)
		{
			return instance.ToString ();
		}

		#region Serializing and Deserializing

		/// <summary>
		/// Deserializes the object.
		/// </summary>
		/// <returns>The desrialized freqlow level.</returns>
		/// <param name="text">The text to deserialize.</param>
		public override System.Object Deserialize (String text)
		{
			return FromString (text);
		}

		/// <summary>
		/// Serializes the object to string.
		/// </summary>
		/// <returns>The serialized freqlow level.</returns>
		/// <param name="value">Freqlow level to serialize.</param>
		public override String Serialize (System.Object value)
		{
			// The cast throws InvalidCastException when value is not a FreqlowLevel, and a null
			// value fails inside ToString.
			return ToString ((FreqlowLevel)value);
		}


		#endregion
	}
}

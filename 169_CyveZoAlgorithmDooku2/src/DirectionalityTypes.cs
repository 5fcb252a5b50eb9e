/*
 * Stores, for each of four bass boost levels, a set of front, rear and MIE vectors, and converts
 * these sets to and from text. The text form is four chain responses joined by ':', each written
 * as "[front;rear;mie]" with the vectors in Matlab string form. Parse reverses ToString in the
 * same order at both levels. A blackboard extension reads and writes one such value under a fixed
 * key, and the serializer adapts the typed Parse and ToString to the untyped ValueSerializer API.
 */
using System;
using System.Linq;
using System.Text;
using MathNet.Numerics.LinearAlgebra;
using CyveZo.Algorithm.Dooku2.TypesAndConverters;
using CyveZo.Ratatosk;
using CyveZo.Ratatosk.Product;

namespace CyveZo.Algorithm.Dooku2
{
    [Serializable]
	public class DirChainResponses
	{
		public readonly ChainResponses BassBoostLevelMedium;
		public readonly ChainResponses BassBoostLevelMild;
		public readonly ChainResponses BassBoostLevelLow;
		public readonly ChainResponses BassBoostLevelHigh;

		public DirChainResponses()
		{
		}

		/// <summary>
		/// The argument order high, medium, mild, low matches the field order used by ToString and
		/// Parse.
		/// </summary>
		public DirChainResponses(ChainResponses high, ChainResponses medium, ChainResponses mild, ChainResponses low)
		{
			BassBoostLevelHigh = high;
			BassBoostLevelMedium = medium;
			BassBoostLevelMild = mild;
			BassBoostLevelLow = low;
		}

		public override string ToString()
		{
			StringBuilder sb = new StringBuilder();
			// A null level still gets its ':' separator and writes an empty field, so the output
			// keeps four fields; Parse then rejects that empty field because it lacks brackets.
			sb.Append(BassBoostLevelHigh?.ToString() + ":");
			sb.Append(BassBoostLevelMedium?.ToString() + ":");
			sb.Append(BassBoostLevelMild?.ToString() + ":");
			sb.Append(BassBoostLevelLow);
			return sb.ToString();
		}

		public static DirChainResponses Parse(string text)
		{
			// "A:B:C:D" gives four parts, mapped to high, medium, mild and low in that order;
			// "A:B:C" throws.
			string[] parts = text.Split(':');
			if (parts.Length != 4) throw new FormatException("Must contain chain responses for all bass boost Levels");

			return new DirChainResponses(ChainResponses.Parse(parts[0]), ChainResponses.Parse(parts[1]), ChainResponses.Parse(parts[2]), ChainResponses.Parse(parts[3]));
		}

		public override bool Equals(object obj)
		{
			if (obj == null) return false;

			var Res = obj as DirChainResponses;
			if (Res == null) return false;

			// Static object.Equals treats two null fields as equal and a single null as unequal.
			return object.Equals(BassBoostLevelHigh, Res.BassBoostLevelHigh) && object.Equals(BassBoostLevelMedium, Res.BassBoostLevelMedium)
				&& object.Equals(BassBoostLevelMild, Res.BassBoostLevelMild) && object.Equals(BassBoostLevelLow, Res.BassBoostLevelLow);
		}

		/// <summary>
		/// Overridden <see cref="System.Object.GetHashCode"/>.
		/// </summary>
		public override int GetHashCode()
		{
			// Sub-hashes are shifted by different amounts before the XOR; calling this with a null
			// High, Medium or Mild field throws.
			return (EqualsHelper.ShiftAndWrap(BassBoostLevelHigh.GetHashCode(), 6) ^ EqualsHelper.ShiftAndWrap(BassBoostLevelMedium.GetHashCode(), 4)
					^ EqualsHelper.ShiftAndWrap(BassBoostLevelMild.GetHashCode(), 2) ^ BassBoostLevelMedium.GetHashCode());
		}
	}

	/// <summary>
	/// Holds the front, rear and MIE vectors of one chain.
	/// </summary>
	public class ChainResponses
	{
		public readonly Vector Front;
		public readonly Vector Rear;
		public readonly Vector MIE;

		public ChainResponses()
		{
		}

		public ChainResponses(Vector front, Vector rear, Vector mie)
		{
			Front = front;
			Rear = rear;
			MIE = mie;
		}

		public override string ToString()
		{
			StringBuilder sb = new StringBuilder("[");
			sb.Append(Front.ToMatlabString() + ";");
			sb.Append(Rear.ToMatlabString() + ";");
			sb.Append(MIE.ToMatlabString() + "]");
			return sb.ToString();
		}

		public static ChainResponses Parse(string text)
		{
			if (!text.StartsWith("[") || !text.EndsWith("]"))
			{
				throw new FormatException("ChainResponse Must start/end with []");
			}
			// For "[a;b;c]" this strips the brackets, leaving "a;b;c", which splits into exactly
			// three vector strings.
			text = text.Substring(1, text.Length - 2);

			string[] parts = text.Split(';');
			if (parts.Length != 3) throw new FormatException("Must contain Vectors for Front, Rear and MIE");
			return new ChainResponses(Vector.ParseMatlabString(parts[0]), Vector.ParseMatlabString(parts[1]), Vector.ParseMatlabString(parts[2]));
		}

		public override bool Equals(object obj)
		{
			if (obj == null) return false;
			var Res = obj as ChainResponses;
			if (Res == null) return false;
			// Vector comparison is left to the Vector type's own Equals.
			return object.Equals(Front, Res.Front) && object.Equals(Rear, Res.Rear) && object.Equals(MIE, Res.MIE);
		}

		/// <summary>
		/// Overridden <see cref="System.Object.GetHashCode"/>.
		/// </summary>
		public override int GetHashCode()
		{
			// All elements are concatenated front, then rear, then MIE, so the hash depends on
			// both values and order.
			var Res =  Front.ToList();
			Res.AddRange(Rear.ToList());
			Res.AddRange(MIE.ToList());
			unchecked
			{
				int hash = 17;
				foreach (var value in Res)
				{
					// For two elements h1 and h2 this gives (17*31 + h1)*31 + h2; unchecked lets
					// overflow wrap instead of throwing.
					hash = hash * 31 + value.GetHashCode();
				}
				return hash;
			}
		}
	}

	public static class DirectionalityBlackboardPropertyExtension
	{

		public static DirChainResponses GetDirectionalityPinnaRestorationTwoMicsImpulses(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties)
		{
			// Get and Set share this key, so both refer to one blackboard entry.
			return blackboardProperties.GetValue<DirChainResponses>("FixedDirectionalityPinnaRestorationTwoMicsImpulses");
		}

		public static string SetDirectionalityPinnaRestorationTwoMicsImpulses(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties, DirChainResponses value)
		{
			return blackboardProperties.SetValue<DirChainResponses>("FixedDirectionalityPinnaRestorationTwoMicsImpulses", value);
		}
	}

	public class DirChainResponsesSerializer : ValueSerializer, IStringSerializer<DirChainResponses>
	{
		public DirChainResponses FromString(string text)
		{
			return DirChainResponses.Parse(text);
		}

		public string ToString(DirChainResponses instance)
		{
			return instance.ToString();
		}

		#region ISerializer

		public override object Deserialize(String text)
		{
			return FromString(text);
		}

		public override String Serialize(Object value)
		{
			// A value that is not a DirChainResponses causes an InvalidCastException here.
			return this.ToString((DirChainResponses)value);
		}
		#endregion
	}
}

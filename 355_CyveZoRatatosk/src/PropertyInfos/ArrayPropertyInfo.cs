/*
 * Describes a fixed-shape array property. It keeps the per-dimension lengths and a property info
 * for the elements. It converts incoming arrays one element at a time through that element info,
 * and it parses strings with a static FromString method of ArrayStringSerializer for the element
 * type, which it looks up by reflection. Setting MemberPropertyInfo also recomputes the parse
 * method, so the element type and the parser always match.
 */
using System;
using System.Linq;
using System.Reflection;
using CyveZo.Ratatosk.Core.Properties;

namespace CyveZo.Ratatosk.PropertyInfos
{
	public class ArrayPropertyInfo : FeaturePropertyInfo
	{
		private readonly int[] lengths;
		private FeaturePropertyInfo memberPropertyInfo;
		private MethodInfo parseMethod;

		internal ArrayPropertyInfo()
		{
		}

		public Type ElementType { get; private set; }

		/// <summary>
		/// Rejects a null or empty lengths array and any negative length. It then clones the array,
		/// so later changes to the caller's array do not change this shape.
		/// </summary>
		internal ArrayPropertyInfo(FeaturePropertyInfo memberPropertyInfo, params int[] lengths)
		{
			if (lengths == null)
			{
				throw new ArgumentNullException(nameof(lengths));
			}
			if (lengths.Length == 0)
			{
				throw new ArgumentException(Resources.NeedAtLeastOneRank);
			}
			for (var i = 0; i < lengths.Length; i++)
			{
				if (lengths[i] < 0)
				{
					throw new ArgumentOutOfRangeException("lengths[" + i + "]", Resources.NonNegativeNumberRequired);
				}
			}
			this.lengths = (int[])lengths.Clone();
			this.MemberPropertyInfo = memberPropertyInfo;
			this.ElementType = memberPropertyInfo.Type;
		}

		public int Length
		{
			// Product of all dimension lengths, starting from 1. For example, lengths {2, 3} give
			// 6, and any zero length gives 0.
			get { return this.lengths.Aggregate(1, (current, l) => current * l); }
		}

		internal FeaturePropertyInfo MemberPropertyInfo
		{
			get { return this.memberPropertyInfo; }
			private set
			{
				this.memberPropertyInfo = value;

				// Finds the public static FromString(string) method on ArrayStringSerializer
				// closed over the element type. If no such method exists, GetMethod returns null
				// and Parse throws NotSupportedException.
				this.parseMethod = typeof(ArrayStringSerializer<>).MakeGenericType(new[] {this.memberPropertyInfo.Type})
					.GetMethod("FromString", BindingFlags.Static | BindingFlags.Public,
						null, CallingConventions.Any, new[] {typeof(string)}, null);
			}
		}

		public int Rank
		{
			get { return this.lengths.Length; }
		}

		public int GetLength(int dimension)
		{
			if (dimension < 0 || dimension >= this.lengths.Length)
			{
				throw new ArgumentOutOfRangeException("dimension");
			}
			return this.lengths[dimension];
		}

		/// <summary>
		/// Gets the type of the value
		/// </summary>
		public override Type Type
		{
			get { return typeof(Array); }
		}

		/// <summary>
		/// Returns null for anything that is not an Array. The result takes the rank and lengths of
		/// the incoming array, not the stored lengths.
		/// </summary>
		public override object ValidateAndConvertValue(object value)
		{
			var arr = value as Array;
			if (arr == null)
			{
				return null;
			}

			var lengths = new int[arr.Rank];
			for (var i = 0; i < lengths.Length; i++)
			{
				lengths[i] = arr.GetLength(i);
			}
			var newarr = Array.CreateInstance(this.memberPropertyInfo.Type, lengths);
			var indices = new int[lengths.Length];
			for (var i = 0; i < arr.Length; i++)
			{
				// Turns the flat counter into row-major indices, with the last dimension changing
				// fastest. For lengths {2, 3}, i = 4 gives index 1 (4 % 3) for the last dimension,
				// leaving 1, and then index 1 (1 % 2) for the first, so [1, 1].
				var remainder = i;
				for (var d = indices.Length - 1; d >= 0; d--)
				{
					indices[d] = remainder % lengths[d];
					remainder /= lengths[d];
				}
				var n = arr.GetValue(indices);
				newarr.SetValue(this.memberPropertyInfo.ValidateAndConvertValue(n), indices);
			}
			return newarr;
		}

		public override object Parse(string value)
		{
			if (this.parseMethod != null)
			{
				return this.parseMethod.Invoke(null, new object[] {value});
			}
			throw new NotSupportedException();
		}
	}
}

/*
 * Describes one device command, either standard (id 0 to 0x1FFF with a list of allowed values) or
 * custom (id 0 to 0x6F with a private copy of up to 255 data words). Commands compare standard
 * before custom and by id within each kind, the order DspCommandBufferFormatter gets by sorting
 * before packing. Equality and hashing cover id, kind, blocking and IsBleEnabled flags, plus the
 * data words in order for custom commands.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CyveZo.Ratatosk.Product.Properties;

namespace CyveZo.Ratatosk.Product
{
	/// <summary>
	/// One command for the device. A standard command carries only its id. A custom command carries
	/// a small id plus up to 0xFF data words.
	/// </summary>
	public class DspCommand : IComparable<DspCommand>
	{
		private short[] customData;

        internal List<short> AllowedValues { get; set; }

        public DspCommand(short id, bool isBlocking, List<short> allowedValues)
            : this(id, isBlocking, false, allowedValues)
		{
		}

		public DspCommand(short id, bool isBlocking, bool isBleEnabled, List<short> allowedValues)
		{
			// Standard ids must fit in 13 bits.
			if (id < 0 || id >= 0x2000)
			{
				throw new ArgumentOutOfRangeException("id", id, Resources.IllegalStandardCmdId);
			}

			this.Id = id;
			this.IsBlocking = isBlocking;
			this.AllowedValues = allowedValues;
			this.IsCustom = false;
			this.IsBleEnabled = isBleEnabled;
		}

		public DspCommand(short id, bool isBlocking, short[] customData)
		{
			this.AllowedValues = null;
			// Below 0x70 the custom header's high byte (0x80 | id) stays under 0xF0, the range
			// DspCommandBuffer uses for its buffer header word.
			if (id < 0 || id >= 0x70)
			{
				throw new ArgumentOutOfRangeException("id", id, "");
			}

			if (customData == null)
			{
				throw new ArgumentNullException("customData");
			}

			// 0xFF is the largest count the low byte of the custom header can hold.
			if (customData.Length > 0xFF)
			{
				throw new ArgumentOutOfRangeException("customData", customData, Resources.IllegalCustomCmd);
			}

			this.Id = id;
			this.IsBlocking = isBlocking;
			this.IsCustom = true;
			// Copied here and on every CustomData read, so no caller can change the stored words.
			this.customData = (short[])customData.Clone();
		}

		public short[] CustomData
		{
			get
			{
				return (short[])this.customData.Clone();
			}
		}

		public short Id { get; private set; }

		public bool IsBlocking { get; private set; }

		public bool IsCustom { get; private set; }

		public bool IsBleEnabled { get; private set; }

		internal short GroupByKey
		{
			get
			{
				if (!this.IsCustom)
				{
					// Standard commands group by their smallest allowed value, custom ones by id;
					// an empty AllowedValues makes Min throw InvalidOperationException.
					return this.AllowedValues.Min();
				}

				return this.Id;
			}
		}

        public bool IsExcludedFromGlobalPreset { get; set; }

        public bool IsNotForPreset { get; internal set; }

		#region IComparable<DspCommand> Members

		/// <summary>
		/// Example: standard id 5 against custom id 1 returns -1; custom id 2 against custom id 1
		/// returns 1.
		/// </summary>
		int IComparable<DspCommand>.CompareTo(DspCommand other)
		{
			if (IsCustom == other.IsCustom)
			{
				return this.Id.CompareTo(other.Id);
			}
			if (!IsCustom && other.IsCustom)
			{
				return -1;
			}

			return 1;
		}

		#endregion

		#region object
		public override bool Equals(object obj)
		{
			var other = obj as DspCommand;

            if (other == null)
            {
                return false;
            }

            if (this.Id != other.Id
                || this.IsCustom != other.IsCustom
                || this.IsBlocking != other.IsBlocking
                || IsBleEnabled != other.IsBleEnabled)
            {
                return false;
            }

            // Same id & type; Lets compare the detailed item
            if (this.IsCustom && !this.customData.SequenceEqual(other.customData))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Hashes exactly the fields Equals checks, so equal commands hash alike; AllowedValues and
        /// both preset flags are left out of both.
        /// </summary>
        public override int GetHashCode()
        {
            var items = new List<int>
            {
                this.Id.GetHashCode(),
                this.IsCustom.GetHashCode(),
                this.IsBlocking.GetHashCode(),
                this.IsBleEnabled.GetHashCode(),
            };

            if (this.IsCustom)
            {
                items.AddRange(customData.Select(d => d.GetHashCode()));
            }

            return HashUtility.CombineHashValues(items.ToArray());
        }
        #endregion
    }
}

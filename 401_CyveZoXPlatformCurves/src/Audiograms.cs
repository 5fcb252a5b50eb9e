using System;
using System.Collections.Generic;
using CyveZo.XPlatform.Common;

namespace CyveZo.XPlatform.Curves
{
    /// <summary>
    /// The audiograms of a session, one per ear.
    /// </summary>
    public class Audiograms : Dictionary<EarSide, Audiogram>
    {
        /// <summary>
        /// Raised when the audiogram of an ear is set, added or removed.
        /// </summary>
        public event EventHandler<AudiogramChangeEventArgs> AudiogramChanged;

        /// <summary>The audiogram of an ear, null for an ear that has none.</summary>
        public new Audiogram this[EarSide side]
        {
            get => TryGetValue(side, out var audiogram) ? audiogram : null;
            set
            {
                base[side] = value;
                AudiogramChanged?.Invoke(this, new AudiogramChangeEventArgs(side));
            }
        }

        public new void Add(EarSide side, Audiogram audiogram)
        {
            base.Add(side, audiogram);
            AudiogramChanged?.Invoke(this, new AudiogramChangeEventArgs(side));
        }

        public new bool Remove(EarSide side)
        {
            bool removed = base.Remove(side);
            if (removed)
            {
                AudiogramChanged?.Invoke(this, new AudiogramChangeEventArgs(side));
            }
            return removed;
        }
    }
}

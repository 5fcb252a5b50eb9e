using System;
using System.Collections.Generic;
using System.Linq;

namespace CyveZo.Ratatosk.Communication.Cpd.Ble.Helpers
{
    /// <summary>
    /// "Normal" client implementation.
    /// This class allows for 5 open connections at a time, at most: 2 with high and 3 with low priority.
    /// The connections should have the high/low priority.
    /// Once the connection is closed, this class will return the proper priority again.
    /// </summary>
    internal sealed class DefaultCpdConnectionTypeSelector : IConnectionTypeSelector
    {
        private readonly object _lock = new object();

        /// <summary>
        /// Priorities are handed out from the front: two high, then three low.
        /// </summary>
        private readonly List<bool> _priorities = new List<bool>(5) { true, true, false, false, false };

        /// <summary>
        /// Returns null once all five priorities are taken, so callers must handle having no slot.
        /// </summary>
        public bool? GetNextConnectionPriority()
        {
            lock (this._lock)
            {
                if (!this._priorities.Any())
                {
                    return null;
                }

                bool value = this._priorities[0];
                this._priorities.RemoveAt(0);
                return value;
            }
        }

        /// <summary>
        /// Freed high priorities return to the front and low ones to the back, so a free high slot
        /// is handed out before any low one. The list size is not capped, so freeing a priority
        /// that was never taken grows the pool.
        /// </summary>
        public void FreeConnectionPriority(bool highPriority)
        {
            lock (this._lock)
            {
                if (highPriority)
                {
                    this._priorities.Insert(0, true);
                }
                else
                {
                    this._priorities.Insert(this._priorities.Count, false);
                }
            }
        }

        public override string ToString()
        {
            lock (this._lock)
            {
                return "Available priorities: [" + string.Join(", ", this._priorities.Select(p => p ? "High" : "Low")) + "]";
            }
        }
    }
}

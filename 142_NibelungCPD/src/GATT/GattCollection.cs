/*
 * Holds a fixed snapshot of GATT entities and looks them up by position or by UUID, given either
 * as a Uuid or as text parsed with Uuid.Create. The list is copied once in the constructor, so
 * later changes to the source sequence do not show through.
 */
namespace Nibelung.CPD.GATT
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Diagnostics.CodeAnalysis;
    using System.Linq;
    using Nibelung.Domain;

    public abstract class GattCollection<T> : IReadOnlyCollection<T>
        where T : IGattEntityBase
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly List<T> _list;

        [SuppressMessage("ReSharper", "MemberCanBeProtected.Global")]
        public int Count => _list.Count;

        /// <summary>
        /// An index outside 0 to Count-1 throws ArgumentOutOfRangeException from the list.
        /// </summary>
        public T this[int index] => _list[index];

        public T this[Uuid id]
        {
            get
            {
                if (id == null)
                {
                    throw new ArgumentNullException(nameof(id));
                }

                // Returns the first match, or default(T) (null for reference types) when nothing
                // matches; entries with a duplicate UUID after the first cannot be reached this
                // way.
                return _list.FirstOrDefault(e => e.Uuid == id);
            }
        }

        public T this[string id]
        {
            get
            {
                if (id == null)
                {
                    throw new ArgumentNullException(nameof(id));
                }

                // Parsed again on each access; any error for malformed text comes from
                // Uuid.Create.
                Uuid uuid = Uuid.Create(id);
                return _list.FirstOrDefault(e => e.Uuid == uuid);
            }
        }

        protected GattCollection(IEnumerable<T> list)
        {
            // ToList copies the sequence here, so a lazy Select passed in is run once, at
            // construction; a null list makes ToList throw ArgumentNullException.
            _list = list.ToList();
        }

        [SuppressMessage("ReSharper", "ParameterOnlyUsedForPreconditionCheck.Global")]
        public bool Exists(Uuid id)
        {
            if (id == null)
            {
                throw new ArgumentNullException(nameof(id));
            }

            // Uses the same equality test as the indexers, so Exists is true exactly when this[id]
            // finds an entry.
            return _list.Any(e => e.Uuid == id);
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return _list.GetEnumerator();
        }

        public IEnumerator<T> GetEnumerator()
        {
            return _list.GetEnumerator();
        }
    }
}

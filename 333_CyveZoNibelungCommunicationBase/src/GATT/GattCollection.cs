using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Nibelung.Domain;
using CyveZo.Nibelung.Core.Domain;

namespace CyveZo.Nibelung.Communication.Base.GATT
{
    /// <summary>
    /// Base class for all lists of Gatt Entities
    /// </summary>
    /// <typeparam name="T">
    /// Type of Gatt Entity this collection keep. Must be one of theese:
    /// <list type="bullet">
    ///  <item><see cref="TypeDefinitions.IService"/></item>
    ///  <item><see cref="TypeDefinitions.ICharacteristic"/></item>
    ///  <item><see cref="TypeDefinitions.IDescriptor"/></item>
    /// </list>
    /// </typeparam>
    /// <seealso cref="IReadOnlyCollection{T}" />
    public abstract class GattCollection<T> : IReadOnlyCollection<T> where T : IGattEntityBase
    {
        private readonly List<T> _list;

        /// <summary>
        /// Initializes a new instance of the <see cref="GattCollection{T}" /> class.
        /// </summary>
        /// <param name="list">The list.</param>
        protected GattCollection(IEnumerable<T> list)
        {
            // The source is copied once at construction, so later changes to it are not seen here.
            // A null list throws ArgumentNullException from ToList.
            _list = list.ToList();
        }

        /// <summary>
        /// Gets a gatt entity from the collection with the specified id
        /// </summary>
        /// <param name="id">The Uuid to use as key for the gatt entity. Read-only.</param>
        /// <returns>A gatt entity.</returns>
        public T this[Uuid id]
        {
            get
            {
                if(id == null)
                {
                    throw new ArgumentNullException(nameof(id));
                }

                // If several entities share a Uuid, the first one in list order wins. A missing
                // Uuid yields default(T), null for these interface types, rather than an
                // exception.
                return _list.FirstOrDefault(e => e.Uuid == id);
            }
        }

        /// <summary>
        /// Gets an element at the specified index.
        /// </summary>
        /// <param name="index">The index.</param>
        /// <returns>An element.</returns>
        public T this[int index]
        {
            get
            {
                // An index outside 0..Count-1 throws ArgumentOutOfRangeException from the list.
                return _list[index];
            }
        }

        /// <summary>
        /// Gets a gatt entity from the collection with the specified handle
        /// </summary>
        /// <param name="handle">The <see cref="AttributeHandle"/> to use as key for the gatt entity. Read-only.</param>
        /// <returns>A gatt entity.</returns>
        public T this[AttributeHandle handle]
        {
            get
            {
                // The same rules apply as for the Uuid lookup: the first match wins, and a miss
                // returns default(T).
                return _list.FirstOrDefault(e => e.Handle == handle);
            }
        }

        /// <inheritdoc />
        public int Count
        {
            get { return _list.Count; }
        }

        /// <inheritdoc />
        IEnumerator IEnumerable.GetEnumerator()
        {
            return _list.GetEnumerator();
        }

        /// <inheritdoc />
        public IEnumerator<T> GetEnumerator()
        {
            return _list.GetEnumerator();
        }
    }
}

using System;
using System.Collections.Generic;
using System.Linq;

namespace DRANOZA.Fitting.DeviceStorage.Common
{
    /// <summary>
    /// A device storage area: the bytes of each field, kept in layout order, read and written as
    /// one block.
    /// </summary>
    public abstract class DeviceStorageSpace<TKey> where TKey : DeviceStorageKeys
    {
        private readonly SortedDictionary<TKey, byte[]> _Data = new SortedDictionary<TKey, byte[]>();

        protected DeviceStorageSpace()
        {
            this.InitializeData();
        }

        /// <summary>
        /// Sets every field held so far back to zero bytes.
        /// </summary>
        public virtual void InitializeData()
        {
            foreach (var key in this._Data.Keys.ToList())
            {
                this._Data[key] = new byte[key.Size];
            }
        }

        /// <summary>
        /// Turns a field's bytes into the value of its type; a type without a converter reads as
        /// its bytes.
        /// </summary>
        public virtual Dictionary<Type, Func<byte[], object>> GetConverters() => new Dictionary<Type, Func<byte[], object>>();

        public object GetValue(TKey key)
        {
            if (!this._Data.TryGetValue(key, out var bytes))
            {
                return null;
            }

            return this.GetConverters().TryGetValue(key.Type, out var converter) ? converter(bytes) : bytes;
        }

        public void SetValue(TKey key, object value) => this.SetDataValue(key, value.ObjectToByteArray());

        /// <summary>
        /// Stores the bytes in the field, cut or padded with zeros to its size.
        /// </summary>
        public void SetDataValue(TKey key, byte[] data)
        {
            var bytes = new byte[key.Size];
            Array.Copy(data ?? Array.Empty<byte>(), bytes, Math.Min(bytes.Length, data?.Length ?? 0));
            this._Data[key] = bytes;
        }

        /// <summary>
        /// The first maxLength bytes of a field that holds data of varying length.
        /// </summary>
        public byte[] GetVariableDataValue(TKey key, int maxLength)
        {
            var bytes = this._Data.TryGetValue(key, out var data) ? data : new byte[key.Size];
            return bytes.Take(Math.Min(maxLength, bytes.Length)).ToArray();
        }

        /// <summary>
        /// Stores the data padded with zeros to padLength (the rest of the field is zero too).
        /// </summary>
        public void SetVariableDataValue(TKey key, byte[] data, byte padLength)
        {
            var padded = new byte[padLength];
            Array.Copy(data ?? Array.Empty<byte>(), padded, Math.Min(padded.Length, data?.Length ?? 0));
            this.SetDataValue(key, padded);
        }

        /// <summary>
        /// The whole area: every field's bytes in layout order.
        /// </summary>
        public byte[] GetStorageSpaceData() => this._Data.Values.SelectMany(x => x).ToArray();

        /// <summary>
        /// Splits the area's bytes into the given fields in layout order; fields past the end of
        /// the data read as zeros.
        /// </summary>
        public void SetStorageSpaceData(IEnumerable<TKey> keys, byte[] data)
        {
            var offset = 0;
            foreach (var key in keys.OrderBy(x => x))
            {
                var bytes = (data ?? Array.Empty<byte>()).Skip(offset).Take(key.Size).ToArray();
                this.SetDataValue(key, bytes);
                offset += key.Size;
            }
        }
    }
}

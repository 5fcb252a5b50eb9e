using System;

namespace DRANOZA.Fitting.DeviceStorage.Common
{
    /// <summary>
    /// One field of a device storage area: its size in bytes, the type its bytes hold, and its place
    /// in the layout.
    /// </summary>
    public abstract class DeviceStorageKeys : IComparable<DeviceStorageKeys>, IComparable
    {
        protected DeviceStorageKeys(string name, int size, Type type, int order)
        {
            this.Name = name;
            this.Size = size;
            this.Type = type;
            this.Order = order;
        }

        public string Name { get; }

        public int Size { get; }

        public Type Type { get; }

        public int Order { get; }

        public int CompareTo(DeviceStorageKeys other) => other == null ? 1 : this.Order.CompareTo(other.Order);

        public int CompareTo(object obj) => this.CompareTo(obj as DeviceStorageKeys);

        public override string ToString() => this.Name;
    }
}

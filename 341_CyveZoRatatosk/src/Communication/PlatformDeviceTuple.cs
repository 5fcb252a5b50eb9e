/*
 * Immutable key made of a platform type, a device type and a protocol. Equality and hashing use
 * all three, so equal triples act as the same key in dictionaries and sets.
 */
using System;

namespace CyveZo.Ratatosk.Communication
{
    internal class PlatformDeviceTuple
    {
        private readonly Type platformType;
        private readonly Type deviceType;
        private readonly Protocols protocol;

        public Type PlatformType
        {
            get { return platformType; }
        }

        public Type DeviceType
        {
            get { return deviceType; }
        }

        public Protocols Protocol
        {
            get { return protocol; }
        }

        public PlatformDeviceTuple(Type platformType, Type deviceType, Protocols protocol)
        {
            this.platformType = platformType;
            this.deviceType = deviceType;
            this.protocol = protocol;
        }

        /// <summary>
        /// Types are compared with ==, so two tuples match only when both Type objects and the
        /// protocol are the same.
        /// </summary>
        public override bool Equals(object obj)
        {
            var vTuple = obj as PlatformDeviceTuple;
            if (vTuple == null)
            {
                return false;
            }
            return this.platformType == vTuple.platformType && this.deviceType == vTuple.deviceType && this.protocol == vTuple.protocol;
        }

        public override int GetHashCode()
        {
            // A null type contributes 0, which matches Equals treating two null types as equal.
            return HashUtility.CombineHashValues(new[]{platformType == null ? 0 : platformType.GetHashCode(),
                                                       deviceType == null ? 0 : deviceType.GetHashCode(),
                                                       protocol.GetHashCode()});
        }

        public override string ToString()
        {
            return "(" + platformType.Name + ", " + deviceType.Name + ")";
        }
    }
}

/*
 * Parses a versioned LoLA info byte block into an info version, 64-bit security access flags and a
 * list of memory descriptors, and keeps a copy of all the bytes. Parse reads a fixed header and
 * hands each 16-byte memory record to MemoryInfo.Parse. The constructor stores copies of its
 * inputs. GetDisplayProperties turns the public properties into name/value text by reflection once
 * and caches the result.
 */
namespace CyveZo.Ratatosk.Communication
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Reflection;
    using System.Text;
    using Extensions;

    /// <summary>
    /// Represents the information of LoLA Configuration.
    /// </summary>
    public class LolaInfo
    {
        /// <summary>
        /// Stored as uint. Only bit 0 has a name.
        /// </summary>
        [Flags]
        [CLSCompliant(false)]
        public enum LolaEncryptionFlags : uint { None = 0, Operation = 0x1 }

        [Flags]
        [CLSCompliant(false)]
        public enum LolaSecurityAccessLevelFlags : ulong { NoAccess = 0, SomeAccess = 0x1 }

        /// <summary>
        /// Any header whose major byte is 0 is rejected, since every version with major 0 sorts
        /// below 1.0.
        /// </summary>
        private static readonly Version MinimumInfoVersion = new Version(1, 0);

        /// <summary>
        /// Filled on the first GetDisplayProperties call. Later calls return the same dictionary.
        /// </summary>
        private IReadOnlyDictionary<string, string> _displayProperties;

        /// <summary>
        /// Gets the current info version.
        /// </summary>
        public Version InfoVersion { get; }

        /// <summary>
        /// Gets the access level flags.
        /// </summary>
        [CLSCompliant(false)]
        public LolaSecurityAccessLevelFlags SecurityAccessLevelFlags { get; }

        /// <summary>
        /// Gets the supported memory information.
        /// </summary>
        public IReadOnlyList<MemoryInfo> MemoryTypeInfo { get; }

        /// <summary>
        /// Gets raw data the info is formed of
        /// </summary>
        public IReadOnlyList<byte> RawData { get; }

        [CLSCompliant(false)]
        protected LolaInfo(Version infoVersion, LolaSecurityAccessLevelFlags securityAccessLevelFlags,
            IEnumerable<MemoryInfo> memoryTypeInfo, IEnumerable<byte> rawData)
        {
            InfoVersion = infoVersion;
            SecurityAccessLevelFlags = securityAccessLevelFlags;
            // ToList and ToArray make new collections, so later changes to the caller's sequences
            // do not reach this instance.
            MemoryTypeInfo = memoryTypeInfo.ToList();
            RawData = rawData.ToArray();
        }

        /// <summary>
        /// Gets the memory information of the given type.
        /// </summary>
        /// <param name="spaceMarker">The spaceMarker to get info for</param>
        /// <returns>The memory information or <c>null</c> if not present</returns>
        public MemoryInfo GetMemoryInfo(SpaceMarker spaceMarker)
        {
            // Returns the first descriptor with a matching marker. Returns null when there is
            // none.
            return MemoryTypeInfo.FirstOrDefault(mi => mi.MemoryType == spaceMarker);
        }

        /// <summary>
        /// Parses the specified data.
        /// </summary>
        /// <param name="data">The data.</param>
        /// <returns>The Lola Info as parsed from input data</returns>
        public static LolaInfo Parse(byte[] data)
        {
            if (data == null)
            {
                throw new ArgumentNullException(nameof(data));
            }

            if (data.Length < 2)
            {
                throw new CommunicationException("Incompatible LoLA Info format");
            }

            // Byte 0 is the major part and byte 1 the minor part, e.g. 01 02 gives 1.2.
            var version = new Version((int) data[0], (int) data[1]);
            if (version < MinimumInfoVersion)
            {
                throw new CommunicationException("Incompatible LoLA Info version: {0}. Version {1} or higher expected", version, MinimumInfoVersion);
            }

            // Layout: bytes 2–9 hold the flags, bytes 10–11 hold the record count, and records
            // start at byte 12. BitConverter reads in the machine's byte order.
            var securityAccessLevelFlags = (LolaSecurityAccessLevelFlags) BitConverter.ToUInt64(data, 2);
            var memoryTypeCount = BitConverter.ToUInt16(data, 10);

            var memoryTypeInfo = new List<MemoryInfo>();
            for (var i = 0; i < memoryTypeCount; ++i)
            {
                // Record i starts at 12 + 16·i, e.g. the third record (i = 2) starts at 44.
                // MemoryInfo.Parse needs at least 15 bytes from there.
                var offset = 12 + (i * 16);
                var memoryInfo = MemoryInfo.Parse(data, offset);
                memoryTypeInfo.Add(memoryInfo);
            }

            // RawData is a copy of the whole input, including any bytes after the last record.
            return new LolaInfo(version, securityAccessLevelFlags, memoryTypeInfo, data.ToArray());
        }

        /// <summary>
        /// Gets properties used for display
        /// </summary>
        /// <returns>the properties</returns>
        public IReadOnlyDictionary<string, string> GetDisplayProperties()
        {
            if (_displayProperties == null)
            {
                // Properties with generic type arguments are skipped, so the two IReadOnlyList
                // properties are left out. GetType is the runtime type, so a derived class's
                // public properties are included too.
                var mappedProperties = (from p in GetType().GetProperties(BindingFlags.Instance | BindingFlags.Public)
                    where p.CanRead && p.PropertyType.GenericTypeArguments.Length == 0 // only non-generic reads
                    select new {Name = p.Name, Type = p.GetType(), Value = p.GetValue(this)});

                // Byte arrays become hex text. Every other value uses ToString.
                _displayProperties = mappedProperties.ToDictionary
                    (
                        p => p.Name,
                        p => p.Value is byte[]
                            ? ((byte[]) p.Value).ToHexString()
                            : p.Value.ToString()
                    );
            }
            return _displayProperties;
        }

        /// <inheritdoc />
        public override string ToString()
        {
            var builder = new StringBuilder();

            builder.Append("LolaInfo{");
            builder.Append("InfoVersion=").Append(InfoVersion);
            builder.Append(", SecurityAccessLevelFlags=").Append(SecurityAccessLevelFlags);
            builder.Append(", MemoryTypeInfo.Count=").Append(MemoryTypeInfo?.Count ?? 0);
            if (MemoryTypeInfo != null && MemoryTypeInfo.Count > 0)
            {
                builder.Append(", MemoryTypeInfo=[");
                for (var i = 0; i < MemoryTypeInfo.Count; i++)
                {
                    if (i > 0)
                    {
                        builder.Append("; ");
                    }
                    builder.Append(MemoryTypeInfo[i]);
                }
                builder.Append(']');
            }
            builder.Append(", RawData.Length=").Append(RawData?.Count ?? 0);
            builder.Append('}');

            return builder.ToString();
        }
    }
}

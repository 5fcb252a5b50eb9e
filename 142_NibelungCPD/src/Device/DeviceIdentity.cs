using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Runtime.Serialization;
using System.Xml.Linq;
using System.Xml.Schema;
using System.Xml.Serialization;
using Nibelung.CPD.Exceptions;
using Nibelung.Domain;
using CyveZo.Nibelung.Core;

// ReSharper disable once CheckNamespace
namespace Nibelung.CPD.Device
{
    /// <summary>
    /// A Nibelung device identity.
    /// Contains an identity resolving key (IRK) a long term key (LTK) 
    /// a connection signature resolving key (CSRK) and other values identifying a device.
    /// </summary>
    [Serializable]
    public sealed class DeviceIdentity : ISerializable, IXmlSerializable
    {
        #region Member variables
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool _initialized;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private Address _address;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private byte[] _irk;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private byte[] _ltk;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private byte[] _csrk;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private ushort _ediv;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private byte[] _rand;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private Address _fakeAddress;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private int _loadedVersion;
        private DiContentFlags _contentFlags;
        #endregion

        #region Properties
        /// <summary>
        /// Address of device
        /// </summary>
        public Address Address
        {
            get
            {
                CheckInitialized();
                return _address;
            }
        }

        /// <summary>
        /// Identity Resolving Key (IRK)
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal byte[] Irk
        {
            get
            {
                CheckInitialized();
                // Returns a copy so callers cannot change the stored key; null when no key is
                // present.
                return _irk?.ToArray();
            }
        }

        /// <summary>
        /// Long term key (LTK)
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal byte[] Ltk
        {
            get
            {
                CheckInitialized();
                return _ltk?.ToArray();
            }
        }

        /// <summary>
        /// Random number used to identify LTK
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal byte[] Rand
        {
            get
            {
                CheckInitialized();
                return _rand?.ToArray();
            }
        }

        /// <summary>
        /// Encrypted diversifier used to identify LTK
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal ushort Ediv
        {
            get
            {
                CheckInitialized();
                return _ediv;
            }
        }

        /// <summary>
        /// Connection Signature Resolving Key (CSRK)
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal byte[] Csrk
        {
            get
            {
                CheckInitialized();
                return _csrk?.ToArray();
            }
        }

        /// <summary>
        /// Version of DeviceIdentity loaded from file.
        /// </summary>
        public int LoadedVersion
        {
            get
            {
                CheckInitialized();
                return _loadedVersion;
            }
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal Address FakeAddress
        {
            get
            {
                CheckInitialized();
                return _fakeAddress;
            }
        }

        internal DiContentFlags ContentFlags
        {
            get
            {
                CheckInitialized();
                return _contentFlags;
            }
            private set
            {
                _contentFlags = value;
            }
        }

        public bool HasIrk
        {
            get
            {
                CheckInitialized();
                return _irk != null;
            }
        }

        public bool HasLtk
        {
            get
            {
                CheckInitialized();
                return _ltk != null;
            }
        }

        public bool HasRand
        {
            get
            {
                CheckInitialized();
                return _rand != null;
            }
        }

        public bool HasCsrk
        {
            get
            {
                CheckInitialized();
                return _csrk != null;
            }
        }

        /// <summary>
        /// Bonding needs LTK and Rand either both present or both absent; only one of them is
        /// rejected.
        /// </summary>
        public bool CanBeUsedForBonding
        {
            get
            {
                if (HasLtk && HasRand)
                {
                    return true;
                }
                if (!HasLtk && !HasRand)
                {
                    return true;
                }
                return false;
            }
        }
        #endregion

        #region Methods
        /// <summary>
        /// Create an uninitialized Nibelung device identity.
        /// </summary>
        public DeviceIdentity()
        {
            // Left uninitialized so that ReadXml can fill it; until then the properties throw
            // InvalidOperationException.
            _initialized = false;
        }

        /// <summary>
        /// Create a copy of device identity.
        /// </summary>
        /// <param name="instance">Instance to copy</param>
        /// <exception cref="ArgumentNullException"><paramref name="instance" /> is <see langword="null" />.</exception>
        public DeviceIdentity(DeviceIdentity instance)
        {
            if (instance == null)
            {
                throw new ArgumentNullException(nameof(instance));
            }
            // Copying through the public getters would throw for an uninitialized source anyway;
            // this gives a clearer message.
            if (!instance._initialized)
            {
                throw new InvalidOperationException("Cannot copy an uninitialized identity");
            }
            // The addresses are rebuilt with FromAddress and the key arrays are copied, so the two
            // instances share no array.
            _address = Address.FromAddress(instance.Address);
            _ediv = instance.Ediv;
            _irk = instance.HasIrk ? instance.Irk.ToArray() : null;
            _ltk = instance.HasLtk ? instance.Ltk.ToArray() : null;
            _rand = instance.HasRand ? instance.Rand.ToArray() : null;
            _csrk = instance.HasCsrk ? instance.Csrk.ToArray() : null;
            _fakeAddress = Address.FromAddress(instance.FakeAddress);
            _loadedVersion = instance.LoadedVersion;
            ContentFlags = instance.ContentFlags;
            _initialized = true;
        }

        /// <summary>
        /// Create a DeviceIdentity from a blob.
        /// </summary>
        /// <param name="blob">Blob to load DeviceIdentity from</param>
        /// <exception cref="ArgumentNullException"><paramref name="blob" /> is <see langword="null" />.</exception>
        public DeviceIdentity(byte[] blob)
        {
            if (blob == null)
            {
                throw new ArgumentNullException(nameof(blob));
            }
            // The adapter handles the blob format, and LoadedVersion records which version the
            // blob was read as.
            var adapter = new DeviceIdentityVersionAdapter();
            var deviceInstance = adapter.CreateFromBlob(blob);
            _address = deviceInstance._address;
            _ediv = deviceInstance.Ediv;
            // The getters already return copies, so no extra copy is needed here.
            _rand = deviceInstance.Rand;
            _irk = deviceInstance.Irk;
            _ltk = deviceInstance.Ltk;
            _csrk = deviceInstance.Csrk;
            _fakeAddress = deviceInstance.FakeAddress;
            _loadedVersion = deviceInstance._loadedVersion;
            // Flags are taken from the loaded instance rather than recomputed, so they reflect the
            // blob.
            ContentFlags = deviceInstance.ContentFlags;
            _initialized = true;
        }

        /// <summary>
        /// Create a Nibelung device identity from a list of known values.
        /// </summary>
        /// <param name="address">Address of device</param>
        /// <param name="ediv">EDIV</param>
        /// <param name="irk">Identity resolving key (IRK) or <see langword="null" /></param>
        /// <param name="ltk">Long term key (LTK) or <see langword="null" /></param>
        /// <param name="rand">Rand or <see langword="null" /></param>
        /// <param name="csrk">Connection signature resolving key (CSRK)</param>
        /// <param name="fakeAddress">Fake address of device</param>
        /// <exception cref="ArgumentNullException"><paramref name="address" /> is <see langword="null" />.
        /// <para>-or-</para>
        /// <paramref name="fakeAddress" /> is <see langword="null" />.</exception>
        /// <exception cref="ArgumentException"><paramref name="irk" /> is not 16 bytes.
        /// <para>-or-</para>
        /// <paramref name="ltk" /> is not 16 bytes.
        /// <para>-or-</para>
        /// <paramref name="rand" /> is not 8 bytes.
        /// <para>-or-</para>
        /// <paramref name="csrk" /> is not 16 bytes.</exception>
        internal DeviceIdentity(Address address, ushort ediv, byte[] irk, byte[] ltk, byte[] rand, byte[] csrk, Address fakeAddress, int loadedVersion)
        {
            if (address == null)
            {
                throw new ArgumentNullException(nameof(address));
            }
            // Each key is optional, but when present IRK, LTK and CSRK must be 16 bytes and Rand
            // must be 8 bytes.
            if (irk != null && irk.Length != 16)
            {
                throw new ArgumentException("Must be 16 bytes", nameof(irk));
            }
            if (ltk != null && ltk.Length != 16)
            {
                throw new ArgumentException("Must be 16 bytes", nameof(ltk));
            }
            if (rand != null && rand.Length != 8)
            {
                throw new ArgumentException("Must be 8 bytes", nameof(rand));
            }
            if (csrk != null && csrk.Length != 16)
            {
                throw new ArgumentException("Must be 16 bytes", nameof(csrk));
            }
            // The fake address is checked after the key lengths, so a bad key length is reported
            // before a missing fake address.
            _fakeAddress = fakeAddress ?? throw new ArgumentNullException(nameof(fakeAddress));
            _address = Address.FromAddress(address);
            _ediv = ediv;
            _rand = rand != null ? rand.ToArray() : null;
            _irk = irk != null ? irk.ToArray() : null;
            _ltk = ltk != null ? ltk.ToArray() : null;
            _csrk = csrk != null ? csrk.ToArray() : null;
            _loadedVersion = loadedVersion;
            // Must be set before ComputeContentFlags, which returns None while uninitialized and
            // whose Has* getters would throw.
            _initialized = true;
            ContentFlags = ComputeContentFlags();
        }

        /// <summary>
        /// Load a DeviceIdentity from a SerializationInfo object
        /// </summary>
        /// <exception cref="ArgumentNullException"><paramref name="info" /> is <see langword="null" />.</exception>
        internal DeviceIdentity(SerializationInfo info, StreamingContext context)
        {
            if (info == null)
            {
                throw new ArgumentNullException(nameof(info));
            }
            var adapter = new DeviceIdentityVersionAdapter();
            // A missing "di" entry becomes an empty blob, so the adapter reports the failure
            // instead of a SerializationException.
            var deviceInstance = adapter.CreateFromBlob(SafeGetArrayType(info, "di"));
            _address = deviceInstance._address;
            _ediv = deviceInstance.Ediv;
            _rand = deviceInstance.Rand;
            _irk = deviceInstance.Irk;
            _ltk = deviceInstance.Ltk;
            _csrk = deviceInstance.Csrk;
            _fakeAddress = deviceInstance.FakeAddress;
            _loadedVersion = deviceInstance._loadedVersion;
            ContentFlags = deviceInstance.ContentFlags;
            _initialized = true;
        }

        /// <summary>
        /// Create a Nibelung device identity from a list of known values.
        /// </summary>
        /// <param name="address">Address of device</param>
        /// <param name="ediv">EDIV</param>
        /// <param name="irk">Identity resolving key (IRK) or <see langword="null" /></param>
        /// <param name="ltk">Long term key (LTK) or <see langword="null" /></param>
        /// <param name="rand">Rand or <see langword="null" /></param>
        /// <param name="csrk">Connection signature resolving key (CSRK)</param>
        /// <param name="fakeAddress">Fake address of device</param>
        /// <returns>New instance of a DeviceIdentity</returns>
        /// <exception cref="ArgumentNullException"><paramref name="address" /> is <see langword="null" />.
        /// <para>-or-</para>
        /// <paramref name="fakeAddress" /> is <see langword="null" />.</exception>
        /// <exception cref="ArgumentException"><paramref name="irk" /> is not 16 bytes.
        /// <para>-or-</para>
        /// <paramref name="ltk" /> is not 16 bytes.
        /// <para>-or-</para>
        /// <paramref name="rand" /> is not 8 bytes.
        /// <para>-or-</para>
        /// <paramref name="csrk" /> is not 16 bytes.</exception>
        public static DeviceIdentity CreateFromKnownValues(Address address, ushort ediv, byte[] irk, byte[] ltk, byte[] rand, byte[] csrk, Address fakeAddress)
        {
            // Identities built in code are stamped with the latest format version.
            var loadedVersion = DeviceIdentityVersionAdapter.GetLatestVersionNumber();
            return new DeviceIdentity(address, ediv, irk, ltk, rand, csrk, fakeAddress, loadedVersion);
        }

        /// <summary>
        /// Populates a <see cref="SerializationInfo"/> with the data needed to deserialize the target object.
        /// </summary>
        /// <param name="info">The object instance where is scheduled to be serialized.</param>
        /// <param name="context">The target <see cref="StreamingContext"/> for this serialization.</param>
        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            if (info == null)
            {
                throw new ArgumentNullException(nameof(info));
            }
            var adapter = new DeviceIdentityVersionAdapter();
            // Only the versioned blob is stored, under the name "di" that the deserializing
            // constructor reads.
            var deviceBlob = adapter.ToBlob(this);
            info.AddValue("di", deviceBlob);
        }

        /// <summary>
        /// Schema for loading this objet as Xml
        /// </summary>
        public XmlSchema GetSchema()
        {
            return null;
        }

        /// <summary>
        /// Loads the xml object
        /// </summary>
        /// <exception cref="ArgumentNullException"><paramref name="reader" /> is <see langword="null" />.</exception>
        /// <exception cref="InvalidDeviceIdentityException">Invalid XML file. Blob is missing or blob is corrupted.</exception>
        public void ReadXml(System.Xml.XmlReader reader)
        {
            if (reader == null)
            {
                throw new ArgumentNullException(nameof(reader));
            }
            // Consumes the current element from the reader, whether or not it turns out to be
            // valid.
            if (!(XNode.ReadFrom(reader) is XElement xelement))
            {
                throw new InvalidDeviceIdentityException("Invalid DeviceIdentity xml object");
            }
            XAttribute blobAttribute = xelement.Attribute("blob");
            if (blobAttribute == null)
            {
                throw new InvalidDeviceIdentityException("Invalid DeviceIdentity xml object. Blob is missing");
            }
            // Loads through the blob constructor and then copies the fields, because the instance
            // is already created by the XML serializer.
            var deviceInstance = new DeviceIdentity(Convert.FromBase64String(blobAttribute.Value));
            _address = deviceInstance._address;
            _ediv = deviceInstance.Ediv;
            _rand = deviceInstance.Rand;
            _irk = deviceInstance.Irk;
            _ltk = deviceInstance.Ltk;
            _csrk = deviceInstance.Csrk;
            _fakeAddress = deviceInstance.FakeAddress;
            _loadedVersion = deviceInstance._loadedVersion;
            ContentFlags = deviceInstance.ContentFlags;
            _initialized = true;
        }

        /// <summary>
        /// Writes the xml object
        /// </summary>
        /// <exception cref="ArgumentNullException"><paramref name="writer" /> is <see langword="null" />.</exception>
        /// <exception cref="InvalidOperationException">DeviceIdentity not initialized</exception>
        public void WriteXml(System.Xml.XmlWriter writer)
        {
            if (writer == null)
            {
                throw new ArgumentNullException(nameof(writer));
            }
            CheckInitialized();
            var blob = ToBlob();
            // Writes only an attribute; the enclosing element comes from the XML serializer, and
            // ReadXml expects this "blob" attribute.
            writer.WriteAttributeString("blob", Convert.ToBase64String(blob));
        }

        /// <summary>
        /// Returns a blob representation of this object
        /// </summary>
        /// <exception cref="InvalidOperationException">DeviceIdentity not initialized</exception>
        public byte[] ToBlob()
        {
            CheckInitialized();
            var adapter = new DeviceIdentityVersionAdapter();
            return adapter.ToBlob(this);
        }

        /// <summary>
        /// HasRand sets the flag covering both Rand and EDIV, since EDIV is always present as a
        /// value type.
        /// </summary>
        private DiContentFlags ComputeContentFlags()
        {
            var flags = DiContentFlags.None;
            if (_initialized)
            {
                flags |= DiContentFlags.HasAddress;
                if (HasIrk)
                {
                    flags |= DiContentFlags.HasIrk;
                }
                if (HasCsrk)
                {
                    flags |= DiContentFlags.HasCsrk;
                }
                if (HasLtk)
                {
                    flags |= DiContentFlags.HasLtk;
                }
                if (HasRand)
                {
                    flags |= DiContentFlags.HasRandAndEdiv;
                }
            }
            return flags;
        }

        private static byte[] SafeGetArrayType(SerializationInfo info, string name)
        {
            try
            {
                return (byte[])info.GetValue(name, typeof(byte[]));
            }
            catch (SerializationException)
            {
                // An empty array stands for a missing entry and is left for the adapter to reject.
                return new byte[0];
            }
        }

        private void CheckInitialized()
        {
            if (!_initialized)
            {
                throw new InvalidOperationException("DeviceIdentity not initialized");
            }
        }

        private bool Equals(DeviceIdentity other)
        {
            // Equality compares every field that feeds the hash code; uninitialized instances
            // compare as equal only to each other.
            if (!_initialized || !other._initialized)
            {
                return _initialized == other._initialized;
            }
            return Equals(_address, other._address)
                && BytesEqual(_irk, other._irk)
                && BytesEqual(_ltk, other._ltk)
                && BytesEqual(_csrk, other._csrk)
                && _ediv == other._ediv
                && BytesEqual(_rand, other._rand)
                && Equals(_fakeAddress, other._fakeAddress)
                && _contentFlags == other._contentFlags;
        }

        private static bool BytesEqual(byte[] left, byte[] right)
        {
            return left == null ? right == null : right != null && left.SequenceEqual(right);
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }
            if (ReferenceEquals(this, obj))
            {
                return true;
            }
            var instance = obj as DeviceIdentity;
            return instance != null && Equals(instance);
        }

        public override int GetHashCode()
        {
            // All uninitialized instances share one constant hash and therefore compare as equal
            // to each other.
            if (!_initialized)
            {
                return 3339;
            }
            // The 397 multiply and XOR chain may overflow; unchecked lets it wrap instead of
            // throwing.
            unchecked
            {
                var hashCode = 524269;
                hashCode = (hashCode * 397) ^ (_address != null ? _address.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (_irk != null ? HashHelpers.ComputeHash(_irk) : 0);
                hashCode = (hashCode * 397) ^ (_ltk != null ? HashHelpers.ComputeHash(_ltk) : 0);
                hashCode = (hashCode * 397) ^ (_csrk != null ? HashHelpers.ComputeHash(_csrk) : 0);
                hashCode = (hashCode * 397) ^ _ediv.GetHashCode();
                hashCode = (hashCode * 397) ^ (_rand != null ? HashHelpers.ComputeHash(_rand) : 0);
                hashCode = (hashCode * 397) ^ (_fakeAddress != null ? _fakeAddress.GetHashCode() : 0);
                // ContentFlags is part of the hash, so identities with the same keys but different
                // flags from loading compare as unequal.
                hashCode = (hashCode * 397) ^ ContentFlags.GetHashCode();
                return hashCode;
            }
        }

        public static bool operator ==(DeviceIdentity left, DeviceIdentity right)
        {
            // Uses object.Equals, which handles null on either side before calling the override.
            return Equals(left, right);
        }

        public static bool operator !=(DeviceIdentity left, DeviceIdentity right)
        {
            return !Equals(left, right);
        }

        [ExcludeFromCodeCoverage]
        public override string ToString()
        {
            if (!_initialized)
            {
                return "Not initialized";
            }
            return $"Address: {_address}";
        }
        #endregion
    }
}

using System;
using System.Text;
using CyveZo.Ratatosk.Communication;
using CyveZo.Ratatosk.Communication.Properties;

namespace CyveZo.Ratatosk
{
    /// <summary>
    /// A value class used to uniquely identify a communication device, which is uniquely identified
    /// by its <see cref="DeviceName" /> and <see cref="InstanceName" />.
    /// </summary>
    [Serializable]
    public class CommunicationDeviceId : IEquatable<CommunicationDeviceId>, IComparable<CommunicationDeviceId>, IComparable
    {
        /// <summary>
        /// The name of the device. Cannot be null.
        /// </summary>
        public string DeviceName { get; private set; }

        /// <summary>
        /// The instance name of the device. To support uniqueness between devices otherwise not distinguishable. Cannot be null.
        /// </summary>
        public string InstanceName { get; private set; }

        /// <summary>
        /// The name of the communication device i.e. if DeviceName == Bumblebee and InstanceName == USB Connection
        /// Name == Bumblebee:USB Connection.
        /// </summary>
        public string Name { get; private set; }

        /// <summary>
        /// Gets the path to the communication device if available. Can be null.
        /// </summary>
        public string DevicePath { get; private set; }

        private string backingDevicePath;
        /// <summary>
        /// Gets the path to the backing communication device if available. Can be null.
        /// </summary>

        public string BackingDevicePath
        {
            // Falls back to DevicePath when no backing path was given, so this is null only when
            // both are.
            get { return backingDevicePath ?? DevicePath; }
            private set { backingDevicePath = value; }
        }

        /// <summary>
        /// Gets whether device is wireless or not. Can only be true for Wireless Precept.
        /// </summary>
        public bool IsWireless { get; private set; }


        /// <summary>
        /// Constructs a new instance whose <see cref="DeviceName" /> is the 
        /// substring before ':' of parameter <paramref name="deviceName" /> and <see cref="InstanceName" /> the 
        /// subtring after ':'. If <paramref name="deviceName" /> doesn't contain a ':', <see cref="DeviceName" /> is
        /// the same as <paramref name="deviceName" /> and <see cref="InstanceName" /> is an empty string.
        /// </summary>
        /// <param name="deviceName">Must be the name of a device. All characters after a ':' is used as the instance name.</param>
        /// <exception cref="ArgumentNullException">If <paramref name="deviceName" /> is null.</exception>
        /// <exception cref="ArgumentException">If <paramref name="deviceName" /> is empty</exception>
        public CommunicationDeviceId(string deviceName)
        {
            if (deviceName == null)
                throw new ArgumentNullException("deviceName");

            // Only the first ':' splits; "A:B:C" yields DeviceName "A" and InstanceName "B:C".
            int instanceNameLocation = deviceName.IndexOf(':');
            if (instanceNameLocation >= 0)
            {
                DeviceName = deviceName.Substring(0, instanceNameLocation);
                InstanceName = deviceName.Substring(instanceNameLocation + 1);

                // An empty device part such as ":X" is rejected, but a string with no ':' is
                // accepted even when empty, despite the documented exception.
                if (0 == DeviceName.Length)
                    throw new ArgumentException(Resources.NonEmptyStringRequired, "deviceName");
            }
            else
            {
                DeviceName = deviceName;
                InstanceName = string.Empty;
                // DevicePath stays null for ids parsed from a name, so equality for them falls
                // back to Name.
                DevicePath = null;
            }

            ComputeName();
        }

        /// <summary>
        /// Constructs a new instance from the parameters given. The <see cref="Name" /> of the created instance will
        /// be the concatenation of <paramref name="deviceName" /> with string.Empty if <paramref name="instanceName" />
        /// is an empty string and <paramref name="deviceName" /> concatenated with <paramref name="instanceName" />,
        /// separated by ':' otherwise.
        /// </summary>
        /// <exception cref="ArgumentNullException">When <paramref name="deviceName" /> or <paramref name="instanceName" /> is null.</exception>
        public CommunicationDeviceId(string deviceName, string instanceName) 
        {
            if (deviceName == null)
				throw new ArgumentNullException(nameof(deviceName));
            if (deviceName.Length == 0)
                throw new ArgumentException(Resources.NonEmptyStringRequired, nameof(deviceName));
			if (instanceName == null)
				throw new ArgumentNullException(nameof(instanceName));

			InstanceName = instanceName;
            DeviceName = deviceName;
            DevicePath = null;

            ComputeName();
        }

		/// <summary>
		/// Constructs a new instance from the parameters given. The <see cref="Name" /> of the created instance will
		/// be the concatenation of <paramref name="deviceName" /> with string.Empty if <paramref name="instanceName" />
		/// is an empty string and <paramref name="deviceName" /> concatenated with <paramref name="instanceName" />,
		/// separated by ':' otherwise.
		/// </summary>
		/// <param name="deviceName"></param>
		/// <param name="instanceName"></param>
		/// <param name="devicePath"></param>
		/// <exception cref="ArgumentNullException">When <paramref name="deviceName" /> or <paramref name="instanceName" /> is null.</exception>
		/// <exception cref="ArgumentException">When <paramref name="deviceName" /> is empty.</exception>
		public CommunicationDeviceId(string deviceName, string instanceName, string devicePath) 
            : this(deviceName, instanceName, devicePath, false, null)
        {
        }

        /// <summary>
        /// Creates new instance from the parameters given. The name of the created instance will be, the concatenation
        /// of 'deviceName' and 'instanceName' (separated by ':'). For a wireless Precept, isWireless must be true
        /// and backingPath the device path of the underlying instance e.g. the USB Hid instance.
        /// </summary>
        /// <param name="deviceName"></param>
        /// <param name="instanceName"></param>
        /// <param name="devicePath"></param>
        /// <param name="isWireless"></param>
        /// <param name="backingPath"></param>
        /// <exception cref="ArgumentNullException">When deviceName or instanceName is null.</exception>
        /// <exception cref="ArgumentException">When deviceName is empty.</exception>
        internal CommunicationDeviceId(string deviceName, string instanceName, string devicePath, bool isWireless,
                                        string backingPath) 
        {
            if (deviceName == null)
                throw new ArgumentNullException("deviceName");
            if (deviceName.Length == 0)
                throw new ArgumentException(Resources.NonEmptyStringRequired, "deviceName");
            if (instanceName == null)
                throw new ArgumentNullException("instanceName");

            InstanceName = instanceName;
            DeviceName = deviceName;
            DevicePath = devicePath;
            IsWireless = isWireless;
            // Stored raw; a null backingPath makes BackingDevicePath report DevicePath.
            BackingDevicePath = backingPath;

            ComputeName();
        }

        /// <summary>
        /// Creates a new device based upon this <see cref="CommunicationDeviceId" />. Please note that some devices
        /// may overide the <see cref="DeviceName"/> or <see cref="InstanceName"/> property when creating. 
        /// 
        /// </summary>
        /// <returns></returns>
        /// <exception cref="DeviceCreationException">If this <see cref="CommunicationDeviceId" /> doesn't refer 
        /// to a valid NxB1 device.</exception>
        public CommunicationDevice CreateDevice()
        {
            // Creation is delegated entirely; the device may change its DeviceName or
            // InstanceName.
            return CommunicationReflector.Instance.CreateCommunicationDevice(this);
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as CommunicationDeviceId);
        }

        public override int GetHashCode()
        {
            // Equals can match ids by DevicePath or by Name, so neither alone gives equal hashes
            // for all equal ids; a constant keeps every pair of equal ids in the same bucket.
            return 0;
        }

        public override string ToString()
        {
            return Name;
        }

        /// <summary>
        /// DevicePath is not included in this dump, only BackingDevicePath, which may show it by
        /// fallback.
        /// </summary>
        public string DumpToString()
        {
            var sb = new StringBuilder();
            sb.AppendFormat("DeviceName: {0}{1}", DeviceName, Environment.NewLine);
            sb.AppendFormat("Name: {0}{1}", Name, Environment.NewLine);
            sb.AppendFormat("InstanceName: {0}{1}", InstanceName, Environment.NewLine);
            sb.AppendFormat("BackingDevicePath: {0}{1}", BackingDevicePath, Environment.NewLine);
            sb.AppendFormat("IsWireless: {0}{1}", IsWireless, Environment.NewLine);

            return sb.ToString();
        }

        #region IEquatable<CommunicationDeviceId> Members

        public bool Equals(CommunicationDeviceId other)
        {
            // This compares through the overloaded ==, which ends via ReferenceEquals because left
            // is this and not null.
            if (other == null)
                return false;

            // When both ids carry a device path the path alone decides, regardless of names;
            // otherwise names decide.
            if (!string.IsNullOrEmpty(DevicePath) && !string.IsNullOrEmpty(other.DevicePath))
                return DevicePath.Equals(other.DevicePath);

            return Name == other.Name;
        }

        #endregion

        #region IComparable<CommunicationDeviceId> Members

        public int CompareTo(CommunicationDeviceId other)
        {
            // No null check: a null other throws NullReferenceException, unlike the object
            // overload which treats null as smaller.
            return string.Compare(Name, other.Name, StringComparison.Ordinal);
        }

        public int CompareTo(object obj)
        {
            if (null == obj)
                return 1;

            var otherChannelId = obj as CommunicationDeviceId;
            if (null == otherChannelId)
                throw new ArgumentException(Resources.ObjectMustBeCommunicationDeviceId);

            return CompareTo(otherChannelId);
        }

        #endregion


        public static bool operator ==(CommunicationDeviceId left, CommunicationDeviceId right)
        {
            // Both null counts as equal; a null left with a non-null right is unequal.
            if (ReferenceEquals(left, null))
                return ReferenceEquals(right, null);
            
            return left.Equals(right);
        }

        public static bool operator !=(CommunicationDeviceId left, CommunicationDeviceId right)
        {
            return !(left == right);
        }

        private void ComputeName()
        {
            // An empty instance name leaves no trailing ':', so "Box" and "Box:" name the same
            // device.
            Name = string.IsNullOrEmpty(InstanceName)
                    ? DeviceName
                    : DeviceName + ":" + InstanceName;
        }

        /// <summary>
        /// Matches on the full Name, the bare DeviceName, or the part before the first ':' of the
        /// given name, so "Box:Other" matches any "Box" instance. A null name throws at Contains.
        /// </summary>
        internal bool Matches(string name)
        {
            if (Name == name || DeviceName == name)
                return true;

            //if the name supplied is a device name and instance name then also compare the 
            //devicename alone in case the user wants to copy any Hi-PRO device
            if (name.Contains(":"))
            {
                var nameParts = name.Split(':');
                return nameParts[0] == Name || nameParts[0] == DeviceName;
            }
            
            return false;
        }
    }
}

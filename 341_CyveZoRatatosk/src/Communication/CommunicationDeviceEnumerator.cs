/*
 * Base for classes that discover devices of one kind and build them. Derived classes fill the id
 * and path lists in EnumerateDevices and override CreateDevice; the generic subclass sets defaults
 * from its device type. DeviceIds enumerates lazily when empty, while GetDevicePath enumerates on
 * every call and treats an instance name as a list index.
 */
using System;
using System.Collections.Generic;

namespace CyveZo.Ratatosk.Communication
{
	public abstract class CommunicationDeviceEnumerator
	{
        [System.CLSCompliant(false)]
        protected List<CommunicationDeviceId> _deviceIds = new List<CommunicationDeviceId>();

        public abstract void EnumerateDevices();

        /// <summary>
        /// Returns the live list, enumerating first if it is empty. When enumeration finds nothing,
        /// each read enumerates again.
        /// </summary>
        public List<CommunicationDeviceId> DeviceIds
		{
			get
			{
                if (this._deviceIds.Count == 0)
                {
                    this.EnumerateDevices();
                }

                return _deviceIds;
            }
			protected set
			{
				_deviceIds = value;
			}
		}


		public bool IsConformant { get; protected set; }

		public List<string> DevicePaths { get; protected set; }

		internal Type DeviceType { get; set; }

		public string[] DeviceNames { get; protected set; }

		public bool IsAvailableForFitting { get; protected set; }

        /// <summary>
        /// The default returns null, which CommunicationDeviceCache.CreateDevice turns into an
        /// InvalidOperationException.
        /// </summary>
        public virtual CommunicationDevice CreateDevice(CommunicationDeviceId deviceId) => null;

		/// <summary>
		/// Empties both lists, so the next DeviceIds read enumerates again.
		/// </summary>
		public virtual void Clear()
		{
            DevicePaths.Clear();
            _deviceIds.Clear();
        }

        /// <summary>
        /// Instance is a zero-based index: 0 up to Count - 1 is accepted. With two paths, instance
        /// 2 throws.
        /// </summary>
        public string GetDevicePath(int instance)
        {
            if (instance < 0)
            {
                throw new ArgumentException(string.Format("instance = {0}. Should be > 0", instance));
            }

            EnumerateDevices();

            if (instance >= this.DevicePaths.Count)
            {
                throw new ArgumentException(string.Format("Trying to get instance {0} but only {1} DevicePath's exist", instance, DevicePaths.Count));
            }

            return this.DevicePaths[instance];
        }

        /// <summary>
        /// Null or empty maps to index 0, "1" to index 1; text that is not an integer throws.
        /// </summary>
        public string GetDevicePath(string instanceName)
        {
            if(string.IsNullOrEmpty(instanceName))
            {
                return GetDevicePath(0);
            }

            if(!int.TryParse(instanceName, out var instance))
            {
                throw new ArgumentException("instanceName");
            }

            return GetDevicePath(instance);
        }
	}

	/// <summary>
	/// Concrete base-class for concrete enumerator classes, which enumerator devices of TDevice type.
	/// </summary>
	/// <typeparam name="TDevice">Device type that a concrete class of CommunicationDeviceEnumerator enumerates</typeparam>
	public abstract class CommunicationDeviceEnumerator<TDevice> : CommunicationDeviceEnumerator
		where TDevice : CommunicationDevice
	{
        /// <summary>
        /// Defaults: conformant, available for fitting, with the device type's name as the only
        /// device name.
        /// </summary>
        protected CommunicationDeviceEnumerator()
        {
            this.DeviceType = typeof(TDevice);
            this.DevicePaths = new List<string>();
            this.DeviceIds = new List<CommunicationDeviceId>();
            this.IsConformant = true;
            this.DeviceNames = new[] { typeof(TDevice).Name };
            this.IsAvailableForFitting = true;
        }
    }
}

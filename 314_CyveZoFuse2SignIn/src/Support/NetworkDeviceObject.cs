/*
 * Describes one network adapter through its name, status, local IP address and MAC address, each
 * kept in a private field behind a get/set property with no checks.
 */
using System.Net;
using System.Net.NetworkInformation;


namespace CyveZo.Fuse2.SignIn.Support

{
    public sealed class NetworkDeviceObject
    {
        /// <summary>
        /// Name, IP and MAC fields start as null until assigned, and the setters accept null.
        /// </summary>
        private string _AdapterName;
        private NetworkAdapterStatus _AdapterStatus;
        private IPAddress _LocalIpAddress;
        private PhysicalAddress _PhysicalAddress;

        public string AdapterName
        {
            get => _AdapterName;
            set => _AdapterName = value;
        }

        public NetworkAdapterStatus AdapterStatus
        {
            get => _AdapterStatus;
            set => _AdapterStatus = value;
        }

        public IPAddress LocalIPAddress
        {
            get => _LocalIpAddress;
            set => _LocalIpAddress = value;
        }

        /// <summary>
        /// Exposes the _PhysicalAddress field under the name MacAddress.
        /// </summary>
        public PhysicalAddress MacAddress
        {
            get => _PhysicalAddress;
            set => _PhysicalAddress = value;
        }
    }
}

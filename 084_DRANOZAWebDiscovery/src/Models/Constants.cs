/*
 * Maps each communication interface's device id to a fixed name string, so callers can look up a
 * name by device id.
 */
using DRANOZA.Fitting.Core.Interfaces.Models;

namespace DRANOZA.Web.Discovery.Models
{
    /// <summary>
    /// InterfaceNames builds a new dictionary on every access, so a caller's changes to it never
    /// show up in later reads.
    /// </summary>
    public static class Constants
    {
        /// <summary>
        /// Dictionary of interface device ids and their corresponding names.
        /// </summary>
        #pragma warning disable format
        public static Dictionary<string, string> InterfaceNames => new Dictionary<string, string>
        {
            {CommunicationInterface.NoahLinkWireless.DeviceId, "9022"},
            {CommunicationInterface.SpeedLink.DeviceId, "830"},
            {CommunicationInterface.HiproUSB.DeviceId, "828"},
            {CommunicationInterface.NoahLink.DeviceId, "829"},
            {CommunicationInterface.WebLink.DeviceId, "10337"},
        };
        #pragma warning restore format
    }
}

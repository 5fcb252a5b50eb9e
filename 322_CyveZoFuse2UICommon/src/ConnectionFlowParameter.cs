/*
 * Carries the connection window state, the left and right products and the device save option as
 * one settable parameter object.
 */
using CyveZo.Fuse3.DomainSupport.Interfaces;
using CyveZo.Fuse3.Shared.Common;
using CyveZo.XPlatform.Curves;
namespace CyveZo.Fuse2.UICommon
{
    public class ConnectionFlowParameter
    {
        public ConnectionWindowState ConnectionWindowState { get; set; }
        public IProduct RightProduct { get; set; }
        public IProduct LeftProduct { get; set; }
        public DeviceSaveOption DeviceSaveOptions { get; set; }

        /// <summary>
        /// All arguments are optional: the state defaults to Downloading and both products to null,
        /// and the save option always starts as Host.
        /// </summary>
        public ConnectionFlowParameter(ConnectionWindowState connectionWindowState = ConnectionWindowState.Downloading, IProduct rightProduct = null, IProduct leftProduct = null)
        {
            this.ConnectionWindowState = connectionWindowState;
            this.RightProduct = rightProduct;
            this.LeftProduct = leftProduct;
            this.DeviceSaveOptions = DeviceSaveOption.Host;
        }
    }
}

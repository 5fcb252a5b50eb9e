using CyveZo.Ratatosk;
using CyveZo.Ratatosk.Fitting;
using CyveZo.XPlatform.Common;
using System.Threading.Tasks;

namespace CyveZo.Fuse2.DeviceAccessLayer
{
    /// <summary>
    /// The device manager's fitting session: the Ratatosk session the handlers work through and
    /// the communicator that reaches the instruments.
    /// </summary>
    public partial class DeviceManager
    {
        internal DeviceFittingSession DeviceFittingSession { get; private set; }

        internal FittingSession FittingSession => DeviceFittingSession?.FittingSession;

        partial void CreateFittingSession()
        {
            DeviceFittingSession = new DeviceFittingSession();
        }

        /// <summary>
        /// Takes the communicator chosen outside this layer and the instruments' nodes into the
        /// fitting session, and the nodes' device information into the detection.
        /// </summary>
        partial void SetDeviceAccess(object deviceCommunicator, object leftNode, object rightNode, ref Task setting)
        {
            setting = SetDeviceAccessAsync(deviceCommunicator, leftNode as FittingNetworkNode, rightNode as FittingNetworkNode);
        }

        private async Task SetDeviceAccessAsync(object deviceCommunicator, FittingNetworkNode leftNode, FittingNetworkNode rightNode)
        {
            await DeviceFittingSession.SetDeviceCommunicatorValues(deviceCommunicator).ConfigureAwait(false);
            bool isWireless = Get<DeviceCommunication>().IsWireless;
            if (leftNode != null)
                Get<DeviceDetect>().SetDeviceInformation(EarSide.Left, new DeviceInformation(leftNode, isWireless, EarSide.Left));
            if (rightNode != null)
                Get<DeviceDetect>().SetDeviceInformation(EarSide.Right, new DeviceInformation(rightNode, isWireless, EarSide.Right));
        }

        partial void UseFittingSession(object fittingSession)
        {
            if (fittingSession is FittingSession session)
            {
                DeviceFittingSession.FittingSession = session;
                DeviceTask.SetFittingSession(session);
            }
        }

        partial void DisposeFittingSession()
        {
            DeviceFittingSession?.Dispose();
            DeviceFittingSession = null;
        }
    }
}

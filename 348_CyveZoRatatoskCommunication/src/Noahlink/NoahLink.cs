using System.Globalization;
using System.Linq;
using CyveZo.Ratatosk.Communication.Noahlink.Contracts;

namespace CyveZo.Ratatosk.Communication
{
    /// <summary>
    /// The NOAHlink programmer. Its driver runs in the NOAHlink service process, which
    /// <see cref="NoahLinkContract"/> starts and drives; every call goes through that contract.
    /// </summary>
    public class NoahLink : I2CCommunicationDevice
    {
        private static readonly Side[] AllowedSides = { Side.Left, Side.Right };

        private readonly NoahLinkContract contract = new NoahLinkContract();

        public NoahLink(string instanceName)
        {
            Enumerator = CommunicationReflector.Instance.GetEnumerator(typeof(NoahLink));
            Sides = AllowedSides;
            DevicePath = Enumerator.GetDevicePath(instanceName);
            Instance = string.IsNullOrEmpty(instanceName) ? 0 : int.Parse(instanceName, CultureInfo.InvariantCulture);
            CommunicationDeviceId = new CommunicationDeviceId("NoahLink", Instance.ToString(CultureInfo.InvariantCulture), DevicePath);
        }

        // The driver's input buffer holds 983 bytes, three of them the reply's status header.
        public override int MaxReceiveBytes => 980;

        // A send, padded to whole three-byte groups, with its 12-byte header and the closing user
        // event, fits one 1536-byte multi-command.
        public override int MaxSendBytes => 1518;

        public override void Open()
        {
            contract.Create(DevicePath, Instance);
            contract.Open(DevicePath, Instance);
        }

        public override void Close()
        {
            contract.Close(DevicePath, Instance);
        }

        protected override void SendCore(Side side, byte address, byte[] array, int offset, int count)
        {
            contract.Send(DevicePath, Instance, side, address, array, offset, count);
        }

        protected override void ReceiveCore(Side side, byte address, byte[] array, int offset, int count)
        {
            contract.Receive(DevicePath, Instance, side, address, array, offset, count);
        }

        protected override void SetI2CSpeedCore(Side side, I2CSpeed speed)
        {
            contract.SetI2CSpeed(DevicePath, Instance, side, speed);
        }

        protected internal override void Execute(I2CCommunicationDeviceBatch batch)
        {
            contract.ExecuteBatch(DevicePath, Instance, batch.Commands.ToArray());
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                contract.Dispose(DevicePath, Instance);
            }
            base.Dispose(disposing);
        }
    }
}

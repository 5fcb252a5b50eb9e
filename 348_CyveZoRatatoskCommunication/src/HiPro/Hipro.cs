using System.Globalization;
using System.Linq;
using CyveZo.Ratatosk.Communication.HiPro.Contracts;

namespace CyveZo.Ratatosk.Communication
{
    /// <summary>
    /// The HiPro programmer. Its driver runs in the HiPro service process, which
    /// <see cref="HiProContract"/> starts and drives; every call goes through that contract.
    /// </summary>
    public class Hipro : I2CCommunicationDevice
    {
        private static readonly Side[] AllowedSides = { Side.Left, Side.Right };

        private readonly HiProContract contract = new HiProContract();

        public Hipro(CommunicationDeviceId deviceId)
        {
            Enumerator = CommunicationReflector.Instance.GetEnumerator(typeof(Hipro));
            Sides = AllowedSides;
            CommunicationDeviceId = deviceId;
            DevicePath = deviceId.DevicePath;
            Instance = string.IsNullOrEmpty(deviceId.InstanceName) ? 0 : int.Parse(deviceId.InstanceName, CultureInfo.InvariantCulture);
        }

        public override int MaxReceiveBytes => 300;

        public override int MaxSendBytes => 300;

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

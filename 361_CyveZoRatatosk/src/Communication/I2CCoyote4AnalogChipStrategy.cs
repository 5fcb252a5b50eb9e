/*
 * Reads and writes registers of the Coyote4 analog chip over I2C. Each access first sends the
 * switch-closing message to I2C address 0x2F, then probes the version register at 0x2B to pick the
 * chip type. It runs one batch for that type and finally sends the switch-opening message. AD43
 * and AD44 use register-addressed 16-bit transfers at 0x2B with opposite byte orders, while AD2
 * moves a whole 8-byte value at 0x2A with no register address. Each batch drops the bus to 100 kHz
 * for the transfer and returns it to Fast35 before executing.
 */
namespace CyveZo.Ratatosk.Communication
{
    /// <summary>
    /// The <see cref="I2CCoyote4AnalogChipStrategy"/> contains methods for reading from and writing to the Coyote 4 Analog Chip.
    /// </summary>
    [ImplementsCommunicationStrategy(deviceType: typeof(I2CCommunicationDevice), platformType: typeof(Coyote4ArmPlatform), protocols: Protocols.I2CIfx, SpaceName = "AnalogChip")]
    public class I2CCoyote4AnalogChipStrategy : RegisterSpace64Strategy
    {
        private const byte ADVersionRegisterAddress = 0x1F;

        private readonly I2CCommunicationDevice device;

        public I2CCoyote4AnalogChipStrategy(CommunicationDevice device)
        {
            // This is a direct cast, so any other device type throws InvalidCastException here.
            this.device = (I2CCommunicationDevice)device;
        }

        [System.Security.Permissions.SecurityPermission(System.Security.Permissions.SecurityAction.LinkDemand, UnmanagedCode = true)]
        public override long Read(Side side, int address)
        {
            CloseSwitch(side);
            ADType adType = DetectChipType(side);
            long value = 0;

            if (adType == ADType.AD44 || adType == ADType.AD43)
            {

                using (I2CCommunicationDeviceBatch batch = new I2CCommunicationDeviceBatch(device, side))
                {
                    batch.SetSpeed(I2CSpeed.Speed100Khz);
                    // Only the low 8 bits of address are sent, so 0x123 selects register 0x23.
                    var sendBuffer = new byte[] { (byte)(address & 0xFF) };
                    batch.Send(0x2B, sendBuffer);

                    var receiveBuffer = new byte[2];
                    batch.Receive(0x2B, receiveBuffer);

                    batch.SetSpeed(I2CSpeed.Fast35);
                    batch.Execute();
                    // receiveBuffer is decoded only after Execute. AD44 is little-endian and AD43
                    // big-endian: bytes {0x34, 0x12} give 0x1234 on AD44 and 0x3412 on AD43.
                    if (adType == ADType.AD44)
                    {
                        value = (receiveBuffer[1] << 8) + (receiveBuffer[0] & 0xFF);
                    }
                    else
                    {
                        value = (receiveBuffer[0] << 8) + (receiveBuffer[1] & 0xFF);
                    }
                }
            }
            else
            {
                using (I2CCommunicationDeviceBatch batch = new I2CCommunicationDeviceBatch(device, side))
                {
                    batch.SetSpeed(I2CSpeed.Speed100Khz);

                    var receiveBuffer = new byte[8];
                    // address plays no part in this branch; the chip's whole 8-byte value is read.
                    batch.Receive(0x2A, receiveBuffer);

                    batch.SetSpeed(I2CSpeed.Fast35);
                    batch.Execute();

                    // The loop walks from the last byte down, so receiveBuffer[0] ends up as the
                    // low byte. If byte 7 is 0x80 or more, the resulting long is negative.
                    for (var i = 7; i >= 0; i--)
                    {
                        value = (value << 8) + receiveBuffer[i];
                    }
                }
            }

            OpenSwitch(side);
            return value;
        }

        [System.Security.Permissions.SecurityPermission(System.Security.Permissions.SecurityAction.LinkDemand, UnmanagedCode = true)]
        public override void Write(Side side, int address, long value)
        {
            CloseSwitch(side);
            ADType adType = DetectChipType(side);

            if (adType == ADType.AD44 || adType == ADType.AD43)
            {
                using (I2CCommunicationDeviceBatch batch = new I2CCommunicationDeviceBatch(device, side))
                {
                    batch.SetSpeed(I2CSpeed.Speed100Khz);

                    byte[] sendBuffer;
                    // This mirrors the byte orders of Read: value 0x1234 at register 0x05 is sent
                    // as 05 34 12 on AD44 and 05 12 34 on AD43. Bits above the low 16 are dropped.
                    if (adType == ADType.AD44)
                    {
                        sendBuffer = new[]
                        {
                            (byte)(address & 0xFF),
                            (byte)(value & 0xFF),
                            (byte)(value >> 8)
                        };
                    }
                    else
                    {
                        sendBuffer = new[]
                        {
                            (byte)(address & 0xFF),
                            (byte)(value >> 8),
                            (byte)(value & 0xFF)
                        };
                    }

                    batch.Send(0x2B, sendBuffer);
                    batch.SetSpeed(I2CSpeed.Fast35);
                    batch.Execute();
                }
            }
            else
            {
                using (I2CCommunicationDeviceBatch batch = new I2CCommunicationDeviceBatch(device, side))
                {
                    batch.SetSpeed(I2CSpeed.Speed100Khz);

                    var sendBuffer = new byte[8];
                    // The value is sent little-endian with byte 0 first, matching how Read
                    // reassembles it. address is not used in this branch.
                    for (var i = 0; i < 8; i++)
                    {
                        sendBuffer[i] = (byte)(value >> (i * 8));
                    }

                    batch.Send(0x2A, sendBuffer);
                    batch.SetSpeed(I2CSpeed.Fast35);
                    batch.Execute();
                }
            }

            OpenSwitch(side);
        }

        /// <summary>
        /// Runs before every Read and Write. This message and the one in OpenSwitch go to 0x2F and
        /// differ only in their second byte.
        /// </summary>
        private void CloseSwitch(Side side)
        {
            using (I2CCommunicationDeviceBatch batch = new I2CCommunicationDeviceBatch(device, side))
            {
                var sendBuffer = new byte[] { 0x00, 0x80 };
                batch.Send(0x2F, sendBuffer);
                batch.Execute();
            }
        }

        private void OpenSwitch(Side side)
        {
            using (I2CCommunicationDeviceBatch batch = new I2CCommunicationDeviceBatch(device, side))
            {
                var sendBuffer = new byte[] { 0x00, 0x88 };
                batch.Send(0x2F, sendBuffer);
                batch.Execute();
            }
        }

        /// <summary>
        /// The version register 0x1F is read at 0x2B. Exactly 0x04 followed by 0x4A means AD44, and
        /// any other reply means AD43. Any exception from the batch is taken to mean AD2.
        /// </summary>
        private ADType DetectChipType(Side side)
        {
            try
            {
                using (I2CCommunicationDeviceBatch batch = new I2CCommunicationDeviceBatch(device, side))
                {
                    batch.SetSpeed(I2CSpeed.Speed100Khz);

                    byte[] sendBuffer = new byte[] { ADVersionRegisterAddress };
                    batch.Send(0x2B, sendBuffer);

                    byte[] receiveBuffer = new byte[2];
                    batch.Receive(0x2B, receiveBuffer);

                    batch.SetSpeed(I2CSpeed.Fast35);
                    batch.Execute();

                    if (receiveBuffer[0] == 0x04 && receiveBuffer[1] == 0x4A) return ADType.AD44;
                    return ADType.AD43;
                }
            }
            catch
            {
                return ADType.AD2;
            }
        }

        /// <summary>
        /// Read and Write treat AD2 as the 8-byte device at 0x2A and the other two types as 16-bit
        /// register devices at 0x2B.
        /// </summary>
        public enum ADType
        {
            AD2 = 0,
            AD43 = 1,
            AD44 = 2
        }
    }
}

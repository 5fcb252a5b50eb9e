// Stand-in for an instrument on a SpeedLink I2C bus (part of the SpeedLink programmer stand-in): a
// Coyote chip whose memories are kept in one image file, at these offsets:
//   0x000000  registers, bytes at 16-bit register addresses (the chip's switch addresses)
//   0x010000  Xram, 64Ki little-endian 16-bit words
//   0x030000  peripheral registers, 64Ki little-endian 16-bit words
//   0x050000  flash, bytes (2 MiB)
// A part of the file that is not there reads as zeros. What each I2C address takes:
//   switch addresses (any other): a write's first two bytes (high, low) set the register pointer and
//     the bytes after them are stored from there on; a read gives the bytes from the pointer on. A
//     one-byte write resets the chip (its firmware stops).
//   0x28 (ISI): three-byte frames, an instruction and its 16-bit argument (low byte first):
//     0x02/0x03 set the high/low half of the address; 0x0D asks for the Xram words from the address
//     (the next read gives them), 0x09 writes the words that follow it to Xram from the address;
//     0x0C asks for the peripheral register at the address, 0x08 writes the argument to it;
//     0x17 selects a function and 0x18 executes it: the next read gives its answer, which the
//     firmware keeps in its table, the Xram word at 0xFF00 + function;
//     0x14 starts the firmware: it reads the boot request from peripheral register 0x300 and writes
//     the boot indicator at Xram 64 (0x5151: 0xF1E2 OS running, 0x9531: 0xF1E3 DFU, 0x5311: 0xF1E4
//     service mode).
//   0x25 (host command buffer): a write is a command (command, location, word count, 24-bit
//     address, low byte first, then the words written); the next read gives the command, the
//     acknowledge 0x02 and the words read. Commands 0x42/0x43 read 2/3-byte words, 0x52/0x53 write
//     them; locations 0x21 Xram, 0x2A peripheral, 0x23/0x24 flash (byte addressed). A command of
//     two bytes: 0x42 reads the firmware's setting for that location (as 0x29, the largest message
//     in words), the Xram word at 0xFF00 + location of its table; 0x52 0x2B (enable LDO) is
//     acknowledged. Any other command is answered without the acknowledge.
// Switching the bus power on starts the chip with the register pointer at zero.
using System;
using System.IO;
using System.Linq;

namespace CyveZo.Ratatosk.Windows
{
    internal sealed class SimulatedInstrument
    {
        private const int RegisterSize = 0x10000;
        private const long XramOffset = 0x10000;
        private const long PeripheralOffset = 0x30000;
        private const long FlashOffset = 0x50000;
        private const int FlashSize = 0x200000;

        private const byte IsiAddress = 0x28;
        private const byte HostBufferAddress = 0x25;

        private const int FirmwareTable = 0xFF00;
        private const int BootRequestRegister = 0x300;
        private const int BootIndicator = 64;

        private readonly string imageFile;
        private int pointer;
        private bool powered;
        private int address;
        private int function;
        private byte[] reply = new byte[0];

        public SimulatedInstrument(string imageFile)
        {
            this.imageFile = imageFile;
        }

        public void SetPower(bool on)
        {
            if (on && !powered)
            {
                pointer = 0;
            }

            powered = on;
        }

        public void Write(byte i2cAddress, byte[] data)
        {
            if (i2cAddress == IsiAddress)
            {
                Instruction(data);
            }
            else if (i2cAddress == HostBufferAddress)
            {
                HostCommand(data);
            }
            else if (data.Length >= 2)
            {
                pointer = (data[0] << 8) | data[1];
                Store(pointer, data.Skip(2).ToArray());
            }
        }

        public byte[] Read(byte i2cAddress, int count)
        {
            if (i2cAddress == IsiAddress || i2cAddress == HostBufferAddress)
            {
                var data = new byte[count];
                Array.Copy(reply, data, Math.Min(count, reply.Length));
                return data;
            }

            var bytes = Load((pointer % RegisterSize), count);
            pointer = (pointer + count) % RegisterSize;
            return bytes;
        }

        private void Instruction(byte[] data)
        {
            if (data.Length < 3)
            {
                return;
            }

            var argument = data[1] | (data[2] << 8);
            switch (data[0])
            {
                case 0x02:
                    address = (address & 0xFFFF) | (argument << 16);
                    break;
                case 0x03:
                    address = (address & ~0xFFFF) | argument;
                    break;
                case 0x0D:
                    reply = Load(XramOffset + 2L * (address & 0xFFFF), 0x1000);
                    break;
                case 0x09:
                    Store(XramOffset + 2L * (address & 0xFFFF), data.Skip(1).ToArray());
                    break;
                case 0x0C:
                    reply = Load(PeripheralOffset + 2L * (address & 0xFFFF), 2);
                    break;
                case 0x08:
                    Store(PeripheralOffset + 2L * (address & 0xFFFF), data.Skip(1).Take(2).ToArray());
                    break;
                case 0x17:
                    function = argument;
                    break;
                case 0x18:
                    reply = Load(XramOffset + 2L * ((FirmwareTable + function) & 0xFFFF), 2);
                    break;
                case 0x14:
                    StartFirmware();
                    break;
            }
        }

        private void StartFirmware()
        {
            var request = Load(PeripheralOffset + 2L * BootRequestRegister, 2);
            ushort indicator;
            switch (request[0] | (request[1] << 8))
            {
                case 0x5151:
                    indicator = 0xF1E2;
                    break;
                case 0x9531:
                    indicator = 0xF1E3;
                    break;
                case 0x5311:
                    indicator = 0xF1E4;
                    break;
                default:
                    return;
            }

            Store(XramOffset + 2L * BootIndicator, BitConverter.GetBytes(indicator));
        }

        private void HostCommand(byte[] data)
        {
            reply = new byte[] { data.Length > 0 ? data[0] : (byte)0, 0x00 };
            if (data.Length < 2)
            {
                return;
            }

            var command = data[0];
            var location = data[1];
            if (data.Length == 2)
            {
                if (command == 0x42)
                {
                    reply = new byte[] { command, 0x02 }.Concat(Load(XramOffset + 2L * (FirmwareTable + location), 2)).ToArray();
                }
                else if (command == 0x52 && location == 0x2B)
                {
                    reply[1] = 0x02;
                }

                return;
            }

            if (data.Length < 6 || (command != 0x42 && command != 0x43 && command != 0x52 && command != 0x53))
            {
                return;
            }

            var wordSize = (command & 0x0F) == 0x03 ? 3 : 2;
            var count = data[2] * wordSize;
            var start = data[3] | (data[4] << 8) | (data[5] << 16);
            long offset;
            switch (location)
            {
                case 0x21:
                    offset = XramOffset + 2L * (start & 0xFFFF);
                    break;
                case 0x2A:
                    offset = PeripheralOffset + 2L * (start & 0xFFFF);
                    break;
                case 0x23:
                case 0x24:
                    offset = FlashOffset + (start % FlashSize);
                    break;
                default:
                    return;
            }

            if ((command & 0xF0) == 0x40)
            {
                reply = new byte[] { command, 0x02 }.Concat(Load(offset, count)).ToArray();
            }
            else
            {
                Store(offset, data.Skip(6).Take(count).ToArray());
                reply[1] = 0x02;
            }
        }

        private byte[] Load(long offset, int count)
        {
            var data = new byte[count];
            if (File.Exists(imageFile))
            {
                using (var image = File.OpenRead(imageFile))
                {
                    if (offset < image.Length)
                    {
                        image.Position = offset;
                        image.ReadExactly(data, 0, (int)Math.Min(count, image.Length - offset));
                    }
                }
            }

            return data;
        }

        private void Store(long offset, byte[] data)
        {
            if (data.Length == 0)
            {
                return;
            }

            using (var image = new FileStream(imageFile, FileMode.OpenOrCreate, FileAccess.Write))
            {
                image.Position = offset;
                image.Write(data, 0, data.Length);
            }
        }
    }
}

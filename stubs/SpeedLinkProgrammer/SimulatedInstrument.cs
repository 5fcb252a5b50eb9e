// Stand-in for an instrument on a SpeedLink I2C bus (part of the SpeedLink programmer stand-in):
// a register memory kept in a file. A write's first two bytes (high, low) set the register
// pointer and the bytes after them are stored from there on; a read gives the bytes from the
// pointer on. Switching the bus power on starts it with the pointer at zero.
using System;
using System.IO;

namespace CyveZo.Ratatosk.Windows
{
    internal sealed class SimulatedInstrument
    {
        private const int MemorySize = 0x10000;

        private readonly string imageFile;
        private int pointer;
        private bool powered;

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

        public void Write(byte[] data)
        {
            if (data.Length < 2)
            {
                return;
            }

            pointer = (data[0] << 8) | data[1];
            if (data.Length > 2)
            {
                var memory = Load();
                for (var i = 2; i < data.Length; i++)
                {
                    memory[(pointer + i - 2) % MemorySize] = data[i];
                }

                File.WriteAllBytes(imageFile, memory);
            }
        }

        public byte[] Read(int count)
        {
            var memory = Load();
            var data = new byte[count];
            for (var i = 0; i < count; i++)
            {
                data[i] = memory[(pointer + i) % MemorySize];
            }

            pointer = (pointer + count) % MemorySize;
            return data;
        }

        private byte[] Load()
        {
            var memory = new byte[MemorySize];
            if (File.Exists(imageFile))
            {
                var image = File.ReadAllBytes(imageFile);
                Array.Copy(image, memory, Math.Min(image.Length, MemorySize));
            }

            return memory;
        }
    }
}

using System.IO;

namespace CyveZo.Algorithm.Dooku1
{
    /// <summary>Writes a calibration record into a growing byte buffer, field by field.</summary>
    public class SerializationWriter : BinaryWriter
    {
        private readonly MemoryStream _memoryStream;

        private SerializationWriter(MemoryStream memoryStream)
            : base(memoryStream)
        {
            _memoryStream = memoryStream;
        }

        public static SerializationWriter GetWriter()
        {
            return new SerializationWriter(new MemoryStream(1024));
        }

        public void Write(short[] values)
        {
            foreach (var value in values)
            {
                Write(value);
            }
        }

        public void Write(int[] values)
        {
            foreach (var value in values)
            {
                Write(value);
            }
        }

        public void Write(sbyte[] values)
        {
            foreach (var value in values)
            {
                Write(value);
            }
        }

        /// <summary>The bytes written so far.</summary>
        public byte[] GetBuffer()
        {
            Flush();
            return _memoryStream.ToArray();
        }
    }

    /// <summary>Reads a calibration record field by field from its bytes.</summary>
    public class SerializationReader : BinaryReader
    {
        private SerializationReader(Stream stream)
            : base(stream)
        {
        }

        public static SerializationReader GetReader(byte[] values)
        {
            return new SerializationReader(new MemoryStream(values));
        }
    }
}

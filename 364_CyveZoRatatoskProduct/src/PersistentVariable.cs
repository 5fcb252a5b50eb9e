/*
 * Stores one named value of a fixed primitive or primitive-array type and writes it to or reads it
 * from a stream in binary form. Create picks the nested subclass that matches the requested type
 * exactly. Each subclass keeps the value in a typed field and casts whatever is assigned to Value.
 * Scalars are written as their raw little-endian bytes. Arrays are written as an Int32 element
 * count followed by the elements, and a null array is written as count 0. Read replaces the held
 * value with what it decodes.
 */
namespace CyveZo.Ratatosk.Product
{
    using System;
    using System.IO;

    /// <summary>
    /// Base of the typed variables. Value, Name and IsUserDefined can be set only inside this
    /// assembly.
    /// </summary>
    public abstract class PersistentVariable
    {
        /// <summary>
        /// Each get boxes the typed field, so a scalar variable hands out a new boxed object every
        /// time.
        /// </summary>
        public abstract object Value { get; internal set; }

        public bool IsUserDefined { get; internal set; }

        /// <summary>
        /// Each subclass constructor sets this from the name passed to Create. The length checks
        /// also use it as the parameter name in their exceptions.
        /// </summary>
        public string Name { get; internal set; }

        /// <summary>
        /// Write and Read must agree on the byte layout, because Read decodes exactly what Write
        /// produced for the same type.
        /// </summary>
        public abstract void Write(Stream stream);

        public abstract void Read(Stream stream);

        #region Static Methods

        /// <summary>
        /// Picks the subclass by exact type equality. Int32 is supported, but UInt32, String or a
        /// nullable Int32 reach the NotSupportedException at the end. The new variable holds the
        /// type's default: false, 0 or a null array.
        /// </summary>
        public static PersistentVariable Create(string name, Type type)
        {
            // An empty name is rejected with ArgumentNullException, the same as a null name.
            if (string.IsNullOrEmpty(name))
            {
                throw new ArgumentNullException("name");
            }
            if (type == null)
            {
                throw new ArgumentNullException("type");
            }
            if (type == typeof(Boolean))
            {
                return new BooleanPersistentVariable(name);
            }
            if (type == typeof(Byte))
            {
                return new BytePersistentVariable(name);
            }
            if (type == typeof(Int16))
            {
                return new Int16PersistentVariable(name);
            }
            if (type == typeof(Int32))
            {
                return new Int32PersistentVariable(name);
            }
            if (type == typeof(Int64))
            {
                return new Int64PersistentVariable(name);
            }
            if (type == typeof(Single))
            {
                return new SinglePersistentVariable(name);
            }
            if (type == typeof(Double))
            {
                return new DoublePersistentVariable(name);
            }
            // Array implementations next
            if (type == typeof(Byte[]))
            {
                return new ByteArrayPersistentVariable(name);
            }
            if (type == typeof(Int16[]))
            {
                return new Int16ArrayPersistentVariable(name);
            }
            if (type == typeof(Int32[]))
            {
                return new Int32ArrayPersistentVariable(name);
            }
            if (type == typeof(Int64[]))
            {
                return new Int64ArrayPersistentVariable(name);
            }
            if (type == typeof(Single[]))
            {
                return new SingleArrayPersistentVariable(name);
            }
            if (type == typeof(Double[]))
            {
                return new DoubleArrayPersistentVariable(name);
            }
            throw new NotSupportedException("PersistentVariables of type " + type.Name + " not supported.");
        }

        /// <summary>
        /// Assigning through Value unboxes with the subclass's cast, so the boxed value must be
        /// exactly the requested type. For example, Create("n", typeof(Int64), 5) throws
        /// InvalidCastException because 5 is a boxed int. A null value throws
        /// NullReferenceException for scalar types but is kept for array types.
        /// </summary>
        public static PersistentVariable Create(string name, Type type, Object value)
        {
            PersistentVariable pv = PersistentVariable.Create(name, type);
            pv.Value = value;
            return pv;
        }

        /// <summary>
        /// Reads the Int32 element count that the array Write methods put in front of the elements,
        /// and checks it before any array is allocated. A negative count throws
        /// ArgumentOutOfRangeException named after the variable.
        /// </summary>
        private static int ReadLength(BinaryReader reader, string name, int elementSize)
        {
            int len = reader.ReadInt32();
            if (len < 0)
                throw new ArgumentOutOfRangeException(name, "Negative length encountered.");
            Stream stream = reader.BaseStream;
            // On a seekable stream the count is checked against the bytes left. The long cast
            // keeps the product from overflowing: 1,000,000,000 Int64 values need 8,000,000,000
            // bytes, which is beyond Int32. With 12 bytes left, a count of 4 Int32 values (16
            // bytes) throws EndOfStreamException. Streams that cannot seek skip this check.
            if (stream.CanSeek && (long)len * elementSize > stream.Length - stream.Position)
                throw new EndOfStreamException();
            return len;
        }

        #endregion

        #region Persistent Variable Type Implementations
        #region Primitive types

        /// <summary>
        /// BinaryWriter stores the bool as one byte, and ReadBoolean treats any nonzero byte as
        /// true.
        /// </summary>
        private class BooleanPersistentVariable : PersistentVariable
        {
            private bool value;

            public override object Value 
            { 
                get { return this.value; } 
                internal set { this.value = (bool)value; }  
            }
            
            public BooleanPersistentVariable(string name)
            {
                this.Name = name;
            }

            public override void Write(Stream stream)
            {
                // The writer is not disposed, because disposing a BinaryWriter also closes its
                // stream. The same holds for every Write and Read here, so the stream stays open
                // for whatever the caller writes or reads next.
                BinaryWriter writer = new BinaryWriter(stream);
                writer.Write(this.value);
            }

            public override void Read(Stream stream)
            {
                BinaryReader reader = new BinaryReader(stream);
                this.value = reader.ReadBoolean();
            }
        }

        /// <summary>
        /// One raw byte in each direction.
        /// </summary>
        private class BytePersistentVariable : PersistentVariable
        {
            private byte value;

            public override object Value
            {
                get { return this.value; }
                internal set { this.value = (byte)value; }
            }

            public BytePersistentVariable(string name)
            {
                this.Name = name;
            }

            public override void Write(Stream stream)
            {
                BinaryWriter writer = new BinaryWriter(stream);
                writer.Write(this.value);
            }

            public override void Read(Stream stream)
            {
                BinaryReader reader = new BinaryReader(stream);
                this.value = reader.ReadByte();
            }
        }

        /// <summary>
        /// Two bytes, little-endian as BinaryWriter writes them; for example, 258 becomes the bytes
        /// 02 01.
        /// </summary>
        private class Int16PersistentVariable : PersistentVariable
        {
            private Int16 value;

            public override object Value 
            { 
                get { return this.value; } 
                internal set { this.value = (Int16)value; } 
            }
            
            public Int16PersistentVariable(string name)
            {
                this.Name = name;
            }

            public override void Write(Stream stream)
            {
                BinaryWriter writer = new BinaryWriter(stream);
                writer.Write(this.value);
            }

            public override void Read(Stream stream)
            {
                BinaryReader reader = new BinaryReader(stream);
                this.value = reader.ReadInt16();
            }
        }

        /// <summary>
        /// Four bytes, little-endian.
        /// </summary>
        private class Int32PersistentVariable : PersistentVariable
        {
            private Int32 value;

            public override object Value 
            { 
                get { return this.value; } 
                internal set { this.value = (Int32)value; } 
            }
            
            public Int32PersistentVariable(string name)
            {
                this.Name = name;
            }

            public override void Write(Stream stream)
            {
                BinaryWriter writer = new BinaryWriter(stream);
                writer.Write(this.value);
            }

            public override void Read(Stream stream)
            {
                BinaryReader reader = new BinaryReader(stream);
                this.value = reader.ReadInt32();
            }
        }

        /// <summary>
        /// Eight bytes, little-endian.
        /// </summary>
        private class Int64PersistentVariable : PersistentVariable
        {
            private Int64 value;

            public override object Value 
            { 
                get { return this.value; } 
                internal set { this.value = (Int64)value; }
            }
            
            public Int64PersistentVariable(string name)
            {
                this.Name = name;
            }

            public override void Write(Stream stream)
            {
                BinaryWriter writer = new BinaryWriter(stream);
                writer.Write(this.value);
            }

            public override void Read(Stream stream)
            {
                BinaryReader reader = new BinaryReader(stream);
                this.value = reader.ReadInt64();
            }
        }

        /// <summary>
        /// Four-byte IEEE 754 value.
        /// </summary>
        private class SinglePersistentVariable : PersistentVariable
        {
            private Single value;

            public override object Value 
            { 
                get { return this.value; } 
                internal set { this.value = (Single)value; } 
            }
            
            public SinglePersistentVariable(string name)
            {
                this.Name = name;
            }

            public override void Write(Stream stream)
            {
                BinaryWriter writer = new BinaryWriter(stream);
                writer.Write(this.value);
            }

            public override void Read(Stream stream)
            {
                BinaryReader reader = new BinaryReader(stream);
                this.value = reader.ReadSingle();
            }
        }

        /// <summary>
        /// Eight-byte IEEE 754 value.
        /// </summary>
        private class DoublePersistentVariable : PersistentVariable
        {
            private Double value;

            public override object Value 
            { 
                get { return this.value; } 
                internal set { this.value = (Double)value; } 
            }
            
            public DoublePersistentVariable(string name)
            {
                this.Name = name;
            }

            public override void Write(Stream stream)
            {
                BinaryWriter writer = new BinaryWriter(stream);
                writer.Write(this.value);
            }

            public override void Read(Stream stream)
            {
                BinaryReader reader = new BinaryReader(stream);
                this.value = reader.ReadDouble();
            }
        }

        #endregion

        #region Array types

        /// <summary>
        /// Laid out as an Int32 count followed by the raw bytes. Unlike the other arrays, a count
        /// of 0 reads back as an empty array rather than null, so a null value that was written
        /// returns as an empty one.
        /// </summary>
        private class ByteArrayPersistentVariable : PersistentVariable
        {
            private byte[] value;

            public override object Value
            { 
                get { return this.value; } 
                internal set { this.value = (byte[])value; } 
            }

            public ByteArrayPersistentVariable(string name)
            {
                this.Name = name;
            }

            public override void Write(Stream stream)
            {
                BinaryWriter writer = new BinaryWriter(stream);

                if (this.value == null)
                {
                    // A null array is written as count 0 with no elements, the same bytes as an
                    // empty array.
                    writer.Write(0);
                    return;
                }

                writer.Write(this.value.Length);

                // Write(byte[]) adds no length prefix of its own, so the count written above is
                // the only one.
                writer.Write(this.value);
            }

            public override void Read(Stream stream)
            {
                // Cleared first, so a Read that throws leaves null instead of the previous value.
                this.value = null;
                BinaryReader reader = new BinaryReader(stream);
                int len = reader.ReadInt32();
                if (len < 0)
                    throw new ArgumentOutOfRangeException(this.Name, "Negative length encountered.");
                Stream baseStream = reader.BaseStream;
                // Instead of throwing like ReadLength, this cuts a count that is larger than the
                // remaining bytes: a count of 100 with 40 bytes left reads 40 bytes. ReadBytes
                // also returns fewer bytes at the end of a stream that cannot seek, so the array
                // can be shorter than the written count.
                if (baseStream.CanSeek)
                {
                    len = (int)Math.Max(0L, Math.Min((long)len, baseStream.Length - baseStream.Position));
                }
                this.value = reader.ReadBytes(len);
            }
        }

        /// <summary>
        /// Laid out as an Int32 count followed by each element in two little-endian bytes; {1, 2}
        /// takes 4 + 4 = 8 bytes.
        /// </summary>
        private class Int16ArrayPersistentVariable : PersistentVariable
        {
            private Int16[] value;

            public override object Value 
            { 
                get { return this.value; } 
                internal set { this.value = (Int16[])value; }
            }

            public Int16ArrayPersistentVariable(string name)
            {
                this.Name = name;
            }

            public override void Write(Stream stream)
            {
                BinaryWriter writer = new BinaryWriter(stream);
                if (this.value == null)
                {
                    writer.Write(0);
                    return;
                }
                writer.Write(this.value.Length);
                // Elements are written one at a time, because BinaryWriter has no overload for
                // short arrays.
                foreach (Int16 i in this.value)
                {
                    writer.Write(i);
                }
            }

            public override void Read(Stream stream)
            {
                this.value = null; // reset
                BinaryReader reader = new BinaryReader(stream);
                int len = ReadLength(reader, this.Name, sizeof(short));
                // A count of 0 leaves the value null, so an empty array that was written comes
                // back as null.
                if (len != 0)
                {
                    this.value = new short[len];
                    for (int index = 0; index < len; index++)
                    {
                        this.value[index] = reader.ReadInt16();
                    }
                    return;
                }
                if ( len < 0 )
                    throw new ArgumentOutOfRangeException(this.Name, "Negative length encountered.");
            }
        }

        /// <summary>
        /// Same layout as the Int16 array with four bytes per element; {7} is written as 01 00 00
        /// 00 07 00 00 00.
        /// </summary>
        private class Int32ArrayPersistentVariable : PersistentVariable
        {
            private Int32[] value;

            public override object Value
            { 
                get { return this.value; } 
                internal set { this.value = (Int32[])value; }
            }

            public Int32ArrayPersistentVariable(string name)
            {
                this.Name = name;
            }

            public override void Write(Stream stream)
            {
                BinaryWriter writer = new BinaryWriter(stream);
                if (this.value == null)
                {
                    writer.Write(0);
                    return;
                }
                writer.Write(this.value.Length);
                foreach (Int32 i in this.value)
                {
                    writer.Write(i);
                }
            }

            public override void Read(Stream stream)
            {
                value = null; // reset
                BinaryReader reader = new BinaryReader(stream);
                int len = ReadLength(reader, this.Name, sizeof(int));
                if (len != 0)
                {
                    value = new int[len];
                    for (int index = 0; index < len; index++)
                    {
                        value[index] = reader.ReadInt32();
                    }
                    return;
                }
                if (len < 0)
                    throw new ArgumentOutOfRangeException(this.Name, "Negative length encountered.");
            }
        }

        /// <summary>
        /// Same layout with eight bytes per element, so n elements take 4 + 8n bytes.
        /// </summary>
        private class Int64ArrayPersistentVariable : PersistentVariable
        {
            private Int64[] value;

            public override object Value
            {
                get { return this.value; }
                internal set { this.value = (Int64[])value; }
            }


            public Int64ArrayPersistentVariable(string name)
            {
                this.Name = name;
            }

            public override void Write(Stream stream)
            {
                BinaryWriter writer = new BinaryWriter(stream);
                if (this.value == null)
                {
                    writer.Write(0);
                    return;
                }
                writer.Write(this.value.Length);
                foreach (Int64 i in this.value)
                {
                    writer.Write(i);
                }
            }

            public override void Read(Stream stream)
            {
                this.value = null; // reset
                BinaryReader reader = new BinaryReader(stream);
                int len = ReadLength(reader, this.Name, sizeof(long));
                if (len != 0)
                {
                    this.value = new Int64[len];
                    for (int index = 0; index < len; index++)
                    {
                        this.value[index] = reader.ReadInt64();
                    }
                    return;
                }
                if (len < 0)
                    throw new ArgumentOutOfRangeException(this.Name, "Negative length encountered.");
            }
        }

        /// <summary>
        /// Same layout with four-byte IEEE 754 elements.
        /// </summary>
        private class SingleArrayPersistentVariable : PersistentVariable
        {
            private Single[] value;

            public override object Value 
            { 
                get { return this.value; } 
                internal set { this.value = (Single[])value; } 
            }

            public SingleArrayPersistentVariable(string name)
            {
                this.Name = name;
            }

            public override void Write(Stream stream)
            {
                BinaryWriter writer = new BinaryWriter(stream);
                if (this.value == null)
                {
                    writer.Write(0);
                    return;
                }
                writer.Write(this.value.Length);
                foreach (Single i in this.value)
                {
                    writer.Write(i);
                }
            }

            public override void Read(Stream stream)
            {
                this.value = null; // reset
                BinaryReader reader = new BinaryReader(stream);
                int len = ReadLength(reader, this.Name, sizeof(float));
                if (len != 0)
                {
                    this.value = new float[len];
                    for (int index = 0; index < len; index++)
                    {
                        this.value[index] = reader.ReadSingle();
                    }
                    return;
                }
                if (len < 0)
                    throw new ArgumentOutOfRangeException(this.Name, "Negative length encountered.");
            }
        }

        /// <summary>
        /// Same layout with eight-byte IEEE 754 elements; three values take 4 + 24 = 28 bytes.
        /// </summary>
        private class DoubleArrayPersistentVariable : PersistentVariable
        {
            private Double[] value;

            public override object Value 
            { 
                get { return this.value; } 
                internal set { this.value = (Double[])value; } 
            }

            public DoubleArrayPersistentVariable(string name)
            {
                this.Name = name;
            }

            public override void Write(Stream stream)
            {
                BinaryWriter writer = new BinaryWriter(stream);
                if (this.value == null)
                {
                    writer.Write(0);
                    return;
                }
                writer.Write(this.value.Length);
                foreach (Double i in this.value)
                {
                    writer.Write(i);
                }
            }

            public override void Read(Stream stream)
            {
                this.value = null; // reset
                BinaryReader reader = new BinaryReader(stream);
                int len = ReadLength(reader, this.Name, sizeof(double));
                if (len != 0)
                {
                    this.value = new double[len];
                    for (int index = 0; index < len; index++)
                    {
                        this.value[index] = reader.ReadDouble();
                    }
                    return;
                }
                if (len < 0)
                    throw new ArgumentOutOfRangeException(this.Name, "Negative length encountered.");
            }
        }

        #endregion
        #endregion
    }
}

using System;
using System.Collections.Generic;
using CyveZo.Ratatosk.Properties;

namespace CyveZo.Ratatosk.NvramLayout
{
    /// <summary>
    /// A 104-byte radio test block at a fixed NVRAM address; all offsets below are byte offsets
    /// into it.
    /// </summary>
    public class TestSetupItem : FixedSizeLayoutItem
    {
        public TestSetupItem()
            : base("TestSetup", 243712, 104, true)
        {
            // The structure ID marks the block for identification and is set to a fixed value at
            // construction.
            StructureId = -22014;
            TestMode = TestMode.None;
            RFSetup = 15;
            DelayBetweenTx = 3000; //3000 us
            EchoDelay = 8000;
        }

        /// <summary>
        /// Gets or sets structure ID for identification of the item
        /// </summary>
        public short StructureId
        {
            get
            {
                return GetInt16(0);
            }

            set
            {
                SetData(0, value);
            }
        }

        /// <summary>
        /// Gets or sets the hardware type
        /// </summary>
        public short HardwareType
        {
            get
            {
                return GetInt16(2);
            }

            set
            {
                SetData(2, value);
            }
        }

        /// <summary>
        /// Gets or sets whether Bluetooth should be enabled in the test phases
        /// </summary>
        public bool EnableBluetooth
        {
            get
            {
                return GetInt16(4) != 0;
            }

            set
            {
                SetData(4, value ? (short)1 : (short)0);
            }
        }

        /// <summary>
        /// Gets or sets the test mode
        /// </summary>
        public TestMode TestMode
        {
            get
            {
                return (TestMode)GetInt16(6);
            }

            set
            {
                SetData(6, (short)value);
            }
        }

        /// <summary>
        /// Gets or sets the length of the frequency array
        /// </summary>
        public short FrequencyLength
        {
            get
            {
                return GetInt16(8);
            }

            set
            {
                //Bounds check, technically the max. length should be (length < 242 / 4 ~ 60) however we use 40 for the linefit test
                if (value < 0 || value > 40)
                {
                    throw new ArgumentException("FrequencyLength");
                }

                SetData(8, value);
            }
        }

        /// <summary>
        /// Gets the offset of the frequency data 
        /// </summary>
        public int FrequencyDataOffset
        {
            get
            {
                return 10;
            }
        }
        
        /// <summary>
        /// Gets or sets all the frequencies.
        /// </summary>
        public short[] Frequencies
        {
            get
            {
                this.GetRange(FrequencyDataOffset, (FrequencyLength) * 2);

                var list = new List<short>();

                // Each frequency is a 16-bit value, so the index steps by 2 bytes from offset 10.
                for (int i = 0; i < FrequencyLength*2; i+=2)
                {
                    list.Add(GetInt16(10+i));
                }

                return list.ToArray();
            }

            set
            {
                if (value == null)
                {
                    throw new ArgumentNullException("Frequencies");
                }

                if (value.Length > 40)
                {
                    throw new ArgumentException("Array too big. Must be at most 40 entries long");
                }

                // The length is written first; entries past the new length are left in memory but
                // not returned.
                FrequencyLength = (short)value.Length;

                var offset = 0;
                foreach (var freq in value)
                {
                    SetData(FrequencyDataOffset + offset, freq);
                    offset += 2;
                }
            }
        }

        /// <summary>
        /// Gets or sets RF setup test amplitude and disable fine cals
        /// </summary>
        public short RFSetup
        {
            get
            {
                return GetInt16(90);
            }

            set
            {
                SetData(90, value);
            }
        }

        /// <summary>
        /// Gets or sets delay between transmissions in us
        /// </summary>
        public short DelayBetweenTx
        {
            get
            {
                return GetInt16(92);
            }

            set
            {
                SetData(92, value);
            }
        }

        /// <summary>
        /// Gets or sets time to wait for echo in us
        /// </summary>
        public short EchoDelay
        {
            get
            {
                return GetInt16(94);
            }

            set
            {
                SetData(94, value);
            }
        }

        /// <summary>
        /// Gets or sets network address in byte array
        /// </summary>
        public int NetworkAddress
        {
            get
            {
                // The two 16-bit halves are swapped when stored, so the memory holds the upper
                // half first.
                return ExConversions.SwapUpperAndLower16Bits(GetInt32(98));
            }

            set
            {
                SetData(98, ExConversions.SwapUpperAndLower16Bits(value));
            }
        }

        /// <summary>
        /// Gets or sets the broadcast address in byte array
        /// </summary>
        public int BroadcastAddress
        {
            get
            {
                // This 32-bit field starts at 100, two bytes after NetworkAddress at 98, so the
                // two share bytes 100 and 101.
                return ExConversions.SwapUpperAndLower16Bits(GetInt32(100));
            }

            set
            {
                SetData(100, ExConversions.SwapUpperAndLower16Bits(value));
            }
        }

        /// <summary>
        /// Sets data correctly with accessing the specified offset.
        /// </summary>
        /// <param name="offset">The offset.</param>
        /// <param name="value">The value.</param>
        private void SetUData(int offset, short value)
        {
            var data = BitConverter.GetBytes(value);
            SetRange(offset, new byte[] {(byte) (data[0] & 0xFF), (byte) (data[1] & 0xFF)});
        }
    }
}

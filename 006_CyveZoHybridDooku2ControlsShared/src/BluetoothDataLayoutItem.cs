/*
 * Keeps a 38-byte Bluetooth record in a private buffer and mirrors it into a fixed-size layout
 * item after a run of zero bytes. The record holds two 16-byte random values and a 6-byte address
 * split into 3-, 1- and 2-byte parts, and the length of the zero run is the configurable data
 * offset. Every property setter writes into the buffer and then calls UpdateLayoutData, so the
 * item content follows the buffer. A new instance fills the buffer with fresh random values during
 * construction. AfterRead goes the other way: it pulls the buffer back out of the raw item bytes
 * at the current offset and passes it through the setters again.
 */
namespace CyveZo.Hybrid.Dooku2.Controls.Shared
{
    using System;
    using System.Linq;
    using System.Security.Cryptography;

    using CyveZo.Ratatosk;
    using CyveZo.Ratatosk.NvramLayout;

    public class BluetoothDataLayoutItem : FixedSizeLayoutItem
    {
        /// <summary>
        /// Number of zero bytes written before the Bluetooth data in the item; it starts at 4 and
        /// LayoutItemDataOffsetInBytes accepts 0 to 32.
        /// </summary>
        private int _layoutItemDataOffsetInBytes = 4;
        /// <summary>
        /// Backing buffer for all Bluetooth fields: IR at 0-15, ER at 16-31, LAP at 32-34, UAP at
        /// 35 and NAP at 36-37. Field initializers run before the base constructor, so the buffer
        /// already exists when the constructor generates random values.
        /// </summary>
        private byte[] _btData = Enumerable.Repeat((byte)0, SizeOfBtDataInBytes).ToArray();

        #region LayoutItemFunctions

        private const string LayoutItemDisplayName = "BluetoothData";
        private const int InitialLayoutAddress = 0;
        private const int MaxDataOffsetInBytes = 32;
        private const bool NoCrc = true;

        // Number of bytes before the MFI data is needed.
        private const int NumOfHeaderBytesReserved = 4;
        


        // Each offset is relative to the beginning of the MFI data.
        private const int offset_BtIR_B = 0;
        private const int size_BtIR_B = 16;
        
        private const int offset_BtER_B = 16;
        private const int size_BtER_B = 16;
        
        private const int offset_BtAddressLAP_B = 32;
        private const int size_BtAddressLAP_B = 3;

        private const int offset_BtAddressUAP_B = 35;
        private const int size_BtAddressUAP_B = 1;

        private const int offset_BtAddressNAP_B = 36;
        private const int size_BtAddressNAP_B = 2;
       

        /// <summary>
        /// 16 + 16 + 3 + 1 + 2 = 38, the sum of the field sizes above and the length of _btData.
        /// </summary>
        private const int SizeOfBtDataInBytes = 38;
        /// <summary>
        /// 38 data bytes plus the default 4-byte offset; with an offset above 4 the data's end is
        /// cut off at this size.
        /// </summary>
        private const int LayoutItemSizeInBytes = 42;

        #endregion

        public BluetoothDataLayoutItem()
            : base(LayoutItemDisplayName, InitialLayoutAddress, LayoutItemSizeInBytes, NoCrc)
        {
            // Each property assignment inside this call also runs UpdateLayoutData, so the item
            // content holds the random record as soon as construction ends.
            this.ConstructNewRandomBluetoothAddress();
        }

        public int LayoutItemDataOffsetInBytes
        {
            get
            {
                return _layoutItemDataOffsetInBytes;
            }
            set
            {
                // Both bounds are inclusive. A value of 33 or -1 throws and leaves the current
                // offset and content unchanged.
                if ((value >= 0) && (value <= MaxDataOffsetInBytes))
                {
                    _layoutItemDataOffsetInBytes = value;
                    // Rewrites the zero prefix and the data at the new offset; for example, going
                    // from 4 to 10 zeroes bytes 0-9 and writes the data from byte 10.
                    UpdateLayoutData();
                }
                else
                {
                    throw new ArgumentOutOfRangeException("value", "LayoutItemDataOffsetInInBytes out of range: [0; 32]");
                }
            }
        }

        public byte[] BTDataIR
        {
            get
            {
                // The setter requires exactly 16 bytes and throws otherwise, without touching the
                // buffer.
                return _btData.GetRange(0, 16);
            }
            set
            {
                if (value.Length == 16)
                {
                    _btData.SetBytes(0, value);
                    this.UpdateLayoutData();
                }
                else
                {
                    throw new ArgumentOutOfRangeException("value", "BTDataIR Incorrect length...");
                }
            }
        }

        public byte[] BTDataER
        {
            get
            {
                // Buffer bytes 16-31; the setter uses the same exactly-16-bytes rule.
                return _btData.GetRange(16, 16);
            }
            set
            {
                if (value.Length == 16)
                {
                    _btData.SetBytes(16, value);
                    this.UpdateLayoutData();
                }
                else
                {
                    throw new ArgumentOutOfRangeException("value", "BtDataER Incorrect length...");
                }
            }
        }

        public byte[] BTDataAddressLAP 
        {
            get
            {
                // Buffer bytes 32-34; the setter accepts only a 3-byte array.
                return _btData.GetRange(32, 3);
            }
            set
            {
                if (value.Length == 3)
                {
                    _btData.SetBytes(32, value);
                    this.UpdateLayoutData();
                }
                else
                {
                    throw new ArgumentOutOfRangeException("value", "BTDataAddressLAP Incorrect length...");
                }
            }
        }

        public byte[] BTDataAddressUAP
        {
            get
            {
                return _btData.GetRange(offset_BtAddressUAP_B, size_BtAddressUAP_B);
            }
            set
            {
                if (value.Length == size_BtAddressUAP_B)
                {
                    _btData.SetBytes(offset_BtAddressUAP_B, value);
                    this.UpdateLayoutData();
                }
                else
                {
                    throw new ArgumentOutOfRangeException("value", "BTDataAddressUAP Incorrect length...");
                }
            }
        }

        public byte[] BTDataAddressNAP
        {
            get
            {
                return _btData.GetRange(offset_BtAddressNAP_B, size_BtAddressNAP_B);
            }
            set
            {
                if (value.Length == size_BtAddressNAP_B)
                {
                    _btData.SetBytes(offset_BtAddressNAP_B, value);
                    this.UpdateLayoutData();
                }
                else
                {
                    throw new ArgumentOutOfRangeException("value", "BTDataAddressNAP Incorrect length...");
                }
            }
        }

        public byte[] BTDataAddress
        {
            get
            {
                // Returns the six address bytes in buffer order, LAP (3), UAP (1), NAP (2), which
                // are buffer bytes 32-37.
                return _btData.GetRange(offset_BtAddressLAP_B, size_BtAddressLAP_B+size_BtAddressUAP_B+size_BtAddressNAP_B);
            }
        }


        internal void UpdateLayoutData()
        {
            if (_btData != null)
            {
                byte[] btData = _btData.GetRange(0, _btData.Length);

                // We need to pad with zeros before the Layout data region so that the data is 
                // always placed in the same position within the layout.
                byte[] padding = Enumerable.Repeat((byte)0, _layoutItemDataOffsetInBytes).ToArray();
                // With an offset of 0 the padding is empty and nothing is written here.
                this.SetRange(0, padding);
                // With the default offset of 4, data takes item bytes 4 to 41 and bytes 0 to 3
                // stay zero; the item keeps its fixed size, so data past its end is cut off.
                int room = this.RawContent.Count - _layoutItemDataOffsetInBytes;
                // If the item holds 42 bytes and the offset is 32, room is 10 and only the first
                // 10 buffer bytes, which are part of IR, are written.
                if (btData.Length > room)
                    btData = btData.GetRange(0, room);
                this.SetRange(_layoutItemDataOffsetInBytes, btData);
            }
        }



        private void ConstructNewRandomBluetoothAddress()
        {
            // These 32 random bytes become IR (0-15) and ER (16-31); the address gets its own
            // 6-byte draw below.
            byte[] randomBytes = new byte[32];

            // Generate cryptographic strong random numbers for the BT keys.
            RNGCryptoServiceProvider rng = new RNGCryptoServiceProvider();
            rng.GetBytes(randomBytes);

            this.BTDataIR = randomBytes.GetRange(0, 16);
            this.BTDataER = randomBytes.GetRange(16, 16);

            randomBytes = new byte[6];

            // Generate cryptographic strong random numbers for the BT Address.
            rng.GetBytes(randomBytes);

            // The two most significant bits of the first address byte must be set.
            randomBytes[0] = (byte)(randomBytes[0] | (3 << 6));

            // Random byte 0, with its top two bits forced on, becomes the first LAP byte (buffer
            // byte 32). 3 << 6 is 0xC0, so a random 0x12 becomes 0xD2.
            this.BTDataAddressLAP = randomBytes.GetRange(0, 3);

            this.BTDataAddressUAP = randomBytes.GetRange(3, 1);

            this.BTDataAddressNAP = randomBytes.GetRange(4, 2);

        }




        // ObjectGraph methods
        public override void AfterRead()
        {
            // The base runs first; the buffer is rebuilt from RawData afterwards.
            base.AfterRead();


            // Copies at most 38 bytes starting at the current offset. If RawData has fewer bytes
            // after the offset, the rest of the buffer keeps its old contents; 40 raw bytes at
            // offset 4 give 36 copied bytes. If RawData is shorter than the offset, the count is
            // negative and Buffer.BlockCopy throws.
            Buffer.BlockCopy(this.RawData, _layoutItemDataOffsetInBytes, _btData, 0, Math.Min(_btData.Length, this.RawData.Length - _layoutItemDataOffsetInBytes));
            // Passing each slice back through its setter reruns the length checks and calls
            // UpdateLayoutData, which rewrites the zero prefix and the data into the item.
            this.BTDataIR = _btData.GetRange(0, 16);
            this.BTDataER = _btData.GetRange(16, 16);
            this.BTDataAddressLAP = _btData.GetRange(32, 3);
            this.BTDataAddressUAP = _btData.GetRange(offset_BtAddressUAP_B, 1);
            this.BTDataAddressNAP = _btData.GetRange(offset_BtAddressNAP_B, 2);

        }


    }


}

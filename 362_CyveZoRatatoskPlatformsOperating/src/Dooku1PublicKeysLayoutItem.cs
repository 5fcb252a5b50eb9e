/*
 * Builds a fixed-size layout item that holds twelve public-key records, each made of a key id, a
 * signature type, a reserved word and two ushort arrays, packed into one byte block after a short
 * header. The constructor gives every field an offset through AddToLayout, allocates the block
 * from the running total, fills it, and then calls UpdateLayoutData. UpdateLayoutData places the
 * block after a zero-filled prefix whose length is ItemCfg_LayoutDataOffsetInBytes. ReadSpecific
 * and WriteSpecific read and write that prefix length as XML, and each change to it places the
 * block again. AfterRead checks the size of the item it gets back and copies the block out of the
 * bytes that follow the prefix. BeforeWrite checks that the block still has the length fixed at
 * construction.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using System.Xml.Schema;

using CyveZo.Ratatosk.Core;
using CyveZo.Ratatosk.NvramLayout;

namespace CyveZo.Ratatosk.Platforms.OperatingSystem.Dooku1
{
    /// <summary>
    /// Derives from FixedSizeLayoutItem and overrides its read, write and XML hooks; Size,
    /// SetRange, GetRange, Name and ParseAttribute used below come from that base.
    /// </summary>
    public class Dooku1PublicKeysLayoutItem : FixedSizeLayoutItem
    {
        #region Data
        /// <summary>
        /// WriteSpecific and ReadSpecific share this attribute name, so a value written to XML is
        /// found again when it is read back.
        /// </summary>
        private const string XmlOffsetAttribute = "ItemCfg_LayoutDataOffsetInBytes";
        #endregion
        #region Creation

        /// <summary>
        /// Numbers each key record; the keyId constants below carry the same values in the same
        /// order, from 0 for airlink2C to 11 for fd. The constants are plain ushort literals rather
        /// than enum casts, so changing a member here does not change the bytes stored.
        /// </summary>
        public enum KeyIds_e : ushort
        {
            KEY_ID_AIRLINK2C = 0,
            KEY_ID_AIRLINK2S = 1,
            KEY_ID_TABLET1 = 2,
            KEY_ID_TABLET2 = 3,
            KEY_ID_SECURITYSETTINGS = 4,
            KEY_ID_DEVICEFAMILY = 5,
            KEY_ID_RD = 6,
            KEY_ID_FIRMWARE = 7,
            KEY_ID_PRICEPOINT = 8,
            KEY_ID_SERVICEREPAIR = 9,
            KEY_ID_PRODUCTION = 10,
            /// <summary>
            /// Highest id; the fd record carries it and is the last record laid out, so its fields
            /// end the block.
            /// </summary>
            KEY_ID_FEATUREDATA = 11,

        };

        /// <summary>
        /// Values for the per-record signType words: the pp and sr records store 0x1, the value of
        /// SIGN_TYPE_RSA2048, and every other record stores 0x0.
        /// </summary>
        public enum SignTypes_e : ushort
        {
            SIGN_TYPE_RSA1024 = 0,
            SIGN_TYPE_RSA2048 = 1,
        };

        /// <summary>
        /// Inclusive upper bound for the prefix length; the setter accepts any value from 0 to 32.
        /// </summary>
        private const int MaxDataOffsetInBytes = 32;

        /// <summary>
        /// Number of zero bytes placed in front of the key block inside the item; the item's Size
        /// becomes this value plus the block length.
        /// </summary>
        public int ItemCfg_LayoutDataOffsetInBytes
        {
            get { return itemCfg_layoutDataOffsetInBytes; }
            set
            {
                // The range is checked before anything is stored, so a rejected value leaves both
                // the field and the item's bytes as they were.
                if ((value < 0) || (value > MaxDataOffsetInBytes))
                    throw new ArgumentOutOfRangeException("ItemCfg_ItemDataOffsetInBytes", "Value out of range: [0; 32]");

                itemCfg_layoutDataOffsetInBytes = value;

                // Rebuilds at once, so every accepted value re-places the block, even the same
                // value set again. Example: setting 4 makes Size equal to 4 plus the block length,
                // with bytes 0 to 3 zero.
                UpdateLayoutData();
            }
        }

        /// <summary>
        /// Rebuilds the item's bytes from pDataBuffer as the prefix followed by the block. The
        /// constructor calls it while the offset is still 0, so Size first equals the block length;
        /// the property setter calls it again for each new offset.
        /// </summary>
        internal void UpdateLayoutData()
        {
            // The block is taken from pDataBuffer before Size changes, so the item's current bytes
            // are not the source.
            Byte[] layoutData = ExArray.GetRange(pDataBuffer, 0, pDataBuffer.Length);
            // The item spans the prefix plus the block, the size AfterRead expects.
            Size = itemCfg_layoutDataOffsetInBytes + layoutData.Length;
            // With an offset of 0 there is no prefix, so the zero fill is skipped and the block
            // starts at byte 0.
            if (itemCfg_layoutDataOffsetInBytes > 0)
            {
                // One zero byte for each byte of prefix.
                Byte[] zeroArray = (Enumerable.Repeat((byte)0, itemCfg_layoutDataOffsetInBytes).ToArray());
                SetRange(0, zeroArray);
            }
            // The block goes right after the prefix; with an offset of 4 and a block of N bytes it
            // fills bytes 4 to N+3.
            SetRange(itemCfg_layoutDataOffsetInBytes, layoutData);
        }

        /// <summary>
        /// Pulls the key block out of the item's bytes into pDataBuffer, replacing the values the
        /// constructor wrote.
        /// </summary>
        public override void AfterRead()
        {
            // Same sum that UpdateLayoutData gives Size, so an item built and read with the same
            // prefix length passes.
            int layoutItemSizeInBytes = itemCfg_layoutDataOffsetInBytes + itemCfg_sizeOfLayoutDataInBytes;

            // Checked before GetRange, so a wrong size is rejected rather than read at shifted
            // offsets. Example: the XML gives a prefix of 4, but the bytes read hold only the
            // N-byte block, so Size N differs from N+4 and this throws.
            if (Size != layoutItemSizeInBytes)
                throw new LayoutException(string.Format("Length of layout item read from the HI (={0} bytes) does not match expected length (={1} bytes)", Size, layoutItemSizeInBytes));

            // Skips the prefix; its bytes are not kept anywhere.
            Byte[] keyBlock = GetRange(itemCfg_layoutDataOffsetInBytes, itemCfg_sizeOfLayoutDataInBytes);
            // keyBlock has itemCfg_sizeOfLayoutDataInBytes bytes, which the constructor set to
            // pDataBuffer.Length, so every index fits the buffer. Copying element by element keeps
            // pDataBuffer the same array object.
            for (int i = 0; i < keyBlock.Length; i++)
            {
                pDataBuffer[i] = keyBlock[i];
            }
            // Reached only when the size check passed.
            base.AfterRead();
        }

        /// <summary>
        /// Refuses to write unless pDataBuffer still has the length the constructor fixed; the
        /// check runs before base.BeforeWrite.
        /// </summary>
        public override void BeforeWrite()
        {
            if (pDataBuffer.Length != itemCfg_sizeOfLayoutDataInBytes)
            {
                throw new LayoutException(
                       string.Format("Length of data ({0}) does not match expected length ({1})", pDataBuffer.Length,
                                     itemCfg_sizeOfLayoutDataInBytes));
            }

            base.BeforeWrite();
        }

        /// <summary>
        /// Only the prefix length goes to XML; the key block itself is not written here. The
        /// invariant culture keeps the digits the same on any machine culture.
        /// </summary>
        protected override void WriteSpecific(XElement xml)
        {
            xml.Add(new XAttribute(XmlOffsetAttribute, ItemCfg_LayoutDataOffsetInBytes.ToString((IFormatProvider)CultureInfo.InvariantCulture)));
        }

        protected override void ReadSpecific(XElement xml)
        {
            // The attribute text is fetched through the base class's ParseAttribute and parsed
            // below.
            var strOffset = ParseAttribute(xml, XmlOffsetAttribute);

            try
            {
                // Parsing as ushort makes negative text or values above 65535 raise
                // OverflowException, and non-numeric text raise FormatException. A parsed value
                // then goes through the property setter, so values from 33 to 65535 raise
                // ArgumentOutOfRangeException there, and that exception is not wrapped. A value
                // that is accepted places the block again through UpdateLayoutData.
                ItemCfg_LayoutDataOffsetInBytes = ushort.Parse(strOffset, (IFormatProvider)CultureInfo.InvariantCulture);
            }
            catch (FormatException formatException)
            {
                // Rethrown as a LayoutException with the parse error as its inner exception; the
                // message carries the item's Name.
                throw new LayoutException(string.Format((IFormatProvider)CultureInfo.CurrentCulture, "Illegal entry {0}", (object)this.Name, (object)XmlOffsetAttribute), (Exception)formatException);
            }
            catch (OverflowException overflowException)
            {
                // Same wrapping for a number that does not fit a ushort.
                throw new LayoutException(string.Format((IFormatProvider)CultureInfo.CurrentCulture, "Illegal entry {0}", (object)this.Name, (object)XmlOffsetAttribute), (Exception)overflowException);
            }
        }

        #endregion

        #region Publics
        /// <summary>
        /// The order matters: offsets first, then allocation, then filling, then placement. Every
        /// AddToLayout call must come before the buffer is created, because lengthOfData sizes it.
        /// The key arrays are field initializers, which run before this body, so their Length is
        /// available here.
        /// </summary>
        public Dooku1PublicKeysLayoutItem() : base("Dooku1PublicKeysLayoutItem", 0, 0, true)
        {
            // The header comes first: keySetType takes bytes 0 and 1, and keySetVersion takes
            // bytes 2 and 3.
            keySetType_offset = AddToLayout(2);
            keySetVersion_offset = AddToLayout(2);
            // The airlink2C record starts at byte 4: keyId at 4, signType at 6, reserved1 at 8.
            airlink2C_keyId_offset = AddToLayout(2);
            airlink2C_signType_offset = AddToLayout(2);
            airlink2C_reserved1_offset = AddToLayout(2);
            // Array sizes are element count times two bytes. airlink2C_pub_mg_r has 66 elements,
            // so it takes bytes 10 to 141, and airlink2C_pub_modulus starts at 142.
            airlink2C_pub_mg_r_offset = AddToLayout(airlink2C_pub_mg_r.Length * 2);
            airlink2C_pub_modulus_offset = AddToLayout(airlink2C_pub_modulus.Length * 2);
            // Each record repeats the same five-field pattern. Moving or removing any line here
            // shifts every later offset and the block length.
            airlink2S_keyId_offset = AddToLayout(2);
            airlink2S_signType_offset = AddToLayout(2);
            airlink2S_reserved1_offset = AddToLayout(2);
            airlink2S_pub_mg_r_offset = AddToLayout(airlink2S_pub_mg_r.Length * 2);
            airlink2S_pub_modulus_offset = AddToLayout(airlink2S_pub_modulus.Length * 2);
            tablet1_keyId_offset = AddToLayout(2);
            tablet1_signType_offset = AddToLayout(2);
            tablet1_reserved1_offset = AddToLayout(2);
            tablet1_pub_mg_r_offset = AddToLayout(tablet1_pub_mg_r.Length * 2);
            tablet1_pub_modulus_offset = AddToLayout(tablet1_pub_modulus.Length * 2);
            tablet2_keyId_offset = AddToLayout(2);
            tablet2_signType_offset = AddToLayout(2);
            tablet2_reserved1_offset = AddToLayout(2);
            tablet2_pub_mg_r_offset = AddToLayout(tablet2_pub_mg_r.Length * 2);
            tablet2_pub_modulus_offset = AddToLayout(tablet2_pub_modulus.Length * 2);
            secSettings_keyId_offset = AddToLayout(2);
            secSettings_signType_offset = AddToLayout(2);
            secSettings_reserved1_offset = AddToLayout(2);
            secSettings_pub_mg_r_offset = AddToLayout(secSettings_pub_mg_r.Length * 2);
            secSettings_pub_modulus_offset = AddToLayout(secSettings_pub_modulus.Length * 2);
            devFamily_keyId_offset = AddToLayout(2);
            devFamily_signType_offset = AddToLayout(2);
            devFamily_reserved1_offset = AddToLayout(2);
            devFamily_pub_mg_r_offset = AddToLayout(devFamily_pub_mg_r.Length * 2);
            devFamily_pub_modulus_offset = AddToLayout(devFamily_pub_modulus.Length * 2);
            rd_keyId_offset = AddToLayout(2);
            rd_signType_offset = AddToLayout(2);
            rd_reserved1_offset = AddToLayout(2);
            rd_pub_mg_r_offset = AddToLayout(rd_pub_mg_r.Length * 2);
            rd_pub_modulus_offset = AddToLayout(rd_pub_modulus.Length * 2);
            fw_keyId_offset = AddToLayout(2);
            fw_signType_offset = AddToLayout(2);
            fw_reserved1_offset = AddToLayout(2);
            fw_pub_mg_r_offset = AddToLayout(fw_pub_mg_r.Length * 2);
            fw_pub_modulus_offset = AddToLayout(fw_pub_modulus.Length * 2);
            // The pp and sr arrays are longer than those of the other records, so record offsets
            // come from each array's Length rather than from a fixed stride.
            pp_keyId_offset = AddToLayout(2);
            pp_signType_offset = AddToLayout(2);
            pp_reserved1_offset = AddToLayout(2);
            pp_pub_mg_r_offset = AddToLayout(pp_pub_mg_r.Length * 2);
            pp_pub_modulus_offset = AddToLayout(pp_pub_modulus.Length * 2);
            sr_keyId_offset = AddToLayout(2);
            sr_signType_offset = AddToLayout(2);
            sr_reserved1_offset = AddToLayout(2);
            sr_pub_mg_r_offset = AddToLayout(sr_pub_mg_r.Length * 2);
            sr_pub_modulus_offset = AddToLayout(sr_pub_modulus.Length * 2);
            production_keyId_offset = AddToLayout(2);
            production_signType_offset = AddToLayout(2);
            production_reserved1_offset = AddToLayout(2);
            production_pub_mg_r_offset = AddToLayout(production_pub_mg_r.Length * 2);
            production_pub_modulus_offset = AddToLayout(production_pub_modulus.Length * 2);
            fd_keyId_offset = AddToLayout(2);
            fd_signType_offset = AddToLayout(2);
            fd_reserved1_offset = AddToLayout(2);
            fd_pub_mg_r_offset = AddToLayout(fd_pub_mg_r.Length * 2);
            fd_pub_modulus_offset = AddToLayout(fd_pub_modulus.Length * 2);

            // The buffer length is the total built up by AddToLayout. It starts all zero, so any
            // byte not written below stays zero.
            pDataBuffer = Enumerable.Repeat((byte)0, lengthOfData).ToArray();
            // Replaces the field's initial 8; from here on, AfterRead and BeforeWrite check
            // against the real block length.
            itemCfg_sizeOfLayoutDataInBytes = pDataBuffer.Length;

            // Each ushort constant is written as its two BitConverter bytes, in the byte order of
            // the running machine, at the offset reserved for it.
            pDataBuffer.SetBytes(keySetType_offset, BitConverter.GetBytes(keySetType));
            pDataBuffer.SetBytes(keySetVersion_offset, BitConverter.GetBytes(keySetVersion));
            pDataBuffer.SetBytes(airlink2C_keyId_offset, BitConverter.GetBytes(airlink2C_keyId));
            pDataBuffer.SetBytes(airlink2C_signType_offset, BitConverter.GetBytes(airlink2C_signType));
            pDataBuffer.SetBytes(airlink2C_reserved1_offset, BitConverter.GetBytes(airlink2C_reserved1));
            // Arrays are written element by element through CopyShortArrayIntoByteArray, starting
            // at the offset reserved for them.
            CopyShortArrayIntoByteArray(airlink2C_pub_mg_r, pDataBuffer, airlink2C_pub_mg_r_offset);
            CopyShortArrayIntoByteArray(airlink2C_pub_modulus, pDataBuffer, airlink2C_pub_modulus_offset);
            pDataBuffer.SetBytes(airlink2S_keyId_offset, BitConverter.GetBytes(airlink2S_keyId));
            pDataBuffer.SetBytes(airlink2S_signType_offset, BitConverter.GetBytes(airlink2S_signType));
            pDataBuffer.SetBytes(airlink2S_reserved1_offset, BitConverter.GetBytes(airlink2S_reserved1));
            CopyShortArrayIntoByteArray(airlink2S_pub_mg_r, pDataBuffer, airlink2S_pub_mg_r_offset);
            CopyShortArrayIntoByteArray(airlink2S_pub_modulus, pDataBuffer, airlink2S_pub_modulus_offset);
            pDataBuffer.SetBytes(tablet1_keyId_offset, BitConverter.GetBytes(tablet1_keyId));
            pDataBuffer.SetBytes(tablet1_signType_offset, BitConverter.GetBytes(tablet1_signType));
            pDataBuffer.SetBytes(tablet1_reserved1_offset, BitConverter.GetBytes(tablet1_reserved1));
            CopyShortArrayIntoByteArray(tablet1_pub_mg_r, pDataBuffer, tablet1_pub_mg_r_offset);
            CopyShortArrayIntoByteArray(tablet1_pub_modulus, pDataBuffer, tablet1_pub_modulus_offset);
            pDataBuffer.SetBytes(tablet2_keyId_offset, BitConverter.GetBytes(tablet2_keyId));
            pDataBuffer.SetBytes(tablet2_signType_offset, BitConverter.GetBytes(tablet2_signType));
            pDataBuffer.SetBytes(tablet2_reserved1_offset, BitConverter.GetBytes(tablet2_reserved1));
            CopyShortArrayIntoByteArray(tablet2_pub_mg_r, pDataBuffer, tablet2_pub_mg_r_offset);
            CopyShortArrayIntoByteArray(tablet2_pub_modulus, pDataBuffer, tablet2_pub_modulus_offset);
            pDataBuffer.SetBytes(secSettings_keyId_offset, BitConverter.GetBytes(secSettings_keyId));
            pDataBuffer.SetBytes(secSettings_signType_offset, BitConverter.GetBytes(secSettings_signType));
            pDataBuffer.SetBytes(secSettings_reserved1_offset, BitConverter.GetBytes(secSettings_reserved1));
            CopyShortArrayIntoByteArray(secSettings_pub_mg_r, pDataBuffer, secSettings_pub_mg_r_offset);
            CopyShortArrayIntoByteArray(secSettings_pub_modulus, pDataBuffer, secSettings_pub_modulus_offset);
            pDataBuffer.SetBytes(devFamily_keyId_offset, BitConverter.GetBytes(devFamily_keyId));
            pDataBuffer.SetBytes(devFamily_signType_offset, BitConverter.GetBytes(devFamily_signType));
            pDataBuffer.SetBytes(devFamily_reserved1_offset, BitConverter.GetBytes(devFamily_reserved1));
            CopyShortArrayIntoByteArray(devFamily_pub_mg_r, pDataBuffer, devFamily_pub_mg_r_offset);
            CopyShortArrayIntoByteArray(devFamily_pub_modulus, pDataBuffer, devFamily_pub_modulus_offset);
            pDataBuffer.SetBytes(rd_keyId_offset, BitConverter.GetBytes(rd_keyId));
            pDataBuffer.SetBytes(rd_signType_offset, BitConverter.GetBytes(rd_signType));
            pDataBuffer.SetBytes(rd_reserved1_offset, BitConverter.GetBytes(rd_reserved1));
            CopyShortArrayIntoByteArray(rd_pub_mg_r, pDataBuffer, rd_pub_mg_r_offset);
            CopyShortArrayIntoByteArray(rd_pub_modulus, pDataBuffer, rd_pub_modulus_offset);
            pDataBuffer.SetBytes(fw_keyId_offset, BitConverter.GetBytes(fw_keyId));
            pDataBuffer.SetBytes(fw_signType_offset, BitConverter.GetBytes(fw_signType));
            pDataBuffer.SetBytes(fw_reserved1_offset, BitConverter.GetBytes(fw_reserved1));
            CopyShortArrayIntoByteArray(fw_pub_mg_r, pDataBuffer, fw_pub_mg_r_offset);
            CopyShortArrayIntoByteArray(fw_pub_modulus, pDataBuffer, fw_pub_modulus_offset);
            pDataBuffer.SetBytes(pp_keyId_offset, BitConverter.GetBytes(pp_keyId));
            pDataBuffer.SetBytes(pp_signType_offset, BitConverter.GetBytes(pp_signType));
            pDataBuffer.SetBytes(pp_reserved1_offset, BitConverter.GetBytes(pp_reserved1));
            CopyShortArrayIntoByteArray(pp_pub_mg_r, pDataBuffer, pp_pub_mg_r_offset);
            CopyShortArrayIntoByteArray(pp_pub_modulus, pDataBuffer, pp_pub_modulus_offset);
            pDataBuffer.SetBytes(sr_keyId_offset, BitConverter.GetBytes(sr_keyId));
            pDataBuffer.SetBytes(sr_signType_offset, BitConverter.GetBytes(sr_signType));
            pDataBuffer.SetBytes(sr_reserved1_offset, BitConverter.GetBytes(sr_reserved1));
            CopyShortArrayIntoByteArray(sr_pub_mg_r, pDataBuffer, sr_pub_mg_r_offset);
            CopyShortArrayIntoByteArray(sr_pub_modulus, pDataBuffer, sr_pub_modulus_offset);
            pDataBuffer.SetBytes(production_keyId_offset, BitConverter.GetBytes(production_keyId));
            pDataBuffer.SetBytes(production_signType_offset, BitConverter.GetBytes(production_signType));
            pDataBuffer.SetBytes(production_reserved1_offset, BitConverter.GetBytes(production_reserved1));
            CopyShortArrayIntoByteArray(production_pub_mg_r, pDataBuffer, production_pub_mg_r_offset);
            CopyShortArrayIntoByteArray(production_pub_modulus, pDataBuffer, production_pub_modulus_offset);
            pDataBuffer.SetBytes(fd_keyId_offset, BitConverter.GetBytes(fd_keyId));
            pDataBuffer.SetBytes(fd_signType_offset, BitConverter.GetBytes(fd_signType));
            pDataBuffer.SetBytes(fd_reserved1_offset, BitConverter.GetBytes(fd_reserved1));
            CopyShortArrayIntoByteArray(fd_pub_mg_r, pDataBuffer, fd_pub_mg_r_offset);
            CopyShortArrayIntoByteArray(fd_pub_modulus, pDataBuffer, fd_pub_modulus_offset);
            // Places the filled block into the item and sets Size; the prefix length is still 0 at
            // this point.
            UpdateLayoutData();
        }
        #endregion

        #region Privates

        /// <summary>
        /// The constructor overwrites this initial value with pDataBuffer.Length before any shown
        /// method reads it.
        /// </summary>
        private int itemCfg_sizeOfLayoutDataInBytes = 8; //setting default value
        /// <summary>
        /// Starts at 0 and is changed only through the ItemCfg_LayoutDataOffsetInBytes setter.
        /// </summary>
        private int itemCfg_layoutDataOffsetInBytes;
        /// <summary>
        /// Gives out consecutive offsets by returning the current total and then adding the size.
        /// Example: the first call with 2 returns 0 and leaves the total at 2; the next call with 2
        /// returns 2 and leaves 4.
        /// </summary>
        internal int AddToLayout(int sizeOfElementToAdd)
        {
            int index = lengthOfData;
            lengthOfData += sizeOfElementToAdd;
            return index;
        }
        /// <summary>
        /// Running byte total of the layout; its default of 0 makes the first offset 0.
        /// </summary>
        int lengthOfData;

        /// <summary>
        /// Writes each ushort of pSrc as two bytes into pDataBuffer. Element i lands at
        /// destOffsetInBytes + 2*i; with an offset of 10, element 0 fills bytes 10 and 11, and
        /// element 1 fills bytes 12 and 13.
        /// </summary>
        internal void CopyShortArrayIntoByteArray(ushort[] pSrc, byte[] pDst, int destOffsetInBytes)
        {
            // Two bytes per element, the same factor the constructor uses when it reserves array
            // space.
            var bytes = sizeof(ushort);
            int i;
            for (i = 0; i < pSrc.Length; i++)
            {
                // The byte position grows by two for each element, so the elements sit back to
                // back with no gaps.
                pDataBuffer.SetBytes((destOffsetInBytes + (bytes * i)),
                 BitConverter.GetBytes(pSrc[i]));
            }
        }

        #endregion

        /// <summary>
        /// The packed key block without the prefix. It is created and filled in the constructor,
        /// and AfterRead later overwrites its contents.
        /// </summary>
        private byte[] pDataBuffer;
        /// <summary>
        /// Header values written at the start of the block.
        /// </summary>
        private const ushort keySetType = 0x0;
        /// <summary>
        /// Offset fields are set once by AddToLayout and count bytes within pDataBuffer, not within
        /// the item, which has the prefix in front of the block.
        /// </summary>
        private int keySetType_offset;
        private const ushort keySetVersion = 0x1;
        private int keySetVersion_offset;
        private const ushort airlink2C_keyId = 0x0;
        private int airlink2C_keyId_offset;
        private const ushort airlink2C_signType = 0x0;
        private int airlink2C_signType_offset;
        private const ushort airlink2C_reserved1 = 0x0;
        private int airlink2C_reserved1_offset;

        /// <summary>
        /// The byte size reserved for each array comes from its Length. Changing an element count
        /// moves all later offsets and changes the block length, which the Size read back in
        /// AfterRead must then match.
        /// </summary>
        ushort[] airlink2C_pub_mg_r = { 3290, 52210, 55700, 32886, 17489, 51783, 33520, 37648, 46707, 38102, 19190, 3070, 38709, 51783, 28032, 43428, 26136, 59537, 17470, 39365, 54355, 6901, 29341, 16796, 53170, 61585, 35754, 51950, 9683, 8453, 43240, 13924, 49434, 54417, 35705, 47683, 44861, 46288, 20200, 14977, 4713, 14683, 56718, 30554, 53586, 28200, 35956, 34984, 8855, 22855, 59771, 11144, 14944, 49193, 30872, 42954, 11295, 8939, 29404, 50082, 4589, 39173, 19621, 17086, 0, 0 };
        private int airlink2C_pub_mg_r_offset;
        /// <summary>
        /// Reserved right after airlink2C_pub_mg_r, so its offset depends on that array's length.
        /// </summary>
        ushort[] airlink2C_pub_modulus = { 33809, 39885, 1866, 24178, 36799, 64639, 54023, 13114, 7759, 58431, 51643, 10132, 35037, 59174, 22689, 35430, 18808, 34613, 65161, 47361, 53288, 17620, 6601, 46527, 28610, 38061, 46035, 8591, 50972, 26178, 3903, 65466, 2811, 6715, 19062, 24124, 56565, 2472, 5246, 55262, 59593, 52841, 14645, 54779, 35290, 46687, 55656, 51217, 59857, 26742, 24275, 4726, 14832, 56442, 40714, 1447, 15884, 37995, 56281, 55055, 1536, 49973, 8616, 45809, 0, 0 };
        private int airlink2C_pub_modulus_offset;

        /// <summary>
        /// The airlink2S record uses id 0x1 and follows the airlink2C modulus directly.
        /// </summary>
        private const ushort airlink2S_keyId = 0x1;
        private int airlink2S_keyId_offset;
        private const ushort airlink2S_signType = 0x0;
        private int airlink2S_signType_offset;
        private const ushort airlink2S_reserved1 = 0x0;
        private int airlink2S_reserved1_offset;

        /// <summary>
        /// Same layout rule as the airlink2C arrays: the bytes reserved follow Length.
        /// </summary>
        ushort[] airlink2S_pub_mg_r = { 45542, 10866, 3829, 38189, 64013, 41973, 60571, 48847, 10434, 16210, 44612, 47737, 10567, 1170, 38268, 48858, 33758, 59055, 36112, 11879, 51868, 38315, 3555, 27247, 62648, 18408, 19837, 45675, 1939, 58992, 53792, 12353, 28991, 58235, 31354, 36339, 22069, 9363, 14299, 19458, 4556, 39990, 61203, 41926, 4364, 14535, 17727, 54547, 4827, 16477, 1276, 22229, 39413, 25650, 14885, 28350, 22441, 2070, 41784, 35642, 51703, 64579, 57285, 15410, 0, 0 };
        private int airlink2S_pub_mg_r_offset;
        ushort[] airlink2S_pub_modulus = { 61943, 13353, 22785, 60173, 49105, 53498, 8540, 41472, 13962, 41484, 23526, 55135, 51357, 39528, 20801, 64354, 31079, 33966, 11727, 34561, 4093, 11642, 50315, 57166, 41642, 14165, 24746, 6904, 2714, 20516, 14536, 34644, 10910, 26598, 63600, 9744, 52229, 15235, 46698, 46139, 45725, 7223, 57145, 47635, 33934, 13555, 11796, 15801, 10983, 34381, 50187, 29795, 7851, 45157, 37999, 941, 26429, 48576, 3434, 16625, 46212, 10289, 778, 60347, 0, 0 };
        private int airlink2S_pub_modulus_offset;

        /// <summary>
        /// The tablet1 record uses id 0x2.
        /// </summary>
        private const ushort tablet1_keyId = 0x2;
        private int tablet1_keyId_offset;
        private const ushort tablet1_signType = 0x0;
        private int tablet1_signType_offset;
        private const ushort tablet1_reserved1 = 0x0;
        private int tablet1_reserved1_offset;

        ushort[] tablet1_pub_mg_r = { 45929, 26385, 44088, 64096, 26562, 751, 5447, 21387, 35605, 9134, 48734, 10667, 58770, 14556, 1374, 47443, 48370, 62711, 12969, 41855, 42110, 48016, 5578, 52828, 45359, 58662, 261, 50944, 17404, 64270, 30571, 7913, 40729, 55421, 36734, 51191, 38620, 22912, 42901, 52426, 48384, 16912, 15372, 4998, 39262, 57791, 48435, 61024, 35006, 63003, 12533, 39010, 34873, 40702, 31558, 2617, 19786, 39803, 58814, 51359, 40726, 10897, 4341, 18935, 0, 0 };
        private int tablet1_pub_mg_r_offset;
        ushort[] tablet1_pub_modulus = { 26777, 10980, 3324, 8237, 14228, 45049, 41052, 33011, 23820, 57692, 15080, 7677, 13687, 25334, 26775, 29261, 33483, 17603, 22888, 50496, 20834, 42522, 48333, 58433, 14858, 47984, 17790, 65191, 43565, 17866, 58510, 63150, 7748, 53998, 21258, 2368, 21525, 14157, 54768, 18752, 5266, 693, 63849, 2182, 18298, 39765, 704, 34132, 57414, 20065, 15350, 46171, 6856, 20434, 15989, 6300, 47261, 41570, 27428, 34483, 58421, 9068, 60076, 52105, 0, 0 };
        private int tablet1_pub_modulus_offset;

        /// <summary>
        /// The tablet2 record uses id 0x3.
        /// </summary>
        private const ushort tablet2_keyId = 0x3;
        private int tablet2_keyId_offset;
        private const ushort tablet2_signType = 0x0;
        private int tablet2_signType_offset;
        private const ushort tablet2_reserved1 = 0x0;
        private int tablet2_reserved1_offset;

        /// <summary>
        /// These arrays have the same contents as tablet1's, but they are separate arrays written
        /// at their own offsets, so changing one does not change the other.
        /// </summary>
        ushort[] tablet2_pub_mg_r = { 45929, 26385, 44088, 64096, 26562, 751, 5447, 21387, 35605, 9134, 48734, 10667, 58770, 14556, 1374, 47443, 48370, 62711, 12969, 41855, 42110, 48016, 5578, 52828, 45359, 58662, 261, 50944, 17404, 64270, 30571, 7913, 40729, 55421, 36734, 51191, 38620, 22912, 42901, 52426, 48384, 16912, 15372, 4998, 39262, 57791, 48435, 61024, 35006, 63003, 12533, 39010, 34873, 40702, 31558, 2617, 19786, 39803, 58814, 51359, 40726, 10897, 4341, 18935, 0, 0 };
        private int tablet2_pub_mg_r_offset;
        ushort[] tablet2_pub_modulus = { 26777, 10980, 3324, 8237, 14228, 45049, 41052, 33011, 23820, 57692, 15080, 7677, 13687, 25334, 26775, 29261, 33483, 17603, 22888, 50496, 20834, 42522, 48333, 58433, 14858, 47984, 17790, 65191, 43565, 17866, 58510, 63150, 7748, 53998, 21258, 2368, 21525, 14157, 54768, 18752, 5266, 693, 63849, 2182, 18298, 39765, 704, 34132, 57414, 20065, 15350, 46171, 6856, 20434, 15989, 6300, 47261, 41570, 27428, 34483, 58421, 9068, 60076, 52105, 0, 0 };
        private int tablet2_pub_modulus_offset;

        /// <summary>
        /// The secSettings record uses id 0x4 and signType 0x0.
        /// </summary>
        private const ushort secSettings_keyId = 0x4;
        private int secSettings_keyId_offset;
        private const ushort secSettings_signType = 0x0;
        private int secSettings_signType_offset;
        private const ushort secSettings_reserved1 = 0x0;
        private int secSettings_reserved1_offset;

        ushort[] secSettings_pub_mg_r = { 55560, 43180, 49602, 28379, 14878, 17305, 19391, 9110, 52322, 41425, 35758, 18858, 15593, 50991, 3313, 34671, 56930, 43613, 23549, 49146, 12621, 1443, 52867, 10787, 10615, 18257, 23944, 37032, 11585, 61828, 41584, 11733, 12938, 33704, 63336, 27914, 19133, 8614, 14303, 26719, 47976, 10958, 37110, 38410, 12089, 38884, 39957, 11040, 57794, 54006, 37571, 30450, 20485, 50484, 50771, 50315, 63609, 35923, 59792, 23489, 28260, 26972, 36858, 30983, 0, 0 };
        private int secSettings_pub_mg_r_offset;
        ushort[] secSettings_pub_modulus = { 51885, 39979, 39352, 26617, 10777, 29632, 6626, 21284, 26126, 16362, 44813, 11828, 30412, 45996, 24314, 30932, 20124, 54504, 34246, 22371, 53779, 19625, 28788, 37625, 54386, 35230, 29030, 26054, 53556, 10745, 40609, 62825, 62937, 30301, 18316, 29770, 29025, 29607, 7258, 147, 51680, 52914, 36627, 57405, 5653, 7501, 19261, 35096, 28167, 46636, 24220, 62643, 50490, 38746, 49703, 7255, 48136, 64323, 22346, 2163, 59495, 55778, 57789, 35517, 0, 0 };
        private int secSettings_pub_modulus_offset;

        /// <summary>
        /// The devFamily record uses id 0x5.
        /// </summary>
        private const ushort devFamily_keyId = 0x5;
        private int devFamily_keyId_offset;
        private const ushort devFamily_signType = 0x0;
        private int devFamily_signType_offset;
        private const ushort devFamily_reserved1 = 0x0;
        private int devFamily_reserved1_offset;

        ushort[] devFamily_pub_mg_r = { 45358, 54556, 23721, 27861, 19774, 53, 43048, 38966, 873, 1757, 27412, 41232, 55811, 25905, 55786, 32448, 42994, 2209, 35677, 7608, 29718, 42115, 23932, 51000, 28511, 44767, 43548, 18442, 55688, 43243, 60185, 5556, 51391, 14797, 39742, 5744, 58347, 55005, 51870, 14406, 49891, 50148, 19752, 11981, 9400, 23039, 12070, 44772, 64820, 35048, 39158, 54493, 51515, 52866, 48184, 6943, 42931, 2582, 8752, 2770, 26474, 6352, 63968, 9578, 0, 0 };
        private int devFamily_pub_mg_r_offset;
        ushort[] devFamily_pub_modulus = { 58391, 31972, 26462, 40456, 59584, 17312, 44481, 2295, 3773, 22714, 28530, 20898, 60856, 65433, 43499, 53847, 10647, 57075, 40235, 38348, 43086, 57059, 19575, 2187, 46069, 45967, 60859, 21164, 29519, 58703, 11139, 11064, 41333, 41190, 31893, 59194, 25991, 5359, 22984, 7911, 19247, 15758, 29183, 15472, 43419, 40735, 29886, 9236, 5354, 21759, 11018, 8168, 26615, 60194, 49588, 20187, 40938, 6149, 3536, 63059, 9193, 50390, 63205, 47963, 0, 0 };
        private int devFamily_pub_modulus_offset;

        /// <summary>
        /// The rd record uses id 0x6.
        /// </summary>
        private const ushort rd_keyId = 0x6;
        private int rd_keyId_offset;
        private const ushort rd_signType = 0x0;
        private int rd_signType_offset;
        private const ushort rd_reserved1 = 0x0;
        private int rd_reserved1_offset;

        ushort[] rd_pub_mg_r = { 582, 6113, 2065, 31352, 42260, 13882, 39126, 19460, 336, 3711, 17193, 19824, 18930, 53346, 15345, 54670, 17963, 26356, 27124, 940, 58512, 11727, 44377, 28327, 39388, 62039, 21776, 17861, 1306, 59567, 10104, 60534, 44835, 823, 37985, 49986, 31863, 1420, 15499, 50368, 5221, 49956, 52988, 34121, 55942, 46856, 45565, 30377, 15194, 39326, 8232, 12562, 49975, 43325, 16749, 2207, 31203, 33724, 44560, 13364, 21166, 58430, 28922, 41999, 0, 0 };
        private int rd_pub_mg_r_offset;
        ushort[] rd_pub_modulus = { 36607, 31216, 14362, 50506, 29532, 22653, 1974, 380, 3926, 41320, 29521, 55279, 11150, 51110, 1087, 5513, 56081, 55887, 18571, 54552, 37814, 11445, 44599, 22833, 20598, 56312, 38199, 18683, 40421, 62404, 25935, 31762, 46436, 10124, 20015, 58928, 37738, 663, 48483, 42172, 7629, 60058, 3860, 10353, 61223, 18108, 37453, 8497, 40301, 45806, 26966, 25803, 15414, 55988, 46454, 1661, 51558, 1737, 33363, 1159, 40228, 48231, 25486, 43857, 0, 0 };
        private int rd_pub_modulus_offset;

        /// <summary>
        /// The fw record uses id 0x7.
        /// </summary>
        private const ushort fw_keyId = 0x7;
        private int fw_keyId_offset;
        private const ushort fw_signType = 0x0;
        private int fw_signType_offset;
        private const ushort fw_reserved1 = 0x0;
        private int fw_reserved1_offset;

        ushort[] fw_pub_mg_r = { 15160, 21544, 38365, 8660, 60833, 43841, 10231, 51900, 62020, 7146, 22807, 49152, 62988, 46388, 47392, 53678, 24817, 57260, 48025, 25541, 8194, 11620, 10514, 17859, 40653, 46610, 51042, 24080, 46472, 19052, 11850, 38441, 49255, 48488, 56783, 23689, 16094, 16240, 24444, 55440, 43099, 27336, 64386, 51750, 20497, 45061, 26678, 7231, 1627, 7444, 37005, 20390, 4585, 41401, 61719, 25123, 37498, 40653, 63638, 58862, 10454, 16126, 52614, 31145, 0, 0 };
        private int fw_pub_mg_r_offset;
        ushort[] fw_pub_modulus = { 30027, 46812, 33475, 57793, 37428, 9447, 22963, 12025, 27471, 60839, 10532, 60824, 5793, 16935, 6024, 8454, 7171, 61661, 57049, 60396, 20202, 21043, 29325, 26685, 47286, 64727, 42283, 63550, 48565, 44619, 6784, 19496, 57028, 27312, 34193, 56001, 26916, 28928, 30742, 18915, 27715, 6424, 6765, 30327, 62881, 31362, 22753, 51065, 24016, 1396, 26480, 30017, 53939, 24384, 13871, 43380, 9770, 34277, 27481, 47258, 14156, 14029, 39042, 49855, 0, 0 };
        private int fw_pub_modulus_offset;

        /// <summary>
        /// The pp record uses id 0x8, and it is one of two records whose signType is 0x1.
        /// </summary>
        private const ushort pp_keyId = 0x8;
        private int pp_keyId_offset;
        private const ushort pp_signType = 0x1;
        private int pp_signType_offset;
        private const ushort pp_reserved1 = 0x0;
        private int pp_reserved1_offset;

        /// <summary>
        /// This array ends in four zero elements, where most other records' arrays end in two, and
        /// it is longer than they are.
        /// </summary>
        ushort[] pp_pub_mg_r = { 58887, 40583, 7098, 47485, 46511, 48940, 23742, 62860, 27868, 10227, 9977, 10271, 8505, 46796, 8848, 32679, 53447, 7948, 28333, 46895, 51184, 23240, 37056, 14882, 45620, 36890, 18376, 33520, 1726, 15227, 49169, 7961, 45951, 37579, 12995, 53260, 9393, 27232, 31295, 4959, 42748, 46099, 29999, 48019, 34432, 4797, 15083, 35214, 63912, 26178, 40485, 4246, 29989, 13905, 10303, 22401, 41691, 44221, 26881, 11280, 41291, 41175, 58619, 47407, 34916, 58609, 42167, 12100, 28912, 44761, 9575, 26448, 6878, 27067, 61293, 57284, 54624, 34246, 59155, 37172, 31810, 56766, 64741, 45423, 13385, 4378, 58458, 56973, 55466, 53350, 36406, 407, 56574, 59875, 9783, 63974, 479, 64526, 14712, 52971, 53716, 13142, 27594, 14393, 40443, 14575, 40872, 24435, 2331, 45031, 44595, 26930, 50871, 65220, 21692, 17548, 12024, 41407, 31173, 8103, 24202, 13287, 4784, 29913, 17896, 32763, 18694, 42530, 0, 0, 0, 0 };
        private int pp_pub_mg_r_offset;
        ushort[] pp_pub_modulus = { 59741, 6125, 33173, 4256, 15624, 36958, 58161, 54153, 52697, 24582, 33500, 47307, 31246, 8631, 58698, 57572, 55821, 48765, 47556, 8276, 40668, 59618, 6801, 12195, 3590, 17980, 56891, 61663, 38635, 32336, 60181, 28940, 6955, 5559, 1625, 48553, 63964, 65381, 3373, 50199, 2004, 918, 58094, 62751, 41457, 40464, 59113, 50970, 34531, 26916, 57224, 11570, 29942, 22721, 772, 31322, 51135, 6944, 57055, 51415, 55188, 2735, 35039, 49786, 21843, 42112, 45128, 2769, 47877, 4641, 10180, 54481, 16633, 17205, 58491, 50408, 52015, 38040, 63712, 7517, 35565, 2430, 21098, 1837, 3846, 29102, 33806, 60236, 20307, 37774, 2783, 1443, 48068, 16148, 53580, 51849, 21249, 53047, 27, 30073, 38347, 6391, 29124, 48310, 46519, 10142, 19441, 57108, 11822, 58696, 48221, 7377, 38962, 35282, 14887, 13177, 24643, 6971, 45989, 18352, 44900, 44215, 47236, 46064, 26200, 63943, 22593, 58502, 0, 0, 0, 0 };
        private int pp_pub_modulus_offset;

        /// <summary>
        /// The sr record uses id 0x9 and also stores signType 0x1.
        /// </summary>
        private const ushort sr_keyId = 0x9;
        private int sr_keyId_offset;
        private const ushort sr_signType = 0x1;
        private int sr_signType_offset;
        private const ushort sr_reserved1 = 0x0;
        private int sr_reserved1_offset;

        ushort[] sr_pub_mg_r = { 59089, 50297, 31488, 46759, 28353, 59046, 14317, 6939, 43524, 10825, 43155, 16827, 19451, 37981, 53873, 52205, 43094, 54826, 11276, 21080, 7072, 43197, 59296, 60159, 43839, 8803, 7436, 13373, 33818, 47547, 25907, 31421, 59320, 36176, 14591, 57671, 17963, 53219, 586, 26672, 64039, 35267, 49796, 631, 5538, 7527, 40101, 14553, 32243, 52642, 49962, 14695, 53935, 16647, 32595, 60570, 25233, 39791, 35806, 23561, 41812, 46020, 42225, 43367, 39760, 53575, 60120, 25023, 41868, 38330, 34880, 26642, 35766, 8824, 1060, 9501, 8132, 15155, 59199, 53746, 23049, 39568, 32285, 23083, 58483, 58038, 12873, 25367, 23142, 59343, 15458, 50356, 15304, 16507, 32576, 35773, 61948, 17751, 33856, 12817, 26492, 60296, 12034, 4499, 60719, 1744, 63307, 53297, 48627, 4396, 52726, 8554, 24907, 3346, 43703, 38865, 8021, 64493, 31798, 62639, 37146, 21765, 57786, 14259, 45097, 49264, 36835, 23540, 0, 0, 0, 0 };
        private int sr_pub_mg_r_offset;
        ushort[] sr_pub_modulus = { 10347, 17981, 52350, 47932, 28329, 46152, 19628, 29491, 976, 24869, 22214, 38280, 9492, 32521, 45902, 15492, 55454, 44499, 16841, 23829, 37442, 2012, 2509, 13322, 56034, 4756, 4239, 9536, 61444, 1364, 31745, 11346, 41571, 52220, 60846, 4816, 65140, 33084, 48512, 50990, 12079, 2843, 6152, 28505, 15287, 17101, 45310, 31762, 45966, 36155, 65176, 34230, 2302, 3867, 49315, 1440, 22465, 62016, 46227, 49848, 11793, 40373, 62373, 28514, 45403, 24178, 62539, 29612, 40983, 28336, 34383, 61126, 62486, 38636, 53681, 43329, 53532, 41819, 51057, 9633, 109, 56602, 38352, 30758, 47175, 40480, 58555, 65157, 31079, 26637, 8231, 19220, 44233, 36534, 13281, 27912, 13456, 24060, 46829, 54169, 47567, 14604, 42517, 53152, 22090, 45279, 19726, 27722, 32242, 53495, 32594, 36024, 58141, 16295, 8608, 15152, 52735, 9275, 2386, 23147, 54226, 55630, 43549, 55585, 27430, 52156, 9015, 50347, 0, 0, 0, 0 };
        private int sr_pub_modulus_offset;

        /// <summary>
        /// The production record uses id 0xa and signType 0x0.
        /// </summary>
        private const ushort production_keyId = 0xa;
        private int production_keyId_offset;
        private const ushort production_signType = 0x0;
        private int production_signType_offset;
        private const ushort production_reserved1 = 0x0;
        private int production_reserved1_offset;

        ushort[] production_pub_mg_r = { 30230, 2870, 15310, 12326, 20399, 4930, 43040, 17639, 24561, 15110, 39536, 13290, 1209, 54345, 26444, 27040, 39871, 36963, 195, 12252, 11553, 44435, 33668, 34480, 52506, 14227, 47958, 49461, 19755, 135, 64802, 34719, 30929, 4320, 14442, 54228, 6512, 61285, 51386, 25005, 61570, 15305, 20567, 56476, 43399, 47576, 58359, 42209, 45017, 63617, 6242, 23325, 51033, 56468, 40760, 55588, 50490, 21828, 24601, 48680, 50238, 2603, 62506, 24555, 0, 0 };
        private int production_pub_mg_r_offset;
        ushort[] production_pub_modulus = { 21615, 34806, 30061, 36323, 12154, 41431, 891, 6636, 57212, 64491, 5190, 52136, 33217, 48352, 33015, 34977, 43434, 12576, 57739, 25780, 33210, 54009, 31155, 59531, 33633, 33606, 35643, 9378, 24883, 8994, 46878, 11120, 50661, 47978, 8766, 29547, 2979, 32881, 26565, 36439, 38326, 39468, 26795, 19102, 21894, 56624, 29766, 11003, 14039, 53777, 21632, 49811, 53520, 25222, 64740, 19171, 31286, 10475, 2317, 12587, 9445, 13324, 15911, 38816, 0, 0 };
        private int production_pub_modulus_offset;

        /// <summary>
        /// The fd record uses id 0xb and is the last record in the block.
        /// </summary>
        private const ushort fd_keyId = 0xb;
        private int fd_keyId_offset;
        private const ushort fd_signType = 0x0;
        private int fd_signType_offset;
        private const ushort fd_reserved1 = 0x0;
        private int fd_reserved1_offset;

        /// <summary>
        /// Every element is 0xFFFF, so the fd record's arrays are written as all-0xFF bytes, unlike
        /// the zero fill the buffer starts with.
        /// </summary>
        ushort[] fd_pub_mg_r = { 0xFFFF, 0xFFFF, 0xFFFF, 0xFFFF, 0xFFFF, 0xFFFF, 0xFFFF, 0xFFFF, 0xFFFF, 0xFFFF, 0xFFFF, 0xFFFF, 0xFFFF, 0xFFFF, 0xFFFF, 0xFFFF, 0xFFFF, 0xFFFF, 0xFFFF, 0xFFFF, 0xFFFF, 0xFFFF, 0xFFFF, 0xFFFF, 0xFFFF, 0xFFFF, 0xFFFF, 0xFFFF, 0xFFFF, 0xFFFF, 0xFFFF, 0xFFFF, 0xFFFF, 0xFFFF, 0xFFFF, 0xFFFF, 0xFFFF, 0xFFFF, 0xFFFF, 0xFFFF, 0xFFFF, 0xFFFF, 0xFFFF, 0xFFFF, 0xFFFF, 0xFFFF, 0xFFFF, 0xFFFF, 0xFFFF, 0xFFFF, 0xFFFF, 0xFFFF, 0xFFFF, 0xFFFF, 0xFFFF, 0xFFFF, 0xFFFF, 0xFFFF, 0xFFFF, 0xFFFF, 0xFFFF, 0xFFFF, 0xFFFF, 0xFFFF, 0xFFFF, 0xFFFF };
        private int fd_pub_mg_r_offset;
        ushort[] fd_pub_modulus = { 0xFFFF, 0xFFFF, 0xFFFF, 0xFFFF, 0xFFFF, 0xFFFF, 0xFFFF, 0xFFFF, 0xFFFF, 0xFFFF, 0xFFFF, 0xFFFF, 0xFFFF, 0xFFFF, 0xFFFF, 0xFFFF, 0xFFFF, 0xFFFF, 0xFFFF, 0xFFFF, 0xFFFF, 0xFFFF, 0xFFFF, 0xFFFF, 0xFFFF, 0xFFFF, 0xFFFF, 0xFFFF, 0xFFFF, 0xFFFF, 0xFFFF, 0xFFFF, 0xFFFF, 0xFFFF, 0xFFFF, 0xFFFF, 0xFFFF, 0xFFFF, 0xFFFF, 0xFFFF, 0xFFFF, 0xFFFF, 0xFFFF, 0xFFFF, 0xFFFF, 0xFFFF, 0xFFFF, 0xFFFF, 0xFFFF, 0xFFFF, 0xFFFF, 0xFFFF, 0xFFFF, 0xFFFF, 0xFFFF, 0xFFFF, 0xFFFF, 0xFFFF, 0xFFFF, 0xFFFF, 0xFFFF, 0xFFFF, 0xFFFF, 0xFFFF, 0xFFFF, 0xFFFF };
        private int fd_pub_modulus_offset;

    }
}

using System;
using System.Linq;
using System.Xml.Linq;
using CyveZo.Ratatosk;
using CyveZo.Ratatosk.NvramLayout;
using System.Globalization;


namespace CyveZo.OperatingSystem.Dooku2.Controls
{
    /// A type to define the public key for Dooku2 devices
    public class Dooku2PublicKeysLayoutItem : FixedSizeLayoutItem
    {
        /// A type to define the values of the KeyIds
        /// NOTE: Therefore these values must be represented in the public keys structure (Firmware.h),
        /// which is an unfortunate burden having to keep the duplicated types aligned.
        public enum KeyIds_e : ushort
        {
            /// <summary>
            /// These values are written as ushort key IDs into the image. Renumbering them changes
            /// the bytes the device sees.
            /// </summary>
            KEY_ID_AIRLINK2C = 0,               ///< AirLink 2C key ID
            KEY_ID_AIRLINK2S = 1,               ///< AirLink 2S key ID
            KEY_ID_TABLET1 = 2,                 ///< Tablet1 key ID
            KEY_ID_TABLET2 = 3,                 ///< Tablet2 key ID
            KEY_ID_SECURITYSETTINGS = 4,        ///< SecuritySettings key ID
            KEY_ID_DEVICEFAMILY = 5,            ///< DeviceFamily key ID
            KEY_ID_RD = 6,                      ///< RD key ID
            KEY_ID_FIRMWARE = 7,                ///< Firmware key ID

            /// <summary>
            /// The pricepoint entry is one of the two entries that use the 2048-bit sign type and
            /// the larger arrays.
            /// </summary>
            KEY_ID_PRICEPOINT = 8,              ///< Pricepoint key ID
            KEY_ID_SERVICEREPAIR = 9,           ///< Service Repair key ID

            KEY_ID_PRODUCTION = 10,             ///< Production key ID
            KEY_ID_FEATUREDATA = 11,            ///< Feature key ID
        };

        /// <summary>
        /// The sign type selects the size of the key arrays in each entry. RSA1024 entries use 66
        /// words per array, and RSA2048 entries use 132 words.
        /// </summary>
        public enum SignTypes_e : ushort
        {
            SIGN_TYPE_RSA1024 = 0,
            /// <summary>
            /// This member takes the value 1 by implicit numbering.
            /// </summary>
            SIGN_TYPE_RSA2048
        };

        /// <summary>
        /// This attribute name is the key used both when writing and when reading the XML, so both
        /// sides must keep the same text.
        /// </summary>
        private const string XmlOffsetAttribute = "ItemCfg_LayoutDataOffsetInBytes";

        /// Specify the maximum allowed value for the ItemCfg_LayoutDataOffsetInBytes parameter
        private const int MaxDataOffsetInBytes = 32;


        /// <summary>
        /// Each of these offset fields is relative to the start of the structure, not to the start
        /// of the item. The layout offset is added only when the image is built.
        /// </summary>
        private int keySetType_offset;
        private int keySetVersion_offset;
        private int airlink2C_keyId_offset;
        private int airlink2C_signType_offset;
        private int airlink2C_reserved1_offset;
        private int airlink2C_pub_mg_r_offset;
        private int airlink2C_pub_modulus_offset;
        private int airlink2S_keyId_offset;
        private int airlink2S_signType_offset;
        private int airlink2S_reserved1_offset;
        private int airlink2S_pub_mg_r_offset;
        private int airlink2S_pub_modulus_offset;
        private int tablet1_keyId_offset;
        private int tablet1_signType_offset;
        private int tablet1_reserved1_offset;
        private int tablet1_pub_mg_r_offset;
        private int tablet1_pub_modulus_offset;
        private int tablet2_keyId_offset;
        private int tablet2_signType_offset;
        private int tablet2_reserved1_offset;
        private int tablet2_pub_mg_r_offset;
        private int tablet2_pub_modulus_offset;
        private int secSettings_keyId_offset;
        private int secSettings_signType_offset;
        private int secSettings_reserved1_offset;
        private int secSettings_pub_mg_r_offset;
        private int secSettings_pub_modulus_offset;
        private int devFamily_keyId_offset;
        private int devFamily_signType_offset;
        private int devFamily_reserved1_offset;
        private int devFamily_pub_mg_r_offset;
        private int devFamily_pub_modulus_offset;
        private int rd_keyId_offset;
        private int rd_signType_offset;
        private int rd_reserved1_offset;
        private int rd_pub_mg_r_offset;
        private int rd_pub_modulus_offset;
        private int fw_keyId_offset;
        private int fw_signType_offset;
        private int fw_reserved1_offset;
        private int fw_pub_mg_r_offset;
        private int fw_pub_modulus_offset;
        private int pp_keyId_offset;
        private int pp_signType_offset;
        private int pp_reserved1_offset;
        private int pp_pub_mg_r_offset;
        private int pp_pub_modulus_offset;
        private int sr_keyId_offset;
        private int sr_signType_offset;
        private int sr_reserved1_offset;
        private int sr_pub_mg_r_offset;
        private int sr_pub_modulus_offset;
        private int production_keyId_offset;
        private int production_signType_offset;
        private int production_reserved1_offset;
        private int production_pub_mg_r_offset;
        private int production_pub_modulus_offset;
        private int fd_keyId_offset;
        private int fd_signType_offset;
        private int fd_reserved1_offset;
        private int fd_pub_mg_r_offset;
        private int fd_pub_modulus_offset;

        /// <summary>
        /// The value 8 is only an initial value. The constructor overwrites it with the full
        /// structure size of 3772 bytes before it is used anywhere.
        /// </summary>
        private int itemCfg_sizeOfLayoutDataInBytes = 8; // Replaced by the size of the structure in the constructor
        /// The relative offset in bytes to the KeySet structure
        private int itemCfg_layoutDataOffsetInBytes;

        /// The summed length of all datatypes added via AddToLayout
        private int lengthOfData;

        /// The raw data of the KeySet structure
        private byte[] pDataBuffer;

        /// The relative offset in bytes to the KeySet structure
        public int ItemCfg_LayoutDataOffsetInBytes
        {
            get { return itemCfg_layoutDataOffsetInBytes; }
            set
            {
                // The range [0; 32] is inclusive at both ends. A value outside it throws before
                // the field changes, so the stored offset and the layout data stay as they were.
                if (value < 0 || value > MaxDataOffsetInBytes)
                    throw new ArgumentOutOfRangeException("ItemCfg_ItemDataOffsetInBytes", "Value out of range: [0; 32]");
                // The image is rebuilt at once, so the base storage always reflects the current
                // offset. Setting the offset before the constructor has filled pDataBuffer would
                // fail, because UpdateLayoutData reads that buffer.
                itemCfg_layoutDataOffsetInBytes = value; UpdateLayoutData();
            }
        }

       
        /// Write buffer
        internal void UpdateLayoutData()
        {
            // The copy is taken before any SetRange call so that the pad and the structure are
            // written from one consistent snapshot of the buffer, even though pDataBuffer itself
            // is not changed here.
            byte[] original = pDataBuffer.GetRange(0, pDataBuffer.Length); // clone
            // The item spans the pad plus the structure, the size AfterRead expects.
            Size = itemCfg_layoutDataOffsetInBytes + original.Length;

            // With an offset of 0 no pad is written and the structure starts at byte 0 of the
            // item.
            if (itemCfg_layoutDataOffsetInBytes > 0)
            {
                // The leading offset bytes are always written as zeros, so whatever was there
                // before is overwritten. For example, an offset of 4 gives bytes 0 to 3 as zero
                // and the structure from byte 4 on.
                byte[] pad = Enumerable.Repeat((byte)0, itemCfg_layoutDataOffsetInBytes).ToArray();
                base.SetRange(0, pad);
            }
            // The structure follows the pad, so the item spans offset + 3772 bytes. With an offset
            // of 32 that is 3804 bytes.
            base.SetRange(itemCfg_layoutDataOffsetInBytes, original);
        }

        /// @brief After read HI Memory from flash.
        /// make sure to extract exactly the interesting records from the payload
        public override void AfterRead()
        {
            // The item read back must hold exactly the pad plus the whole structure. With an
            // offset of 0 that is 3772 bytes, and with an offset of 8 it is 3780 bytes.
            int expectedSize = itemCfg_layoutDataOffsetInBytes + itemCfg_sizeOfLayoutDataInBytes;
            if (Size != expectedSize)
            {
                throw new LayoutException(String.Format(
                    "Length of layout item read from the HI (={0} bytes) does not match expected length (={1} bytes)",
                    Size, expectedSize));
            }

            // Only the structure bytes are kept. The pad bytes in front of it are dropped and are
            // not copied into pDataBuffer.
            byte[] readData = GetRange(itemCfg_layoutDataOffsetInBytes, itemCfg_sizeOfLayoutDataInBytes);
            for (int i = 0; i < readData.Length; i++) {
                // The copy is in place, so pDataBuffer keeps its length and stays the same array,
                // and the offsets computed in the constructor remain valid.
                pDataBuffer[i] = readData[i];
            }        

            // The base AfterRead runs only after pDataBuffer has been refreshed from the read
            // data.
            base.AfterRead();
        }

        /// @brief Before write HI Memory to configuration.
        ///
        /// Must be called before writing item to a flash.
        /// Give last chance to sanity check the structure, by length.
        public override void BeforeWrite()
        {
            // pDataBuffer is allocated once in the constructor with this exact length, so a
            // mismatch here means the buffer was replaced with one of another size.
            if (pDataBuffer.Length != itemCfg_sizeOfLayoutDataInBytes)
            {
                throw new LayoutException(String.Format(
                    "Length of data ({0}) does not match expected length ({1})",
                    pDataBuffer.Length, itemCfg_sizeOfLayoutDataInBytes));
            }

            // The base BeforeWrite is reached only when the length check has passed.
            base.BeforeWrite();
        }

        /// write what is specific to this element
        protected override void WriteSpecific(XElement xml)
        {
            // Add an offset attribute
            xml.Add(new XAttribute(XmlOffsetAttribute, ItemCfg_LayoutDataOffsetInBytes.ToString(CultureInfo.InvariantCulture)));
        }

        /// read what is specific to this element
        protected override void ReadSpecific(XElement xml)
        {
            // The attribute holds the offset as an invariant-culture decimal number, which is the
            // form WriteSpecific produces.
            string offset = ParseAttribute(xml, XmlOffsetAttribute);
            try
            {
                // UInt16.Parse throws OverflowException for negative numbers and for values above
                // 65535. Values from 33 to 65535 parse but are then rejected by the property
                // setter with ArgumentOutOfRangeException, which is not converted into a
                // LayoutException here.
                ItemCfg_LayoutDataOffsetInBytes = UInt16.Parse(offset, CultureInfo.InvariantCulture);
            }
            catch (FormatException e)
            {
                // Text that is not a number ends up here and is rethrown as a LayoutException,
                // with the parse error kept as the inner exception.
                throw new LayoutException(String.Format(CultureInfo.CurrentCulture, "Illegal entry {0}", Name, XmlOffsetAttribute), e);
            }
            catch (OverflowException oe)
            {
                // Out-of-range numbers are rethrown as a LayoutException, with the overflow error
                // kept as the inner exception.
                throw new LayoutException(String.Format(CultureInfo.CurrentCulture, "Illegal entry {0}", Name, XmlOffsetAttribute), oe);
            }
        }
        /// Manage the sum of the length of all datatypes inserted via the addToLayout function 
        /// @param sizeOfElementToAdd The size of the datatype you want to insert
        /// @retval The offset at which the data you just added can be found in the data
        /// buffer.
        internal int AddToLayout(int sizeOfElementToAdd)
        {
            // The running total before the addition is the start of the new element, so elements
            // are packed back to back with no alignment padding. The order of the calls therefore
            // fixes the byte layout.
            int retVal = lengthOfData;
            // No upper bound is checked. The final total becomes the structure size in the
            // constructor.
            lengthOfData += sizeOfElementToAdd;
            return retVal;
        }

        /// <summary>
        /// Each word takes 2 bytes, so word idx lands at destOffsetInBytes + 2*idx. For example, 66
        /// words starting at byte 10 fill bytes 10 to 141.
        /// </summary>
        internal void CopyShortArrayIntoByteArray(ushort[] pSrc, byte[] pDst, int destOffsetInBytes)
        {
            for (int idx = 0; idx < pSrc.Length; idx++)
            {
                // BitConverter.GetBytes produces host byte order, so the on-device layout matches
                // only on a host with the same endianness as the device.
                pDataBuffer.SetBytes(destOffsetInBytes + 2 * idx, BitConverter.GetBytes(pSrc[idx]));
            }
        }

        // Layout and default values for PublicKeyFromImage_t
        private const ushort keySetType = 0;
        /// <summary>
        /// The header is two words, keySetType and keySetVersion, which take bytes 0 to 3 of the
        /// structure.
        /// </summary>
        private const ushort keySetVersion = 1;

        // Layout and default values for ImagePublicKey_t airlink2C;
        private const ushort airlink2C_keyId = (ushort)KeyIds_e.KEY_ID_AIRLINK2C;
        /// <summary>
        /// Each RSA1024 entry takes 3 header words plus two 66-word arrays. That is 6 + 132 + 132 =
        /// 270 bytes.
        /// </summary>
        private const ushort airlink2C_signType = (ushort)SignTypes_e.SIGN_TYPE_RSA1024;
        //  ushort airlink2C.pub_mg_r[]	64 words + 2 zero words, ImagePublicKey_t -> PublicKey_t -> BigNum_t
        //  ushort airlink2C.pub_modulus[]	64 words + 2 zero words, ImagePublicKey_t -> PublicKey_t -> BigNum_t
        private const ushort airlink2C_reserved1 = 0;
        /// <summary>
        /// The array length sets the field size in the layout, because the constructor takes the
        /// size from Length. Changing it shifts every later offset.
        /// </summary>
        private ushort[] airlink2C_pub_mg_r = new ushort[66]; // placeholder key data
        /// <summary>
        /// This array must keep the same length as the mg_r array above, 66 words or 132 bytes, to
        /// match the entry size.
        /// </summary>
        private ushort[] airlink2C_pub_modulus = new ushort[66]; // placeholder key data

        // Layout and default values for ImagePublicKey_t airlink2S;
        private const ushort airlink2S_keyId = (ushort)KeyIds_e.KEY_ID_AIRLINK2S;
        private const ushort airlink2S_signType = (ushort)SignTypes_e.SIGN_TYPE_RSA1024;
        //  ushort airlink2S.pub_mg_r[]	64 words + 2 zero words, ImagePublicKey_t -> PublicKey_t -> BigNum_t
        //  ushort airlink2S.pub_modulus[]	64 words + 2 zero words, ImagePublicKey_t -> PublicKey_t -> BigNum_t
        private const ushort airlink2S_reserved1 = 0;
        private ushort[] airlink2S_pub_mg_r = new ushort[66]; // placeholder key data
        private ushort[] airlink2S_pub_modulus = new ushort[66]; // placeholder key data

        // Layout and default values for ImagePublicKey_t tablet1;
        private const ushort tablet1_keyId = (ushort)KeyIds_e.KEY_ID_TABLET1;
        private const ushort tablet1_signType = (ushort)SignTypes_e.SIGN_TYPE_RSA1024;
        //  ushort tablet1.pub_mg_r[]	64 words + 2 zero words, ImagePublicKey_t -> PublicKey_t -> BigNum_t
        //  ushort tablet1.pub_modulus[]	64 words + 2 zero words, ImagePublicKey_t -> PublicKey_t -> BigNum_t
        private const ushort tablet1_reserved1 = 0;
        private ushort[] tablet1_pub_mg_r = new ushort[66]; // placeholder key data
        private ushort[] tablet1_pub_modulus = new ushort[66]; // placeholder key data

        // Layout and default values for ImagePublicKey_t tablet2;
        private const ushort tablet2_keyId = (ushort)KeyIds_e.KEY_ID_TABLET2;
        private const ushort tablet2_signType = (ushort)SignTypes_e.SIGN_TYPE_RSA1024;
        //  ushort tablet2.pub_mg_r[]	64 words + 2 zero words, ImagePublicKey_t -> PublicKey_t -> BigNum_t
        //  ushort tablet2.pub_modulus[]	64 words + 2 zero words, ImagePublicKey_t -> PublicKey_t -> BigNum_t
        private const ushort tablet2_reserved1 = 0;
        private ushort[] tablet2_pub_mg_r = new ushort[66]; // placeholder key data
        private ushort[] tablet2_pub_modulus = new ushort[66]; // placeholder key data

        // Layout and default values for ImagePublicKey_t secSettings;
        private const ushort secSettings_keyId = (ushort)KeyIds_e.KEY_ID_SECURITYSETTINGS;
        private const ushort secSettings_signType = (ushort)SignTypes_e.SIGN_TYPE_RSA1024;
        //  ushort secSettings.pub_mg_r[]	64 words + 2 zero words, ImagePublicKey_t -> PublicKey_t -> BigNum_t
        //  ushort secSettings.pub_modulus[]	64 words + 2 zero words, ImagePublicKey_t -> PublicKey_t -> BigNum_t
        private const ushort secSettings_reserved1 = 0;
        private ushort[] secSettings_pub_mg_r = new ushort[66]; // placeholder key data
        private ushort[] secSettings_pub_modulus = new ushort[66]; // placeholder key data

        // Layout and default values for ImagePublicKey_t devFamily;
        private const ushort devFamily_keyId = (ushort)KeyIds_e.KEY_ID_DEVICEFAMILY;
        private const ushort devFamily_signType = (ushort)SignTypes_e.SIGN_TYPE_RSA1024;
        //  ushort devFamily.pub_mg_r[]	64 words + 2 zero words, ImagePublicKey_t -> PublicKey_t -> BigNum_t
        //  ushort devFamily.pub_modulus[]	64 words + 2 zero words, ImagePublicKey_t -> PublicKey_t -> BigNum_t
        private const ushort devFamily_reserved1 = 0;
        private ushort[] devFamily_pub_mg_r = new ushort[66]; // placeholder key data
        private ushort[] devFamily_pub_modulus = new ushort[66]; // placeholder key data

        // Layout and default values for ImagePublicKey_t rd;
        private const ushort rd_keyId = (ushort)KeyIds_e.KEY_ID_RD;
        private const ushort rd_signType = (ushort)SignTypes_e.SIGN_TYPE_RSA1024;
        //  ushort rd.pub_mg_r[]	64 words + 2 zero words, ImagePublicKey_t -> PublicKey_t -> BigNum_t
        //  ushort rd.pub_modulus[]	64 words + 2 zero words, ImagePublicKey_t -> PublicKey_t -> BigNum_t
        private const ushort rd_reserved1 = 0;
        private ushort[] rd_pub_mg_r = new ushort[66]; // placeholder key data
        private ushort[] rd_pub_modulus = new ushort[66]; // placeholder key data

        // Layout and default values for ImagePublicKey_t fw;
        private const ushort fw_keyId = (ushort)KeyIds_e.KEY_ID_FIRMWARE;
        private const ushort fw_signType = (ushort)SignTypes_e.SIGN_TYPE_RSA1024;
        //  ushort fw.pub_mg_r[]	64 words + 2 zero words, ImagePublicKey_t -> PublicKey_t -> BigNum_t
        //  ushort fw.pub_modulus[]	64 words + 2 zero words, ImagePublicKey_t -> PublicKey_t -> BigNum_t
        private const ushort fw_reserved1 = 0;
        private ushort[] fw_pub_mg_r = new ushort[66]; // placeholder key data
        private ushort[] fw_pub_modulus = new ushort[66]; // placeholder key data

        // Layout and default values for ImagePublicKey_t pp;
        private const ushort pp_keyId = (ushort)KeyIds_e.KEY_ID_PRICEPOINT;
        /// <summary>
        /// Each RSA2048 entry takes 3 header words plus two 132-word arrays. That is 6 + 264 + 264
        /// = 534 bytes.
        /// </summary>
        private const ushort pp_signType = (ushort)SignTypes_e.SIGN_TYPE_RSA2048;
        //  ushort pp.pub_mg_r[]	128 words + 4 zero words, ImagePublicKey_t -> PublicKey_t -> BigNum_t
        //  ushort pp.pub_modulus[]	128 words + 4 zero words, ImagePublicKey_t -> PublicKey_t -> BigNum_t
        private const ushort pp_reserved1 = 0;
        /// <summary>
        /// The array has 132 words, which is twice the RSA1024 length. This entry therefore takes
        /// 264 bytes per array instead of 132.
        /// </summary>
        private ushort[] pp_pub_mg_r = new ushort[132]; // placeholder key data
        private ushort[] pp_pub_modulus = new ushort[132]; // placeholder key data

        // Layout and default values for ImagePublicKey_t sr;
        private const ushort sr_keyId = (ushort)KeyIds_e.KEY_ID_SERVICEREPAIR;
        private const ushort sr_signType = (ushort)SignTypes_e.SIGN_TYPE_RSA2048;
        //  ushort sr.pub_mg_r[]	128 words + 4 zero words, ImagePublicKey_t -> PublicKey_t -> BigNum_t
        //  ushort sr.pub_modulus[]	128 words + 4 zero words, ImagePublicKey_t -> PublicKey_t -> BigNum_t
        private const ushort sr_reserved1 = 0;
        private ushort[] sr_pub_mg_r = new ushort[132]; // placeholder key data
        private ushort[] sr_pub_modulus = new ushort[132]; // placeholder key data

        // Layout and default values for ImagePublicKey_t production;
        private const ushort production_keyId = (ushort)KeyIds_e.KEY_ID_PRODUCTION;
        private const ushort production_signType = (ushort)SignTypes_e.SIGN_TYPE_RSA1024;
        //  ushort production.pub_mg_r[]	64 words + 2 zero words, ImagePublicKey_t -> PublicKey_t -> BigNum_t
        //  ushort production.pub_modulus[]	64 words + 2 zero words, ImagePublicKey_t -> PublicKey_t -> BigNum_t
        private const ushort production_reserved1 = 0;
        private ushort[] production_pub_mg_r = new ushort[66]; // placeholder key data
        private ushort[] production_pub_modulus = new ushort[66]; // placeholder key data

        // Layout and default values for ImagePublicKey_t fd;
        private const ushort fd_keyId = (ushort)KeyIds_e.KEY_ID_FEATUREDATA;
        private const ushort fd_signType = (ushort)SignTypes_e.SIGN_TYPE_RSA1024;
        //  ushort fd.pub_mg_r[]	66 words, ImagePublicKey_t -> PublicKey_t -> BigNum_t
        //  ushort fd.pub_modulus[]	66 words, ImagePublicKey_t -> PublicKey_t -> BigNum_t
        private const ushort fd_reserved1 = 0;
        /// <summary>
        /// The array has 66 words, which gives the same size as the other RSA1024 arrays. Its
        /// contents are written unchanged into the default image.
        /// </summary>
        private ushort[] fd_pub_mg_r = {
            0xFFFF, 0xFFFF, 0xFFFF, 0xFFFF, 0xFFFF, 0xFFFF, 0xFFFF, 0xFFFF, 0xFFFF, 0xFFFF, 0xFFFF,
            0xFFFF, 0xFFFF, 0xFFFF, 0xFFFF, 0xFFFF, 0xFFFF, 0xFFFF, 0xFFFF, 0xFFFF, 0xFFFF, 0xFFFF,
            0xFFFF, 0xFFFF, 0xFFFF, 0xFFFF, 0xFFFF, 0xFFFF, 0xFFFF, 0xFFFF, 0xFFFF, 0xFFFF, 0xFFFF,
            0xFFFF, 0xFFFF, 0xFFFF, 0xFFFF, 0xFFFF, 0xFFFF, 0xFFFF, 0xFFFF, 0xFFFF, 0xFFFF, 0xFFFF,
            0xFFFF, 0xFFFF, 0xFFFF, 0xFFFF, 0xFFFF, 0xFFFF, 0xFFFF, 0xFFFF, 0xFFFF, 0xFFFF, 0xFFFF,
            0xFFFF, 0xFFFF, 0xFFFF, 0xFFFF, 0xFFFF, 0xFFFF, 0xFFFF, 0xFFFF, 0xFFFF, 0xFFFF, 0xFFFF
        };
        /// <summary>
        /// This array has the same 66-word length as fd_pub_mg_r, so both arrays of the fd entry
        /// keep the RSA1024 entry size of 270 bytes.
        /// </summary>
        private ushort[] fd_pub_modulus = {
            0xFFFF, 0xFFFF, 0xFFFF, 0xFFFF, 0xFFFF, 0xFFFF, 0xFFFF, 0xFFFF, 0xFFFF, 0xFFFF, 0xFFFF,
            0xFFFF, 0xFFFF, 0xFFFF, 0xFFFF, 0xFFFF, 0xFFFF, 0xFFFF, 0xFFFF, 0xFFFF, 0xFFFF, 0xFFFF,
            0xFFFF, 0xFFFF, 0xFFFF, 0xFFFF, 0xFFFF, 0xFFFF, 0xFFFF, 0xFFFF, 0xFFFF, 0xFFFF, 0xFFFF,
            0xFFFF, 0xFFFF, 0xFFFF, 0xFFFF, 0xFFFF, 0xFFFF, 0xFFFF, 0xFFFF, 0xFFFF, 0xFFFF, 0xFFFF,
            0xFFFF, 0xFFFF, 0xFFFF, 0xFFFF, 0xFFFF, 0xFFFF, 0xFFFF, 0xFFFF, 0xFFFF, 0xFFFF, 0xFFFF,
            0xFFFF, 0xFFFF, 0xFFFF, 0xFFFF, 0xFFFF, 0xFFFF, 0xFFFF, 0xFFFF, 0xFFFF, 0xFFFF, 0xFFFF
        };

        /// constructor
        public Dooku2PublicKeysLayoutItem():
            base("Dooku2PublicKeysLayoutItem", 0, 0, true)
        {
            // Initialize the offsets for the individual registers and data
            keySetType_offset = AddToLayout(sizeof(ushort));
            // Offsets are assigned in call order. This order must match the field order in the
            // device's structure: header, then for each key its keyId, signType, reserved1, mg_r
            // and modulus.
            keySetVersion_offset = AddToLayout(sizeof(ushort));
            // The airlink2C entry starts right after the 4-byte header, so keyId is at byte 4,
            // signType at byte 6 and reserved1 at byte 8.
            airlink2C_keyId_offset = AddToLayout(sizeof(ushort));
            airlink2C_signType_offset = AddToLayout(sizeof(ushort));
            airlink2C_reserved1_offset = AddToLayout(sizeof(ushort));
            // mg_r starts at byte 10 and modulus at byte 142, which puts the airlink2S keyId at
            // byte 274.
            airlink2C_pub_mg_r_offset = AddToLayout(airlink2C_pub_mg_r.Length * sizeof(ushort));
            airlink2C_pub_modulus_offset = AddToLayout(airlink2C_pub_modulus.Length * sizeof(ushort));
            // Every entry starts where the previous one ended. The ten RSA1024 entries take 270
            // bytes each and the two RSA2048 entries take 534 bytes each.
            airlink2S_keyId_offset = AddToLayout(sizeof(ushort));
            airlink2S_signType_offset = AddToLayout(sizeof(ushort));
            airlink2S_reserved1_offset = AddToLayout(sizeof(ushort));
            airlink2S_pub_mg_r_offset = AddToLayout(airlink2S_pub_mg_r.Length * sizeof(ushort));
            airlink2S_pub_modulus_offset = AddToLayout(airlink2S_pub_modulus.Length * sizeof(ushort));
            tablet1_keyId_offset = AddToLayout(sizeof(ushort));
            tablet1_signType_offset = AddToLayout(sizeof(ushort));
            tablet1_reserved1_offset = AddToLayout(sizeof(ushort));
            tablet1_pub_mg_r_offset = AddToLayout(tablet1_pub_mg_r.Length * sizeof(ushort));
            tablet1_pub_modulus_offset = AddToLayout(tablet1_pub_modulus.Length * sizeof(ushort));
            tablet2_keyId_offset = AddToLayout(sizeof(ushort));
            tablet2_signType_offset = AddToLayout(sizeof(ushort));
            tablet2_reserved1_offset = AddToLayout(sizeof(ushort));
            tablet2_pub_mg_r_offset = AddToLayout(tablet2_pub_mg_r.Length * sizeof(ushort));
            tablet2_pub_modulus_offset = AddToLayout(tablet2_pub_modulus.Length * sizeof(ushort));
            secSettings_keyId_offset = AddToLayout(sizeof(ushort));
            secSettings_signType_offset = AddToLayout(sizeof(ushort));
            secSettings_reserved1_offset = AddToLayout(sizeof(ushort));
            secSettings_pub_mg_r_offset = AddToLayout(secSettings_pub_mg_r.Length * sizeof(ushort));
            secSettings_pub_modulus_offset = AddToLayout(secSettings_pub_modulus.Length * sizeof(ushort));
            devFamily_keyId_offset = AddToLayout(sizeof(ushort));
            devFamily_signType_offset = AddToLayout(sizeof(ushort));
            devFamily_reserved1_offset = AddToLayout(sizeof(ushort));
            devFamily_pub_mg_r_offset = AddToLayout(devFamily_pub_mg_r.Length * sizeof(ushort));
            devFamily_pub_modulus_offset = AddToLayout(devFamily_pub_modulus.Length * sizeof(ushort));
            rd_keyId_offset = AddToLayout(sizeof(ushort));
            rd_signType_offset = AddToLayout(sizeof(ushort));
            rd_reserved1_offset = AddToLayout(sizeof(ushort));
            rd_pub_mg_r_offset = AddToLayout(rd_pub_mg_r.Length * sizeof(ushort));
            rd_pub_modulus_offset = AddToLayout(rd_pub_modulus.Length * sizeof(ushort));
            fw_keyId_offset = AddToLayout(sizeof(ushort));
            fw_signType_offset = AddToLayout(sizeof(ushort));
            fw_reserved1_offset = AddToLayout(sizeof(ushort));
            fw_pub_mg_r_offset = AddToLayout(fw_pub_mg_r.Length * sizeof(ushort));
            fw_pub_modulus_offset = AddToLayout(fw_pub_modulus.Length * sizeof(ushort));
            // From this entry on, the arrays are 132 words long, so the pp entry spans 534 bytes.
            pp_keyId_offset = AddToLayout(sizeof(ushort));
            pp_signType_offset = AddToLayout(sizeof(ushort));
            pp_reserved1_offset = AddToLayout(sizeof(ushort));
            pp_pub_mg_r_offset = AddToLayout(pp_pub_mg_r.Length * sizeof(ushort));
            pp_pub_modulus_offset = AddToLayout(pp_pub_modulus.Length * sizeof(ushort));
            sr_keyId_offset = AddToLayout(sizeof(ushort));
            sr_signType_offset = AddToLayout(sizeof(ushort));
            sr_reserved1_offset = AddToLayout(sizeof(ushort));
            sr_pub_mg_r_offset = AddToLayout(sr_pub_mg_r.Length * sizeof(ushort));
            sr_pub_modulus_offset = AddToLayout(sr_pub_modulus.Length * sizeof(ushort));
            production_keyId_offset = AddToLayout(sizeof(ushort));
            production_signType_offset = AddToLayout(sizeof(ushort));
            production_reserved1_offset = AddToLayout(sizeof(ushort));
            production_pub_mg_r_offset = AddToLayout(production_pub_mg_r.Length * sizeof(ushort));
            production_pub_modulus_offset = AddToLayout(production_pub_modulus.Length * sizeof(ushort));
            fd_keyId_offset = AddToLayout(sizeof(ushort));
            fd_signType_offset = AddToLayout(sizeof(ushort));
            fd_reserved1_offset = AddToLayout(sizeof(ushort));
            fd_pub_mg_r_offset = AddToLayout(fd_pub_mg_r.Length * sizeof(ushort));
            // The total comes to 4 + 10×270 + 2×534 = 3772 bytes.
            fd_pub_modulus_offset = AddToLayout(fd_pub_modulus.Length * sizeof(ushort));

            // The buffer can be allocated only after every AddToLayout call, because only then is
            // lengthOfData final. It starts zeroed, so any bytes the defaults below do not set
            // stay zero.
            pDataBuffer = Enumerable.Repeat((byte)0, lengthOfData).ToArray();

            // The size of the layout data is the size of the whole structure
            itemCfg_sizeOfLayoutDataInBytes = pDataBuffer.Length;


            // Set the HI configuration defaults
            pDataBuffer.SetBytes(keySetType_offset, BitConverter.GetBytes(keySetType));

            // The defaults can be written only after the buffer exists. Each value is written at
            // the offset computed above for that field.
            pDataBuffer.SetBytes(keySetVersion_offset, BitConverter.GetBytes(keySetVersion));

            pDataBuffer.SetBytes(airlink2C_keyId_offset, BitConverter.GetBytes(airlink2C_keyId));

            pDataBuffer.SetBytes(airlink2C_signType_offset, BitConverter.GetBytes(airlink2C_signType));

            pDataBuffer.SetBytes(airlink2C_reserved1_offset, BitConverter.GetBytes(airlink2C_reserved1));

            // This call fills pDataBuffer, using the offset that was computed for this array.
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

            // This call must come last, so that the default structure, preceded by its zero pad,
            // reaches the base storage. Without it the base item would not contain the default key
            // set.
            UpdateLayoutData();
        }
    }
}

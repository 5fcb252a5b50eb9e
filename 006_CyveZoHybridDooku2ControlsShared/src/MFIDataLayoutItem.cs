/*
 * Maps key and certificate fields directly onto a 1288-byte layout item: a 128-byte private
 * exponent at 0, a 128-byte modulus at 128, then two certificates. Each certificate has a 2-byte
 * length before it and 2 filler bytes after it; A's length is at 256 and its data at 258, B's
 * length at 772 and its data at 774. The fixed-size fields throw on a wrong length. The
 * certificate setters ignore null or oversized input without an error and store the length their
 * getters use to decide how many bytes to return.
 */
namespace CyveZo.Hybrid.Dooku2.Controls.Shared
{
    using System;
    using System.Linq;
    using CyveZo.Ratatosk;
    using CyveZo.Ratatosk.NvramLayout;

    public class MFIDataLayoutItem : FixedSizeLayoutItem
    {
        #region LayoutItemFunctions

        private const string LayoutItemDisplayName = "MFIData";
        private const int InitialLayoutAddress = 0;
        private const bool NoCrc = false;


        private const short PrivateExponentLength = 128;
        private const short ModulusDataLength = 128;
        private const short MfiCertificateALengthLength = 2;
        private const short MfiCertificateALength = 512;
        private const short FillerALength = 2;
        private const short MfiCertificateBLengthLength = 2;
        private const short MfiCertificateBLength = 512;
        private const short FillerBLength = 2;
       
        private const int PrivateExponentOffset = 0;
        private const int ModulusDatatOffset = PrivateExponentOffset + PrivateExponentLength;
        private const int MfiCertificateALengthOffset = ModulusDatatOffset + ModulusDataLength;
        private const int MfiCertificateAOffset = MfiCertificateALengthOffset + MfiCertificateALengthLength;
        /// <summary>
        /// 258 + 512 + 2 = 772; the filler after certificate A takes bytes 770-771.
        /// </summary>
        private const int MfiCertificateBLengthOffset = MfiCertificateAOffset + MfiCertificateALength + FillerALength;
        private const int MfiCertificateBOffset = MfiCertificateBLengthOffset + MfiCertificateBLengthLength;
        private static int LayoutItemSizeInBytes
        {
            get
            {
                // 128 + 128 + 2 + 512 + 2 + 2 + 512 + 2 = 1288, the size passed to the base
                // constructor.
                return PrivateExponentLength + ModulusDataLength + MfiCertificateALengthLength + MfiCertificateALength + FillerALength + MfiCertificateBLengthLength + MfiCertificateBLength + FillerBLength;
            }
        }
        #endregion

        public MFIDataLayoutItem() : base(LayoutItemDisplayName, InitialLayoutAddress, LayoutItemSizeInBytes, NoCrc)
        {
            
        }

        public byte[] PrivateExponent
        {
            get
            {
                return this.GetRange(PrivateExponentOffset, PrivateExponentLength);
            }
            set
            {
                if (value.Length == PrivateExponentLength)
                {
                    this.SetRange(PrivateExponentOffset, value);
                }
                else
                {
                    throw new ArgumentOutOfRangeException("value", "Private Exponent Incorrect length...");
                }
            }
        }

        public byte[] ModulusData
        {
            get
            {
                return this.GetRange(ModulusDatatOffset, ModulusDataLength);
            }
            set
            {
                if (value.Length == ModulusDataLength)
                {
                    this.SetRange(ModulusDatatOffset, value);
                }
                else
                {
                    throw new ArgumentOutOfRangeException("value", "Modulus Incorrect length...");
                }
            }
        }

        public byte[] MfiCertificateA
        {
            get 
            {
                // The stored length is decoded with BitConverter, so it uses the machine's byte
                // order; the getter returns that many bytes from offset 258.
                Int16 length = BitConverter.ToInt16(this.GetRange(MfiCertificateALengthOffset, MfiCertificateALengthLength), 0);
                return this.GetRange(MfiCertificateAOffset, length);
            }
            set
            {
                if (value == null || value.Length > MfiCertificateALength)
                {
                    return;
                }

                // An all-zero or empty array stores length 0 even though its bytes are still
                // written, so the getter then returns an empty array; 512 zero bytes give length
                // 0.
                byte[] length = value.Any(b => b != 0) ? BitConverter.GetBytes((Int16)value.Length) : BitConverter.GetBytes((Int16)0);

                this.SetRange(MfiCertificateALengthOffset, length);
                this.SetRange(MfiCertificateAOffset, value);
            }

        }

        public byte[] MfiCertificateB
        {
            get
            {
                Int16 length = BitConverter.ToInt16(this.GetRange(MfiCertificateBLengthOffset, MfiCertificateBLengthLength), 0);

                // A stored length that would run past the item's end falls back to the full 512
                // bytes; length 600 gives 774 + 600 = 1374 > 1288.
                if ((MfiCertificateBOffset + length) > LayoutItemSizeInBytes)
                {
                    return this.GetRange(MfiCertificateBOffset, MfiCertificateBLength);
                }
                else
                {
                    return this.GetRange(MfiCertificateBOffset, length);
                }
            }
            set
            {
              
                // A null value or one longer than 512 bytes returns with no change and no error.
                if (value == null || value.Length > MfiCertificateBLength)
                {
                    return;
                }

                byte[] length = value.Any(b => b != 0) ? BitConverter.GetBytes((Int16)value.Length) : BitConverter.GetBytes((Int16)0);

                this.SetRange(MfiCertificateBLengthOffset, length);
                this.SetRange(MfiCertificateBOffset, value);
            }
        }
    }
}

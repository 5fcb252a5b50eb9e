/*
 * Stores a device name as ASCII in the first 52 bytes of a 54-byte layout item at 0xF3E00, padded
 * with zeros. The setter clears those bytes before writing, and the getter stops at the first zero
 * byte.
 */
using System;
using System.Text;
using CyveZo.Ratatosk.NvramLayout;

namespace CyveZo.OperatingSystem.Dooku3.Controls
{
    public class XdiNameLayoutItem : FixedSizeLayoutItem
    {
        private const String LayoutItemDisplayName = "CdiName";
        private const Int32 InitialLayoutAddress = 0xF3E00; // 999168
        private const Boolean NoCrc = false; //include CRC
        private const Int32 XdiNameOffset = 0;
        private const Int32 XdiNameMaxSizeInBytes = 52;
        private const Int32 LayoutItemSizeInBytes = 54;

        public String XdiName
        {
            get
            {
                // If there is no zero byte, all 52 bytes are decoded. A name whose first byte is
                // zero reads as empty.
                int endOfXdiName = Array.IndexOf(this.GetRange(XdiNameOffset, XdiNameMaxSizeInBytes), (Byte)0);
                if (endOfXdiName == -1)
                {
                    endOfXdiName = XdiNameMaxSizeInBytes;
                }
                return Encoding.ASCII.GetString(this.GetRange(XdiNameOffset, endOfXdiName));
            }
            set
            {
                this.SetRange(XdiNameOffset, new Byte[XdiNameMaxSizeInBytes]);
                if (!String.IsNullOrEmpty(value))
                {
                    // For example, "  Abc " writes 'A', 'b', 'c' at offsets 0 to 2 and leaves
                    // zeros after them. A value of only whitespace ends up as an empty name.
                    // Cutting by characters matches cutting by bytes, since ASCII uses one byte
                    // per character. Non-ASCII characters become '?'.
                    String trimmedValue = value.Trim(); //We don't want any spaces or tabs in the beginning or end
                    if (trimmedValue.Length > XdiNameMaxSizeInBytes)
                    {
                        trimmedValue = trimmedValue.Substring(0, XdiNameMaxSizeInBytes);
                    }
                    this.SetRange(XdiNameOffset, Encoding.ASCII.GetBytes(trimmedValue));
                }
            }
        }

        public byte[] GetXdiNameAsBytes()
        {
            return this.GetRange(XdiNameOffset, XdiNameMaxSizeInBytes);
        }

        public XdiNameLayoutItem()
            : base(LayoutItemDisplayName, InitialLayoutAddress, LayoutItemSizeInBytes, NoCrc)
        {
        }
    }
}

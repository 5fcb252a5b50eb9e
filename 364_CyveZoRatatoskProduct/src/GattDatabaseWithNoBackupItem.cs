/*
 * Validates the single GATT page after reading: all-ones or non-positive header values are
 * rejected, then a CRC-32 over the header past its first four bytes plus the payload must equal
 * the stored checksum before the page is marked used at logical page 0.
 */
using System;
using System.Linq;
using CyveZo.Ratatosk.NvramLayout;

namespace CyveZo.Ratatosk.Product
{
    [SystemLayoutItem]
    public class GattDatabaseWithNoBackupItem : GattDatabaseLayoutItem
    {
        #region Fields

        private bool _disposed;
        
        #endregion

        internal GattPage Page { get { return this.Pages.First(); } }
        private readonly Crc32 _crc32 = new Crc32();

        public GattDatabaseWithNoBackupItem() : base(GattPage.PageSize, false)
        {
        }

        public override void AfterRead()
        {
            if (Page.Version == 0xFF || (ushort)Page.DataLength == 0xFFFF || Page.DataLength <= 0)
            {
                throw new LayoutException("Invalid Gatt data! Page version: {0}, DataLength: {1}", Page.Version, Page.DataLength);
            }
            // The four hash bytes are read as an Int32 in platform byte order, so Checksum must be
            // stored the same way to match.
            var crc = BitConverter.ToInt32(_crc32.ComputeHash(Page.Header.Skip(4).Concat(Page.Payload).ToArray()), 0);
            if (Page.Checksum != crc)
            {
                throw new LayoutException("Gatt CRC check has failed! Expected {0}, actual {1}", crc, Page.Checksum);
            }
            Page.IsUsed = true;
            Page.LogicalPageNumber = 0;
        }

        protected override void Dispose(bool disposing)
        {
            if (_disposed)
            {
                return;
            }

            if (disposing)
            {
                _disposed = true;
                // Release the CRC instance once; the flag stops a repeated call from disposing it
                // again.
                _crc32.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}

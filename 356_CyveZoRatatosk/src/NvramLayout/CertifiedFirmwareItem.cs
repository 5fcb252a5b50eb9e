using System;
using NLog;

namespace CyveZo.Ratatosk.NvramLayout
{
    /// <summary>
    /// Represents a firmware item that can contain certificate data.
    /// </summary>
    public class CertifiedFirmwareItem : FirmwareItem
    {
        private CertificatePosition certificatePosition;

        /// <summary>
        /// Gets or sets the firmware code used to populate the data.
        /// </summary>
        /// <exception cref="System.ArgumentException">Thrown when a firmware without a certificate is set.</exception>
        public override Firmware Firmware
        {
            get
            {
                return base.Firmware;
            }
            set
            {
                Logger logger = FixedSizeLayoutItem.Logger;
                if (logger != null && logger.IsTraceEnabled)
                {
                    FixedSizeLayoutItem.Logger.Trace(string.Format("{0}.{1} {2}: value: {3}", "CertifiedFirmwareItem", "Firmware", this.ToShortString(), value));
                }
                // The check comes before Clear so a rejected firmware leaves the current content
                // untouched.
                if (value != null && value.Certificate == null)
                {
                    throw new ArgumentException("The supplied firmware had no certificate");
                }
                // Clearing first removes bytes from a previous, possibly longer, firmware image.
                this.Clear();
                this.InternalFirmware = value;
                if (value == null)
                {
                    return;
                }
                this.SetAndOrderRawData();
            }
        }

        /// <summary>
        /// Gets or sets the certificate position within this memory block.
        /// </summary>
        public CertificatePosition CertificatePosition
        {
            get
            {
                return this.certificatePosition;
            }
            set
            {
                // Setting the position rewrites the raw data at once when a firmware is present.
                this.certificatePosition = value;
                this.SetAndOrderRawData();
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CertifiedFirmwareItem"/> class.
        /// </summary>
        public CertifiedFirmwareItem()
            : this("CertifiedFirmwareItem", 0, 2)
        {

        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CertifiedFirmwareItem"/> class.
        /// </summary>
        /// <param name="name">The name of the object.</param>
        /// <param name="startAddress">The address where the firmware item will be stored in a unit.</param>
        /// <param name="initialSize">The initial size of the firmware item in bytes.</param>
        protected internal CertifiedFirmwareItem(string name, int startAddress, int initialSize) 
            : base(name, startAddress, initialSize)
        {

        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CertifiedFirmwareItem"/> class and initializes it
        /// with the supplied firmware code.
        /// </summary>
        /// <param name="fw">The firmware code.</param>
        public CertifiedFirmwareItem(Firmware fw)
            :base(fw)
        {
            this.DisplayName = "CertifiedFirmwareItem";
        }

        private void SetAndOrderRawData()
        {
            if (this.InternalFirmware == null)
            {
                return;
            }
            using (LoaderFormat format = LoaderFormat.CreateLoader(this.InternalFirmware.ProcessorType))
            {
                // The ARM chunk header is turned off so that only the chunk data sits next to the
                // certificate.
                var armLoaderFormat = format as ArmChunkLoaderFormat;
                if (armLoaderFormat != null)
                {
                    armLoaderFormat.IncludeHeader = false;
                }
                format.Format(this.InternalFirmware.CodeSegments);
                var bytes = this.InternalFirmware.Certificate?.ToBytes();
                if (bytes == null)
                {
                    throw new System.InvalidOperationException("Cannot get certificate data from Certificate");
                }
                byte[] cert = bytes;
                // Prepend places the certificate at offset 0 and the code right after it;
                // otherwise the code comes first and the certificate follows it.
                if (this.CertificatePosition == CertificatePosition.Prepend)
                {
                    this.SetRange(0, cert);
                    this.SetRange(cert.Length, format.Data);
                }
                else
                {
                    this.SetRange(0, format.Data);
                    this.SetRange(format.Data.Length, cert);
                }
            }
        }
    }
}

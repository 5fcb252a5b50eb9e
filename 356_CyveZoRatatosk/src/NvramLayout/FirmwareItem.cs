using System;
using System.Data;

namespace CyveZo.Ratatosk.NvramLayout
{
    /// <summary>
    /// Layout item holding a firmware image: the firmware's code segments in the loader format of its processor.
    /// </summary>
    public class FirmwareItem : VariableSizeLayoutItem
    {
        /// <summary>
        /// The firmware whose image the item holds, as set last.
        /// </summary>
        protected Firmware InternalFirmware { get; set; }

        protected FirmwareItem()
            : this("FirmwareItem", 0, 2)
        {
        }

        public FirmwareItem(string name, int startAddress, int initialSize)
            : base(name, startAddress, initialSize)
        {
        }

        public FirmwareItem(string name, int startAddress, int initialSize, bool ignoreCrc, bool includeLength, bool includeIntegrityCheckAlgorithm, IntegrityCheckAlgorithm integrityCheckAlgorithm)
            : base(name, startAddress, initialSize, ignoreCrc, includeIntegrityCheckAlgorithm, integrityCheckAlgorithm)
        {
        }

        public FirmwareItem(Firmware fw)
            : this()
        {
            if (fw == null) { throw new ArgumentNullException("fw"); }

            ProcessorType = fw.ProcessorType;
            Firmware = fw;
        }

        protected FirmwareItem(DataRow row)
            : base(row)
        {
        }

        /// <summary>
        /// The firmware of the item; setting it replaces the data by the firmware's image.
        /// </summary>
        public virtual Firmware Firmware
        {
            get { return InternalFirmware; }
            set
            {
                Clear();
                InternalFirmware = value;
                if (value == null)
                {
                    return;
                }

                using (LoaderFormat format = LoaderFormat.CreateLoader(value.ProcessorType))
                {
                    format.Format(value.CodeSegments);
                    SetRange(0, format.Data);
                }
            }
        }

        /// <summary>
        /// The offset from the start address of the item to the data the operating system reads: the data after the header.
        /// </summary>
        public int OffsetToOsSpecificData
        {
            get { return MinimumSize; }
        }
    }
}

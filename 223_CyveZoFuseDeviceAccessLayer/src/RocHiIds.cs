namespace CyveZo.Fuse.DeviceAccessLayer
{
    using System.Collections.Generic;

    /// <summary>
    /// The device-ID table read from Roc.xml beside the program.
    /// </summary>
    public class ROC_HiIds
    {
        public List<ROC_JALLERIX> IdsList { get; set; }
        public ROC_DualGUIDS DualGUIDS { get; set; }
    }

    public class ROC_JALLERIX
    {
        public string JALLERIXName { get; set; }
        public string JALLERIXVersion { get; set; }
        public List<ROC_Device> Devices { get; set; }
    }

    public class ROC_Device
    {
        public string ID { get; set; }
        public string GUID { get; set; }
    }

    public class ROC_DualGUIDS
    {
        public List<ROC_Device> DualGuidList { get; set; }
    }

    /// <summary>
    /// The dot-separated parts of a device name: brand.platform.pricepoint.formfactor[.privatelabel].
    /// </summary>
    public class DeviceNameComponents
    {
        public string Brand { get; set; }
        public string Platform { get; set; }
        public string PricePoint { get; set; }
        public string FormFactor { get; set; }
        public string PrivateLabel { get; set; }
    }

    /// <summary>
    /// A page image of the NVRAM: the bytes from Offset within the page, read from the device first when IsDirty.
    /// </summary>
    internal class NvramPage
    {
        public NvramPage(int offset, int length)
        {
            Offset = offset;
            Data = new byte[length];
        }

        public int Offset { get; set; }
        public byte[] Data { get; set; }
        public bool IsDirty { get; set; }
    }
}

/*
 * Carries several UpdateData arrays and two certificate byte arrays as settable properties;
 * nothing is validated or copied, so callers share the arrays.
 */
namespace CyveZo.Nibelung.Core
{
    public class Horn2UpdateData
    {
        public UpdateData[] PicFirmware { get; set; }
        public UpdateData[] NrfBootloader { get; set; }
        public UpdateData[] SecurityModule { get; set; }
        public byte[] SecurityModuleCertificate { get; set; }
        public UpdateData[] NrfFirmware { get; set; }
        public byte[] NrfFirmwareCertificate { get; set; }
    }
}

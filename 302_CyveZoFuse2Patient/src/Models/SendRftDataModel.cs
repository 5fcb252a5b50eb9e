namespace CyveZo.Fuse2.Patient.Models
{
    /// <summary>
    /// The remote fine-tuning the send dialog sends, with the texts shown in it.
    /// </summary>
    public class SendRftDataModel
    {
        public string RFTID { get; set; }
        public string Description { get; set; }
        public string Notes { get; set; }
    }
}

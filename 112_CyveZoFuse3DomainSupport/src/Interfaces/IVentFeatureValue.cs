namespace CyveZo.Fuse3.DomainSupport.Interfaces
{
    public interface IVentFeatureValue : IFeatureValue
    {
        bool CanSupportDomes { get; set; }
        bool CanSupportTubeSizes { get; set; }
        CyveZo.XPlatform.Common.EarpieceTypes EarpieceType { get; set; }
        string DomePicturePath { get; set; }
        System.Collections.Generic.List<IFeatureValue> SupportedDomes { get; set; }
    }
}

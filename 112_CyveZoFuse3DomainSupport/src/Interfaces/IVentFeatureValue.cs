namespace CyveZo.Fuse3.DomainSupport.Interfaces
{
    public interface IVentFeatureValue : IFeatureValue
    {
        bool CanSupportDomes { get; set; }
        bool CanSupportTubeSizes { get; set; }
    }
}

namespace CyveZo.Fuse3.DomainSupport.Interfaces
{
    public interface IFeatureValue
    {
        string FeatureValueId { get; set; }
        string RatatoskID { get; set; }
        string FeatureValueStringId { get; set; }
        CyveZo.XPlatform.Common.ObjectName FeatureValueName { get; set; }
    }
}

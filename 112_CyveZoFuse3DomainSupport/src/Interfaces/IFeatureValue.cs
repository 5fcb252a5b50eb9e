namespace CyveZo.Fuse3.DomainSupport.Interfaces
{
    public interface IFeatureValue
    {
        string FeatureValueId { get; set; }
        string RatatoskID { get; set; }
    }
}

namespace CyveZo.Fuse3.DomainSupport.Interfaces
{
    public interface IMelodyFeature : IFeature
    {
        string Command { get; set; }
        int DBMax { get; set; }
        int DBMin { get; set; }
        XPlatform.Common.MelodyFeatureCategory MelodyCategory { get; set; }
    }
}

namespace CyveZo.Fuse.DomainFeatures
{
    /// <summary>
    /// A feature standing for one feature of both ears (the DAI balance across two programs,
    /// named after which sides carry DAI).
    /// </summary>
    public class CombinedFeatureBase : Feature
    {
    }
}

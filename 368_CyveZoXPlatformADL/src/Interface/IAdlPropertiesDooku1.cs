namespace CyveZo.XPlatform.ADL.Interface
{
    /// <summary>
    /// Dooku1 devices log the basic statistics plus the update counters.
    /// </summary>
    public interface IAdlPropertiesDooku1 : IAdlPropertiesBasic, IAdlPropertiesUpdate
    {
    }
}

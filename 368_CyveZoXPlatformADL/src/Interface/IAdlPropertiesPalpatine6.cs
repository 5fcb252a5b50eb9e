namespace CyveZo.XPlatform.ADL.Interface
{
    /// <summary>
    /// P6 (Palpatine6) devices log the basic usage statistics.
    /// </summary>
    public interface IAdlPropertiesPalpatine6 : IAdlPropertiesBasic
    {
    }
}

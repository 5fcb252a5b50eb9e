/*
 * Four drawer modes; Permanent is 0, so it is the default.
 */
namespace CyveZo.Fuse3.Material
{
    public enum MaterialDrawerTypes
    {        
        Permanent,    
        Persistent,
        MiniVariant,
        Temporary
    }
}

/*
 * Source is 0, so it is the default value of this type.
 */
namespace CyveZo.Fuse3.Shared.Common
{
    public enum SettingOrigin
    {
        Source, // 0
        Target  // 1        
    }
}

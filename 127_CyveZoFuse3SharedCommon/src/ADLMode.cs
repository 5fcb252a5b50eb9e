/*
 * Six modes; On is listed first, so it is the zero default value.
 */
namespace CyveZo.Fuse3.Shared.Common
{
    public enum ADLMode
    {
        On,
        Off,
        Update,
        Reset,
        Standard,
        UseClassic
    }
}

/*
 * Two startup phases; Phase1 is 0 and is also the value of an unset field.
 */
namespace CyveZo.Fuse2.UICommon
{
    public enum StartupPhase
    {
        Phase1,
        Phase2
    }
}

/*
 * Explicit values 0 to 2; an unset value is Declined.
 */
namespace CyveZo.Fuse2.UICommon
{
    public enum ShutDownRequest
    {
        Declined = 0,
        ReturnToInitialState = 1,
        ExplicitTermination = 2,
    }
}

namespace CyveZo.Fuse2.EllaTor.States
{
    /// <summary>
    /// The launch routes a transparent launch can take, in the order their transitions are tried.
    /// </summary>
    public enum TransitionEvents : short
    {
        Default,
        NoahProtocol
    }
}

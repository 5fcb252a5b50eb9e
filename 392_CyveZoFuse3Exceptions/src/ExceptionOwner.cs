namespace CyveZo.Fuse3.Exceptions
{
    /// <summary>
    /// The part whose work raised a <see cref="DFuseException"/>, given as its key.
    /// </summary>
    public enum ExceptionOwner
    {
        Unknown = ExceptionKeys.UNKNOWN_EXCEPTION,
        FittingFramework
    }
}

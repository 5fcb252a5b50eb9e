namespace CyveZo.Ratatosk.NvramLayout
{
    /// <summary>
    /// The radio test mode stored in a <see cref="TestSetupItem"/>.
    /// </summary>
    public enum TestMode : short
    {
        None = 0
    }
}

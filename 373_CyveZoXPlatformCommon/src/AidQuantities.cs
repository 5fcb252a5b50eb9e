namespace CyveZo.XPlatform.Common
{
    /// <summary>
    /// One or two hearing aids fitted.
    /// </summary>
    public enum AidQuantities
    {
        Unilateral,
        Bilateral,
    }
}

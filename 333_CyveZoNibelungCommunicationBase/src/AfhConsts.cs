namespace CyveZo.Nibelung.Communication.Base
{
    ///  <summary>
    /// Helpers class for AFH
    ///  </summary>
    internal static class AfhConsts
    {
        /// <summary>
        /// Number of channels
        /// </summary>
        public static readonly int ChannelCount = 37;
    }
}

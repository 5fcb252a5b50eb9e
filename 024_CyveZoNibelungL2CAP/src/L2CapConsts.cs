namespace CyveZo.Nibelung.L2CAP
{
    internal static class L2CapConsts
    {
        /// <summary>
        /// The basic L2CAP header: the payload length (2 bytes) and the channel id (2 bytes).
        /// </summary>
        public const int L2CapHeaderLength = 4;
    }
}

namespace CyveZo.Nibelung.HCI.Manager
{
    /// <summary>
    /// Offsets in an HCI command as the stack builds it: the opcode (2 bytes), then the length
    /// of the parameters.
    /// </summary>
    internal static class HciTransportLayerHeaderOffset
    {
        public const int Opcode = 0;
        public const int ParameterTotalLength = 2;
    }
}

namespace CyveZo.Ratatosk.Communication.LolaServiceClient
{
    // LOLA PDU OpCode definitions
    internal enum LolaOperation : byte
    {
        /// <summary>
        /// No command
        /// </summary>
        None = 0x00,

        /// <summary>
        /// Read-Command
        /// </summary>
        Read = 0x01,

        /// <summary>
        /// Write-Command
        /// </summary>
        Write = 0x02,

        /// <summary>
        /// Write-Request
        /// </summary>
        WriteRequest = 0x03,

        /// <summary>
        /// Boot-Command
        /// </summary>
        Boot = 0x04,

        /// <summary>
        /// Read-Info-Command
        /// </summary>
        ReadInfo = 0x05
    }
}

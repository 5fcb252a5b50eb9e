using System;

namespace CyveZo.Ratatosk.FittingDongleDriver.RptService
{
    /// <summary>
    /// Sends RPT commands to one hearing instrument side over its connection.
    /// </summary>
    internal interface IRptServiceClient : IDisposable
    {
        void SendRptCommand(byte[] data);
    }
}

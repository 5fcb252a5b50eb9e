/*
 * Contract for an open L2CAP channel to a device: its PSM, input and output streams, and Close.
 */
using System.IO;
using System.Threading.Tasks;

namespace CyveZo.XPlatform.Ble.Contracts
{
    public interface ICoChannel
    {
        IBleDevice Device { get; }
        int Psm { get; }
        Stream InputStream { get; }
        Stream OutputStream { get; }

        Task Close();
    }
}

/*
 * Contract with a single asynchronous call that begins a firmware update.
 */
using System.Threading.Tasks;

namespace DRANOZA.Web.Interfaces
{
    public interface IFirmwareUpdateInvoker
    {
        Task BeginFirmwareUpdate();
    }
}

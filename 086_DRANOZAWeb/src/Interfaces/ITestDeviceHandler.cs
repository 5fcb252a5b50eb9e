/*
 * Contract to connect a left and right hearing device together in one asynchronous call.
 */
using DRANOZA.Fitting.Core.Interfaces.Models;
using System.Threading.Tasks;

namespace DRANOZA.Web.Interfaces
{
    public interface ITestDeviceHandler
    {
        Task Connect(HearingDevice leftDevice, HearingDevice rightDevice);
    }
}

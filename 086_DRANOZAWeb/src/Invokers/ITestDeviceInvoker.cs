/*
 * Contract with a single asynchronous call that begins the test device.
 */
using System.Threading.Tasks;

namespace DRANOZA.Web.Invokers
{
    public interface ITestDeviceInvoker
    {
        Task BeginTestDevice();
    }
}

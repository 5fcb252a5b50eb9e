/*
 * Contract with a single asynchronous call that begins the accessory updater.
 */
using System.Threading.Tasks;

namespace DRANOZA.Web.Invokers
{
    public interface IAccessoryUpdaterInvoker
    {
        Task BeginAccessoryUpdater();
    }
}

/*
 * Contract for starting fitting work: a simulation or a remote fitting from a left and right
 * product, a device connection, or continuing a fitting, plus a synchronous Initialize.
 */
using DRANOZA.Fitting.Core.Interfaces.Models;
using DRANOZA.Markets.Products;
using System.Threading.Tasks;

namespace DRANOZA.Web.Interfaces
{
    public interface IFittingStarter
    {
        void Initialize();

        Task StartSimulation(Product leftProduct, Product rightProduct);

        Task StartConnection();

        Task StartRemoteFitting(Product leftProduct, Product rightProduct);

        Task ContinueFitting();
    }
}

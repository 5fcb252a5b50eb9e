using System;
using System.Threading.Tasks;
using Grpc.Core;

namespace CyveZo.Ratatosk.Communication.ServiceContracts
{
    /// <summary>
    /// Runs one service call and hands its failure to the client as an RPC error.
    /// </summary>
    public static class ServiceRequestHelpers
    {
        public static Task<T> HandleRequest<T>(Func<Task<T>> request)
        {
            try
            {
                return request();
            }
            catch (RpcException)
            {
                throw;
            }
            catch (CommunicationDeviceNotFoundException exception)
            {
                throw new RpcException(new Status(StatusCode.NotFound, exception.Message));
            }
            catch (Exception exception)
            {
                throw new RpcException(new Status(StatusCode.Internal, exception.Message));
            }
        }
    }
}

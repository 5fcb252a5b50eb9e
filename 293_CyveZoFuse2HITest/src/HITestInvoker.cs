/*
 * Adapts the HI test context to two invoker interfaces, so starting an HI test or a test device
 * both end in the context's InitiateHITest.
 */
using System.Threading.Tasks;
using CyveZo.Fuse2.ContextClient;
using DRANOZA.Web.Invokers;

namespace CyveZo.Fuse2.HITest
{
    public class HITestInvoker : IHITestInvoker, ITestDeviceInvoker
    {
        private IHITestContext _Context;
        public HITestInvoker(IHITestContext context)
        {
            _Context = context;
        }
        public Task BeginHITest()
        {
            return _Context.InitiateHITest();
        }
        public Task BeginTestDevice()
        {
            return BeginHITest();
        }
    }
}

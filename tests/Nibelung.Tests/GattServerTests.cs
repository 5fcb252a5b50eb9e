using System.Reflection;
using CyveZo.Nibelung.Communication.Base;
using CyveZo.Nibelung.Core.Domain;
using CyveZo.Nibelung.GATT.Server;
using Xunit;

namespace Nibelung.Tests
{
    public class GattServerTests
    {
        /// <summary>Connection list that knows every handle (members other than GetConnection are not used).</summary>
        public class AnyConnection : DispatchProxy
        {
            protected override object Invoke(MethodInfo targetMethod, object[] args) =>
                targetMethod.Name == nameof(IConnectionList.GetConnection) ? Create<IConnection, AnyConnection>() : null;
        }

        [Fact]
        public void FindInformationListsTheDefaultGapAndGattAttributes()
        {
            var server = new GattServer(DispatchProxy.Create<IConnectionList, AnyConnection>());

            var response = server.Query(new byte[] { 0x04, 0x01, 0x00, 0xFF, 0xFF }, new ConnectionHandle(0x40), 23);

            Assert.Equal(new byte[] { 0x05, 0x01, 0x01, 0x00, 0x00, 0x28, 0x02, 0x00, 0x03, 0x28, 0x03, 0x00, 0x00, 0x2A,
                0x04, 0x00, 0x03, 0x28, 0x05, 0x00, 0x01, 0x2A }, response.Response);
        }
    }
}

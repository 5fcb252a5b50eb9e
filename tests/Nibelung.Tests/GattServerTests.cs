using System.IO;
using System.Reflection;
using System.Text;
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

        /// <summary>Connection list whose connections and controllers answer false and null (an unencrypted link).</summary>
        public class PlainConnection : DispatchProxy
        {
            protected override object Invoke(MethodInfo targetMethod, object[] args) =>
                targetMethod.ReturnType == typeof(bool) ? false
                : targetMethod.ReturnType.IsInterface ? Create(targetMethod.ReturnType, typeof(PlainConnection)) : null;
        }

        [Fact]
        public void WriteRequestStoresAValueLongerThanTheStoredOne()
        {
            var server = new GattServer(DispatchProxy.Create<IConnectionList, PlainConnection>());
            server.LoadDatabase(new StreamReader(new MemoryStream(Encoding.ASCII.GetBytes("0x0010;0x2A3D;0A;00;0x0000;20;false;false;0"))));

            var write = server.Query(new byte[] { 0x12, 0x10, 0x00, 0x48, 0x49, 0x2D, 0x31 }, new ConnectionHandle(0x40), 23);
            var read = server.Query(new byte[] { 0x0A, 0x10, 0x00 }, new ConnectionHandle(0x40), 23);

            Assert.Equal(new byte[] { 0x13 }, write.Response);
            Assert.Equal(new byte[] { 0x0B, 0x48, 0x49, 0x2D, 0x31 }, read.Response);
        }
    }
}

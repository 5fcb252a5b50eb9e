using System;
using System.Collections.Generic;
using CyveZo.Ratatosk;
using CyveZo.Ratatosk.Windows;
using Xunit;

#pragma warning disable CS0618 // UpdateHandler is marked obsolete
namespace Ratatosk.Communication.Tests
{
    public class UpdateHandlerTests
    {
        private sealed class LoopbackUsb : IUsbDevice
        {
            public readonly List<byte[]> Sent = new List<byte[]>();
            public byte[] Reply;
            public string FindUsb(int instance, Guid deviceGuid) => null;
            public void InitializeDevice(int readTimeout, int writeTimeout) { }
            public void SendViaBulkTransfer(byte[] buffer) => Sent.Add(buffer);
            public UsbReadResult ReadViaBulkTransfer(int length) => new UsbReadResult(Reply);
            public void Dispose() { }
        }

        [Fact]
        public void SendMessage_FramesCommandAndReturnsTheAcknowledgedPayload()
        {
            var usb = new LoopbackUsb { Reply = new byte[] { 0xFF, 0x01, 0x02, 3, 7, 0 } };
            var handler = new UpdateHandler { UsbDevice = usb };

            Assert.Equal(new Version(3, 7), handler.GetVersion());
            Assert.Equal(UpdateHandler.EndpointSize, usb.Sent[0].Length);
            Assert.Equal(new byte[] { 0xFF, 0x00 }, usb.Sent[0][..2]);

            var sent = handler.SendMessage(0x10, new byte[] { 0xAA, 0xBB }, false);
            Assert.Null(sent);
            Assert.Equal(new byte[] { 0x10, 0x02, 0xAA, 0xBB, 0x00 }, usb.Sent[1][..5]);

            usb.Reply = new byte[] { 0xFF, 0x00, 0x00 };
            Assert.Throws<CommunicationException>(() => handler.GetVersion());
        }
    }
}

/*
 * Creates waiters keyed by connection, opcode and an optional attribute handle; they can be
 * aborted per connection, removed one at a time, and listed as strings.
 */
using System;
using System.Collections.Generic;
using CyveZo.Nibelung.Core.Domain;

namespace CyveZo.Nibelung.Communication.Base.L2CAP {
    public interface IWaitForL2CapResponseFactory
    {
        WaitForL2CapResponse Create(ConnectionHandle connectionHandle, Enum opcode, AttributeHandle? attributeHandle);
        void AbortWaiting(ConnectionHandle connectionHandle);
        void RemoveWaiter(WaitForL2CapResponse wf);
        IEnumerable<string> GetQueueContent();
    }
}

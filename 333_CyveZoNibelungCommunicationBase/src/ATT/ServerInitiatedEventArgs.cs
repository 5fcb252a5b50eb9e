/*
 * Event data for a notification or indication the server sends unprompted: the command kind,
 * connection, attribute handle, a sequence number and the value bytes. An acknowledgement callback
 * may be supplied, which the handler runs through SignalIndicationAck, and a null callback makes
 * that method throw. The callback is dropped after one use or on Dispose, so a second call, or a
 * call after Dispose, throws InvalidOperationException.
 */
using System;
using System.Diagnostics.CodeAnalysis;

using CyveZo.Nibelung.Communication.Base.ATT.Response;
using CyveZo.Nibelung.Core;
using CyveZo.Nibelung.Core.Domain;

namespace CyveZo.Nibelung.Communication.Base.ATT
{
    [ExcludeFromCodeCoverage]
    public sealed class ServerInitiatedEventArgs : EventArgs, IDisposable
    {
        #region Fields

        private Action _signalIndicationAck;   //Made private to enforce use of SignalIndicationAck method, that doesn't leak implementation details
        private bool _signalCalled;

        #endregion

        #region Properties

        public ServerInitialedCommand Command { get; }
        public ConnectionHandle ConnectionHandle { get; }
        public AttributeHandle AttributeHandle { get; }
        public long SequenceNumber { get; }
        public byte[] Value { get; }

        #endregion

        #region Methods

        public void SignalIndicationAck()
        {
            // A null action means no callback was given, it was already used, or Dispose ran, and
            // all three cases throw here.
            if (_signalIndicationAck == null)
            {
                throw new InvalidOperationException("Can only be called for an Indication");
            }
            if (_signalCalled)
            {
                throw new InvalidOperationException("Should only be called once per Indication");
            }

            // The flag is set before the callback runs, and finally clears the action even when
            // the callback throws. A failed acknowledgement therefore cannot be retried through
            // this instance.
            _signalCalled = true;

            try
            {
                _signalIndicationAck();
            }
            finally
            {
                _signalIndicationAck = null;
            }
        }

        #endregion

        #region Constructors

        public ServerInitiatedEventArgs(ServerInitialedCommand command, ConnectionHandle connectionHandle, AttributeHandle attributeHandle, byte[] value, long sequenceNumber, Action signalIndicationAck)
        {
            // A null callback is accepted and marks an event that cannot be acknowledged.
            _signalIndicationAck = signalIndicationAck;
            Command = command;
            ConnectionHandle = connectionHandle;
            AttributeHandle = attributeHandle;
            SequenceNumber = sequenceNumber;
            Value = value ?? throw new ArgumentNullException(nameof(value));
        }

        #endregion

        #region Overrides

        [ExcludeFromCodeCoverage]
        public override string ToString()
        {
            return $"Command: {Command}, ConnectionHandle: {ConnectionHandle}, Attribute Handle: {AttributeHandle}, " +
                   $"Seq. No: {SequenceNumber}, Value: {Value.ToHexString()}";
        }

        #endregion

        #region IDisposable Support

        public void Dispose()
        {
            // Do NOT deregister! This event is not specific to each controller
            // It is a global event.
            _signalIndicationAck = null;
        }

        #endregion
    }
}

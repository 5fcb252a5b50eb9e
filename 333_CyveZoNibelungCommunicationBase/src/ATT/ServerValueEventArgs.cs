/*
 * Event data derived from ServerInitiatedEventArgs for consumers of attribute values. It copies
 * the connection, handle, sequence number and value, but not the command kind. Only an indication
 * keeps an acknowledgement: the callback is the source's SignalIndicationAck method, so
 * acknowledging here also passes through the source's own once-only checks. The Value array is
 * shared with the source, not copied.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using CyveZo.Nibelung.Communication.Base.ATT.Response;
using CyveZo.Nibelung.Core;
using CyveZo.Nibelung.Core.Domain;

namespace CyveZo.Nibelung.Communication.Base.ATT
{
    [ExcludeFromCodeCoverage]
    public sealed class ServerValueEventArgs : EventArgs, IDisposable
    {
        #region Fields

        private Action _signalIndicationAck; //Made private to enforce use of SignalIndicationAck method, that doesn't leak implementation details
        private bool _signalCalled;

        #endregion

        #region Properties

        public ConnectionHandle ConnectionHandle { get; }
        public AttributeHandle AttributeHandle { get; }
        public long SequenceNumber { get; }
        public byte[] Value { get; }

        #endregion

        #region Methods

        public void SignalIndicationAck()
        {
            if (_signalIndicationAck == null)
            {
                throw new InvalidOperationException("Can only be called for an Indication");
            }
            if (_signalCalled)
            {
                throw new InvalidOperationException("Should only be called once per Indication");
            }

            // As in the source type, finally clears the action, so whether the forwarded call
            // succeeds or throws, a second call here fails the null check.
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

        /// <summary>
        /// Internal, so instances can be built only inside this assembly, each from a
        /// ServerInitiatedEventArgs.
        /// </summary>
        internal ServerValueEventArgs(ServerInitiatedEventArgs serverInitiatedEventArgs)
        {
            if (serverInitiatedEventArgs == null)
            {
                throw new ArgumentNullException(nameof(serverInitiatedEventArgs));
            }

            ConnectionHandle = serverInitiatedEventArgs.ConnectionHandle;
            AttributeHandle = serverInitiatedEventArgs.AttributeHandle;
            SequenceNumber = serverInitiatedEventArgs.SequenceNumber;
            Value = serverInitiatedEventArgs.Value;

            // For a notification the action stays null, and SignalIndicationAck throws
            // InvalidOperationException.
            if (serverInitiatedEventArgs.Command == ServerInitialedCommand.Indication)
            {
                // If the source was already disposed or acknowledged, calling the ack here passes
                // this instance's checks but then throws from the source's SignalIndicationAck.
                _signalIndicationAck = serverInitiatedEventArgs.SignalIndicationAck;
            }
        }

        #endregion

        #region Overrides

        [ExcludeFromCodeCoverage]
        public override string ToString()
        {
            return $"ConnectionHandle: {ConnectionHandle}, Attribute Handle: {AttributeHandle}, " +
                   $"Seq. No: {SequenceNumber}, Value: [{Value.ToHexString()}]";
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

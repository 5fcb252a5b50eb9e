/*
 * Pairs a typed command response with the PendingCommand it answered, so callers can read the
 * response fields and still reach the command that produced them. IsSuccess and Status forward to
 * the response, and the explicit cast unwraps it to T. The constructor rejects a null for either
 * argument.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using JetBrains.Annotations;
using NotNull = JetBrains.Annotations.NotNullAttribute;
using CyveZo.Nibelung.Communication.Base;
using CyveZo.Nibelung.Communication.Base.HCI;
using CyveZo.Nibelung.Communication.Base.HCI.Response;
using CyveZo.Nibelung.Core;
using CyveZo.Nibelung.Core.Domain;


namespace CyveZo.Nibelung.HCI.Manager
{
    public class SendResult<T> where T : CommandResponseBase
    {
        private readonly PendingCommand _pendingCommand;

        public T Result { [MethodImpl(MethodImplOptions.AggressiveInlining)]  get; }

        
        
        /// <summary>
        /// Throws InvalidOperationException rather than returning null when no command is stored.
        /// </summary>
        public PendingCommand PendingCommand
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)] 
            get 
            {
                if (_pendingCommand == null)
                {
                    throw new InvalidOperationException("Result has been setup without a pending command");
                }
                return _pendingCommand;
            } 
        }

        /// <summary>
        /// Read from Result each time; nothing is cached in this wrapper.
        /// </summary>
        public bool IsSuccess
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)] 
            get { return Result.IsSuccess; }
        }

        /// <summary>
        /// The status of the response.
        /// </summary>
        public HciErrorCode Status
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get { return Result.Status; }
        }


        /// <summary>
        /// Lets (T)sendResult yield the wrapped response; a null SendResult throws
        /// ArgumentNullException instead of producing a null T.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static explicit operator T([NotNull] SendResult<T> response)
        {
            if (response == null)
            {
                throw new ArgumentNullException("response");
            }
            return response.Result;
        }

        /// <summary>
        /// Creates a new associate between the pending command, the read command response and the response it represents
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public SendResult([NotNull] T result, [NotNull] PendingCommand pendingCommand)
        {
            if (result == null)
            {
                throw new ArgumentNullException("result");
            }
            Result = result;
            _pendingCommand = pendingCommand ?? throw new ArgumentNullException("pendingCommand");
        }

        [ExcludeFromCodeCoverage]
        public override string ToString()
        {
            // Goes through the PendingCommand property, so it throws in the same case that
            // property does.
            return $"SendResult<{typeof(T).Name}>: [PendingCommand: {PendingCommand}, Status: {Status}, Result: {Result}]";
        }
    }
}

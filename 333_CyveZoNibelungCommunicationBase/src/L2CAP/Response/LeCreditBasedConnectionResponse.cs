using System;
using System.Diagnostics;

namespace CyveZo.Nibelung.Communication.Base.L2CAP.Response
{
    /// <summary>
    /// Response to a <see cref="ILeCommands.LeCreditBasedConnectionRequest"/>
    /// </summary>
    public class LeCreditBasedConnectionResponse : L2CapSignallingResponseBase
    {
        /// <summary>
        /// Cached readable status, built lazily on first access to StatusMessage.
        /// </summary>
        private string _statusMessage;

        /// <summary>
        /// Signalling Identifier that matches the identifier that the request was sent with.
        /// This is populated by the core stack.
        /// </summary>
        public byte Identifier { get; }

        /// <summary>
        /// Destination ChannelId
        /// </summary>
        public ushort DestinationCid { get; }

        /// <summary>
        /// Maximum MTU size (in octets)
        /// </summary>
        public ushort SduSize { get; }

        /// <summary>
        /// Maximum L2CAP_LE_CREDIT_BASED_CONNECTION_REQ PDU
        /// </summary>
        public ushort PduSize { get; }

        /// <summary>
        /// The initial credits sent to this L2CAP instance.
        /// </summary>
        public ushort InitialCredits { get; }

        /// <summary>
        /// The result (success/failure) of the connection request
        /// </summary>
        public LeCreditBasedConnectionResult Result { get; }

        /// <summary>
        /// Success status of the operation
        /// </summary>
        public bool IsSuccess
        {
            // IsSuccess depends only on Result; the channel fields are meaningful only when it is
            // true.
            [DebuggerStepThrough]
            get => Result == LeCreditBasedConnectionResult.Success;
        }

        /// <summary>
        /// Status code of the result in readable format
        /// </summary>
        public virtual string StatusMessage
        {
            // The ?? assignment builds the text once; a concurrent first access may build it
            // twice, with the same result.
            [DebuggerStepThrough]
            get => _statusMessage ?? (_statusMessage = $"{LeCreditBasedConnectionResultCodeMapper.MapResultCodeToString(Result)} (0x{Result:X})");
        }

        /// <summary>
        /// Constructs an instance of a failed connection response
        /// </summary>
        /// <param name="result">Gets or sets the reason for the failure</param>
        public LeCreditBasedConnectionResponse(LeCreditBasedConnectionResult result)
        {
            // Keeps Success tied to the full constructor, so a successful response always carries
            // its identifier, channel and credit values.
            if (result == LeCreditBasedConnectionResult.Success)
            {
                throw new ArgumentException("Success result can only be created with full constructor");
            }

            // Every other field stays zero in a failed response, including Identifier.
            Result = result;
        }

        /// <summary>
        /// Constructs a connection response with Success status
        /// </summary>
        /// <param name="identifier">Identifier of the request, that this response references. This is automatically populated by the <see cref="ILeCommands"/> implementation, and should not be set manually.</param>
        /// <param name="destinationCid">Destination Channel Id of the L2Cap instance</param>
        /// <param name="sduSize">Maximum MTU size (in octets)</param>
        /// <param name="pduSize">Maximum L2CAP_LE_CREDIT_BASED_CONNECTION_REQ PDU</param>
        /// <param name="initialCredits">Initial credits for the L2CAP instance</param>
        public LeCreditBasedConnectionResponse(byte identifier, ushort destinationCid, ushort sduSize, ushort pduSize, ushort initialCredits)
        {
            Identifier = identifier;
            DestinationCid = destinationCid;
            SduSize = sduSize;
            PduSize = pduSize;
            InitialCredits = initialCredits;

            // Success is fixed here; this constructor cannot express a failure result.
            Result = LeCreditBasedConnectionResult.Success;
        }

        public override string ToString()
        {
            // Failed responses report only the status text, since their channel and credit fields
            // are zero.
            if (!IsSuccess)
            {
                return "LE Credit Based Connection Request failed: " + StatusMessage;
            }

            return $"Result: {Result}, Identifier: {Identifier}, DestinationCid: {DestinationCid}, SduSize: {SduSize}, PduSize: {PduSize}, InitialCredits: {InitialCredits}";
        }
    }
}

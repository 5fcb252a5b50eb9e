/*
 * Contract for one open connection oriented channel on an IBleDevice. It reports the slave PSM and
 * size limits, the local SDU and PDU sizes, and the send and receive credit counts. It offers
 * blocking and task-based writes, credit top-up, close, and waits for credits with a timeout or
 * cancellation. Received data and credit notices arrive through settable delegate properties,
 * while disconnection uses an ordinary event.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Nibelung.Domain;

namespace Nibelung.CPD.Device.COC
{
    /// <summary>
    /// Connection Oriented Channel
    /// <para>Manages sending data over an active COC link.</para>
    /// </summary>
    public interface ICoChannel
    {
        IBleDevice Device { get; }

        ushort SlavePsm { get; }

        ushort SlaveMaxSduSize { get; }

        ushort SlaveMaxPduSize { get; }

        int AvailableCredits { get; }

        int AvailableReceiveCredits { get; }

        int SduSize { get; }

        int PduSize { get; }

        #region Write methods

        void Write( params byte[ ] data );

        void Write( TimeSpan timeout, params byte[ ] data );

        Task WriteAsync( params byte[ ] data );

        Task WriteAsync( TimeSpan timeout, params byte[ ] data );

        #endregion

        #region Channel management methods

        /// <summary>
        /// A ushort caps one call at 65535 credits.
        /// </summary>
        void AddCredits( ushort credits );

        void Close();

        void Close( TimeSpan timeout );

        bool WaitForAvailableCredits( TimeSpan timeout );

        bool WaitForAvailableCredits( int timeoutMs );

        bool WaitForAvailableCredits( TimeSpan timeout, CancellationToken token );

        #endregion

        event EventHandler< CoChannelDisconnectEventArgs> OnDisconnected;

        CoCDataReceivedDelegate OnCocDataReceived { get; set; }

        CoCCreditsAvailableDelegate OnCreditsAvailable { get; set; }
    }    
}

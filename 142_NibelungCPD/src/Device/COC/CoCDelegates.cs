/*
 * Callback shapes through which a channel delivers incoming connection requests, received data and
 * credit availability notices.
 */
namespace Nibelung.CPD.Device.COC
{
    public delegate void CoCConnectionRequestDelegate( CoCConnectionRequestArgs connectionRequestArgs );

    public delegate void CoCDataReceivedDelegate( CoCDataReceivedEventArgs receivedEventArgs );

    public delegate void CoCCreditsAvailableDelegate( CoCCreditsAvailableArgs creditsArgs );
}

namespace CyveZo.Nibelung.HCI.Domain
{
    /// <summary>
    /// Filter policies used to process advertisements & scan responses
    /// </summary>
    public enum FilterPolicy : byte
    {
        /// <summary>
        /// - Accept all advertising packets except if the advertiser's identity address does not
        /// identify the device itself in the white list and Resolvable_Private_Address is not
        /// set in Advertising_Report_Event
        /// - Accept scan response packets except if the scanner's identity address does not
        /// identify the device itself in the white list and Resolvable_Private_Address is not
        /// set in Advertising_Report_Event
        ///	- Accept all advertising Packets if directed advertising and the initiator's
        /// identity address does not identity the device itself in the white list or the
        /// initiator's address is a resolvable private address which cannot be resolved
        ///	-	Accept all packets via directed advertising where the initiator address is
        /// a resolvable private address that can be resolved
        /// </summary>
        AcceptAllExceptDirected,

        /// <summary>
        /// Ignore advertising packet if the advertisers unique device address is not in the white list.
        /// Accept connection from any device in white list
        /// </summary>
        AcceptOnlyWhiteList,

        /// <summary>
        /// Accept all advertising packets and scan response packets
        /// </summary>
        AcceptAll,

        /// <summary>
        /// Accept all advertising packets from any device in the whitelist.
        /// 
        /// Accept all advertising packets via directed advertising if the initiator's
        /// address is either firmware identity address or resolvable private address.
        /// </summary>
        AcceptAllFromWhiteListAndDirected
    }
}

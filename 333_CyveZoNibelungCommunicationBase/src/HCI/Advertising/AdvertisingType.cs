namespace CyveZo.Nibelung.Communication.Base.HCI.Advertising {

    /// <summary>
    /// Type of advertising. Employed by controller when creating advertisement pdus.
    /// </summary>
    public enum AdvertisingType : byte
	{
		ConnectableUndirectedAdvertising                = 0x00,

		ConnectableHighDutyCycleDirectedAdvertising     = 0x01,

		ScannableUndirectedAdvertising                  = 0x02,


		NonConnectableUndirectedAdvertising             = 0x03,
		ConnectableLowDutyCycleDirectedAdvertising      = 0x04,
	}
}

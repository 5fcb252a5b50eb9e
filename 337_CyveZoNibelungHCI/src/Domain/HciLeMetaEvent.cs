namespace CyveZo.Nibelung.HCI.Domain
{
    /// <summary>
    /// LE meta sub-event codes. Codes 0x05, 0x06, 0x08 and 0x09 are not listed, so values outside
    /// these members can arrive.
    /// </summary>
    public enum HciLeMetaEvent : byte
    {
        /// <summary>
        /// 0 is not a sub-event code. It marks an unset value.
        /// </summary>
        None = 0x00,
        
        /*
            Type of Event: 8 bit enumeration
            Length: 19 bytes
            Value:
            0x01 LE Connection Complete Event
        */
        LeMetaConnectionComplete = 0x01,

        /*
            Type of Event: 8 bit enumeration
            Length: Variable
            Value:
            0x02 LE Advertising Report Event
         */
        LeMetaAdvertisingReport = 0x02,

        /*
            Type of Event: 8 bit enumeration
            Length: 10 bytes
            Value:
            0x03 LE Connection Update Complete Event
         */
        LeMetaConnectionUpdateComplete = 0x03,

        /*
            Type of Event: 8 bit enumeration
            Length: 9 bytes
            Value:
            0x04 HCI LE Read Remote Used Features Complete Event
        */
        LeMetaReadRemoteUsedFeaturesComplete = 0x04,

        /*
            Type of Event: 8 bit enumeration
            Length: Up to the maximum number of supported channels plus one
            Value:
            0x07 Data Length Change Event
        */
        LeMetaDataLengthChange = 0x07,

        /*
            Type of Event: 8 bit enumeration
            Length: 29 bytes
            Value:
            0x0B LE Direct Advertising Report Event
        */
        LeMetaDirectAdvertisingReport = 0x0B,

        /*
            Type of Event: 8 bit enumeration
            Length: 31 bytes
            Value:
            0x0A LE Enhanced Connection Complete Event
        */
        LeMetaEnhancedConnectionCompleteEvent = 0x0a
    }
}

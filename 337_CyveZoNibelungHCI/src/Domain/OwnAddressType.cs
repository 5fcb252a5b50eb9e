namespace CyveZo.Nibelung.HCI.Domain
{
    /// <summary>
    /// Stored as a byte, so a cast from any other byte value gives an unnamed member rather than an
    /// error.
    /// </summary>
    public enum OwnAddressType : byte
    {
        /// <summary>
        /// Zero is the default value of the enum, so an unset field means the public address.
        /// </summary>
        PublicDeviceAddress = 0,

        RandomDeviceAddress = 1,

        /// <summary>
        /// Controller generates resolvable random address based on the local IRK from resolving list.
        /// If resolving list contains no matching entry, use public address.
        /// </summary>
        ResolvablePrivateAddressOrPublic = 2,

        /// <summary>
        /// Controller generates resolvable random address based on the local IRK from resolving list.
        /// If resolving list contains no matching entry, use random address from LE_Set_Random_Address.
        /// </summary>
        ResolvablePrivateAddressOrRandom = 3
    }
}

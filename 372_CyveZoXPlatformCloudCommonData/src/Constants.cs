/*
 * Enumerations for certificate header versions and device fitting modes. Each reserves zero for an
 * unset value.
 */
namespace CyveZo.XPlatform.CloudCommonData
{         
    #region Certificate Header Versions

    /// <summary>
    /// Certificate Header Versions
    /// </summary>
    public enum CertificateHeaderVersions
    {
        Undefined = 0,
        /// <summary>
        /// The two legacy headers take 1 and 2, and the current ones take 3 and 4.
        /// </summary>
        LegacyPalpatine = 1,
        LegacyDooku = 2,
        Palpatine = 3,
        Dooku = 4
    }
    #endregion

    #region enum DeviceFittingMode

    public enum DeviceFittingMode : short
    {
        Null = 0,
        Receiver = 1,
        Transmitter = 2,
        Normal = 3
    }

    #endregion   
}

using System;

namespace CyveZo.Ratatosk.Platforms.OperatingSystem.Palpatine6
{
    #region Documentation

    /// <summary>
    /// Common vent types
    /// </summary>
    #endregion
    public enum CommonVentType : byte
    {
        /// <summary>
        /// None
        /// </summary>
        None = 0,

        /// <summary>
        /// Comply Tip
        /// </summary>
        ComplyTip = 1,  

        /// <summary>
        /// Open dome
        /// </summary>
        OpenDome = 2,

        /// <summary>
        /// Tulip dome
        /// </summary>
        TulipDome = 3,

        /// <summary>
        /// Power dome
        /// </summary>
        PowerDome = 4,

        /// <summary>
        /// Standard dome
        /// </summary>
        StandardDome = 5,

        /// <summary>
        /// Double dome
        /// </summary>
        DoubleDome = 6,

        /// <summary>
        /// Pressure
        /// </summary>
        Pressure = 7,

        /// <summary>
        /// Small vent
        /// </summary>
        SmallVent = 8,

        /// <summary>
        /// Medium vent
        /// </summary>
        MediumVent = 9,

        /// <summary>
        /// Large vent
        /// </summary>
        LargeVent = 10,

        /// <summary>
        /// Hollow shell medium vent
        /// </summary>
        HollowShellMediumVent = 11,

        /// <summary>
        /// Hollow shell large vent
        /// </summary>
        HollowShellLargeVent = 12,

        /// <summary>
        /// Unknown
        /// </summary>
        Unknown = 0xFF
    }
}

/*
 * Enumerations for package data types, fitting kinds, how a fitting compares with the previous
 * one, and experience levels. The System import supplies the Obsolete attribute on
 * ExperienceLevel.
 */
using System;

namespace CyveZo.XPlatform.CloudCommonData
{
    #region enum PackageDataType

    public enum PackageDataType : short
    {
        /// <summary>
        /// Undefined takes -1, so the remaining members count up from 0: RemoteServiceRequest is 0,
        /// RemoteFirmwareUpdate 1, RemoteFineTuning 2 and RemoteContent 3.
        /// </summary>
        Undefined = -1,
        RemoteServiceRequest,
        RemoteFirmwareUpdate,
        RemoteFineTuning,
        RemoteContent
    }
    #endregion

    #region enum TypeOfFitting

    public enum FittingType
    {
        InofficeFitting = 0,
        RemoteFineTuning
    }
    #endregion

    #region enum FittingComparisonValue

    public enum FittingComparisonValue
    {
        NotApplicable = 0,
        WorseThanBefore,
        SameAsBefore,
        BetterThanBefore
    }
    #endregion

    #region enum ExperienceLevel

    /// <summary>
    /// Experience levels
    /// </summary>
    [Obsolete("use CyveZo.XPlatform.Common.ExperienceLevels instead", false)]
    public enum ExperienceLevel
    {
        /// <summary>
        /// The Obsolete attribute is given false, so any use compiles with a warning rather than an
        /// error.
        /// </summary>
        FirstTimeUser = 0,
        ComfortUser = 1,
        ExperienceNonLinear = 2,
        ExperienceLinear = 3
    }
    #endregion
}

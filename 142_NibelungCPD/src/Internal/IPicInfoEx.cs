/*
 * Extends IPicInfo with two read-only flags, IsAirlink1 and IsAirlink2.
 */
using JetBrains.Annotations;

namespace Nibelung.CPD.Internal
{
    [PublicAPI]
    public interface IPicInfoEx : IPicInfo
    {
        #region PUBLIC INTERFACE

        bool IsAirlink1 { get; }

        bool IsAirlink2 { get; }

        #endregion
    }
}

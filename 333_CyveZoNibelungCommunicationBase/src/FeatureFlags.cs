/*
 * Combinable bit flags. Default is 0x13, meaning SecurityManager, Afh and MergeScanReports, which
 * leaves BypassStandardSetup and NoAclData off.
 */
using System;

namespace CyveZo.Nibelung.Communication.Base
{
    [Flags]
    public enum FeatureFlags
    {
        None = 0,
        MergeScanReports = 0x01,
        Afh = 0x02,
        BypassStandardSetup = 0x04,
        NoAclData = 0x08,
        SecurityManager = 0x10,
        Default = SecurityManager | Afh | MergeScanReports
    }
}

/*
 * Bit flags that combine, with Disabled as zero; RFT | SNS is 5.
 */
using System;

namespace CyveZo.Fuse3.Shared.Common
{
    [Flags]
    public enum BrandCloudStatus : int
    {
        Disabled = 0,
        RFT = 1,
        RFU = 2,
        SNS = 4,
        WebUpdate = 8,
    }
}

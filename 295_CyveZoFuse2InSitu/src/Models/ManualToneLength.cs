/*
 * Five tone length choices; Hold has the largest underlying value, and each carries a
 * numeric-string Description.
 */
using System.ComponentModel;

namespace CyveZo.Fuse2.InSitu.Models;

public enum ManualToneLength
{
    [Description("7548")]
    Sec10 = 1000,

    [Description("7549")]
    Sec15 = 1500,

    [Description("7550")]
    Sec20 = 2000,

    [Description("7551")]
    Sec30 = 3000,

    [Description("9259")]
    Hold = 6000,
}

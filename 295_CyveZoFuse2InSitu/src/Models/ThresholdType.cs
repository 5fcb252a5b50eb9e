/*
 * Two threshold kinds, Conventional and UCL, each with a numeric-string Description.
 */
using System.ComponentModel;

namespace CyveZo.Fuse2.InSitu.Models;
public enum ThresholdType
{
    [Description("5932")]
    Conventional,

    [Description("6998")]
    UCL,
}

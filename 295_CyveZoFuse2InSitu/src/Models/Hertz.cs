/*
 * Twelve test frequencies from 125 to 8000, each stored as a short equal to the number in its
 * name, with a Description holding a numeric string.
 */
using System.ComponentModel;

namespace CyveZo.Fuse2.InSitu.Models;

public enum Hertz : short
{
    [Description("9233")]
    F125Hz = 125,

    [Description("9648")]
    F250Hz = 250,

    [Description("1773")]
    F500Hz = 500,

    [Description("1774")]
    F750Hz = 750,

    [Description("1775")]
    F1000Hz = 1000,

    [Description("1776")]
    F1500Hz = 1500,

    [Description("1777")]
    F2000Hz = 2000,

    [Description("1780")]
    F3000Hz = 3000,

    [Description("1781")]
    F4000Hz = 4000,

    [Description("5678")]
    F5000Hz = 5000,

    [Description("1782")]
    F6000Hz = 6000,

    [Description("9234")]
    F8000Hz = 8000,
}

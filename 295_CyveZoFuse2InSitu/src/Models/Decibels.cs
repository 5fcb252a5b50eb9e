/*
 * Intensity levels in steps of 5 from 5 to 125, each stored as a short equal to the number in its
 * name, so casting a member to short yields the level itself.
 */
using System.ComponentModel;

namespace CyveZo.Fuse2.InSitu.Models;

/// <summary>
/// All 25 multiples of 5 in range are defined, so every value InSituPoint clamps and rounds maps to
/// a named member.
/// </summary>
public enum Decibels : short
{
    [Description("9578")]
    Db5 = 5,

    [Description("9236")]
    Db10 = 10,

    [Description("9237")]
    Db15 = 15,

    [Description("9238")]
    Db20 = 20,

    [Description("9239")]
    Db25 = 25,

    [Description("9240")]
    Db30 = 30,

    [Description("9241")]
    Db35 = 35,

    [Description("9242")]
    Db40 = 40,

    [Description("9243")]
    Db45 = 45,

    [Description("9244")]
    Db50 = 50,

    [Description("9245")]
    Db55 = 55,

    [Description("9246")]
    Db60 = 60,

    [Description("9247")]
    Db65 = 65,

    [Description("9248")]
    Db70 = 70,

    [Description("9249")]
    Db75 = 75,

    [Description("9250")]
    Db80 = 80,

    [Description("9251")]
    Db85 = 85,

    [Description("9252")]
    Db90 = 90,

    [Description("9253")]
    Db95 = 95,

    [Description("9254")]
    Db100 = 100,

    [Description("9255")]
    Db105 = 105,

    [Description("9256")]
    Db110 = 110,

    [Description("9579")]
    Db115 = 115,

    [Description("9580")]
    Db120 = 120,

    [Description("10082")]
    Db125 = 125,
}

/*
 * Holds fixed per-frequency tables for the BAFA fitting rule. One factory, built from the
 * ten-frequency list, turns each ten-value array into a DoubleValues set, so the Nth number of
 * every table belongs to the Nth frequency in that list. Everything is static and is built once,
 * when the class is first used.
 */
using CyveZo.XPlatform.Curves;

namespace CyveZo.XPlatform.FittingRules.Proprietary;

internal static class BAFAFittingRuleConstants
{
    public static readonly short[] BAFAFrequencies = new short[] { 250, 500, 750, 1000, 1500, 2000, 3000, 4000, 6000, 8000 };
    /// <summary>
    /// Same list as the one above without 8000, so it has nine entries.
    /// </summary>
    public static readonly short[] BAFAFrequenciesNormal = new short[] { 250, 500, 750, 1000, 1500, 2000, 3000, 4000, 6000 };

    /// <summary>
    /// Static initializers run in source order, so Creator must stay above every table that calls
    /// it; placed lower, it would still be null when they run. Each table passes exactly ten
    /// values, one for each of the ten frequencies, e.g. 13.2 for 250 and 0.6 for 8000 in the next
    /// table.
    /// </summary>
    public static DoubleValues Creator = DoubleValues.Factory(BAFAFrequencies);
    /// <summary>
    /// These three tables hold identical values.
    /// </summary>
    public static DoubleValues HL6cc2cc = Creator.Create(new double[] { 13.2, 6.75, 4.5, 2.1, 3.75, 5.30, 3.0, 0.6, 0.6, 0.6 });
    public static DoubleValues InsPhThr = Creator.Create(new double[] { 13.2, 6.75, 4.5, 2.1, 3.75, 5.30, 3.0, 0.6, 0.6, 0.6 });
    public static DoubleValues NormThr = Creator.Create(new double[] { 13.2, 6.75, 4.5, 2.1, 3.75, 5.30, 3.0, 0.6, 0.6, 0.6 });

    public static DoubleValues NormLdl = Creator.Create(new double[] { 100.0, 102.0, 101.0, 100.0, 100.0, 100.0, 99.0, 97.0, 97.0, 97.0 });
    public static DoubleValues RangeLdl = Creator.Create(new double[] { 15.0, 15.0, 16.0, 18.0, 18.0, 18.0, 17.0, 16.0, 15.0, 15.0 });
    public static DoubleValues NormLlc = Creator.Create(new double[] { 71.0, 66.0, 64.0, 62.0, 65.0, 68.0, 65.0, 62.0, 62.0, 62.0 });
    public static DoubleValues NormUlc = Creator.Create(new double[] { 96.0, 93.0, 92.5, 92.0, 92.0, 92.0, 89.0, 86.0, 86.0, 86.0 });

    public static DoubleValues CorNal = Creator.Create(new double[] { -17.0, -8.0, -4.0, -0.5, -0.25, -0.75, -1.0, -1.0, -2.0, -2.0 });

    public static DoubleValues Dsp = Creator.Create(new double[] { -3.0, -3.0, -3.0, -6.0, -6.0, -6.0, -14.0, -14.0, -14.0, -14.0 });
    public static DoubleValues Cth = Creator.Create(new double[] { 48.0, 48.0, 48.0, 47.0, 47.0, 47.0, 43.0, 43.0, 43.0, 43.0 });
    public static DoubleValues SoftABGW = Creator.Create(new double[] { 0.1, 0.15, 0.2, 0.25, 0.25, 0.2, 0.15, 0.15, 0.1, 0.1 });
    public static DoubleValues LoudABGW = Creator.Create(new double[] { 0.2, 0.3, 0.33, 0.33, 0.33, 0.3, 0.25, 0.25, 0.15, 0.15 });

    public static DoubleValues Factor85 = Creator.Create(new double[] { 85.0, 80.0, 75.0, 70.0, 70.0, 75.0, 80.0, 90.0, 95.0, 95.0 });

    /// <summary>
    /// new double[10] yields ten zeros, one per frequency.
    /// </summary>
    public static DoubleValues DefaultValues = Creator.Create(new double[10]);

    public static DoubleValues FirstTimeUser50 = Creator.Create(new double[] { -6.0, -6.0, -6.0, -5.0, -5.0, -7.0, -7.0, -8.0, -10.0, -10.0 });
    public static DoubleValues FirstTimeUser70 = Creator.Create(new double[] { -2.0, -2.0, -2.0, -3.0, -3.0, -6.0, -7.0, -8.0, -10.0, -10.0 });
    public static DoubleValues FirstTimeUser90 = Creator.Create(new double[] { -3.0, -3.0, -3.0, -3.0, -3.0, -5.0, -7.0, -8.0, -10.0, -10.0 });

    public static DoubleValues PrevLin50 = Creator.Create(new double[] { -4, -4, -4, -4, -4, -4, -4, -4, -4, -4 });
    /// <summary>
    /// Ten zeros, which sit between PrevLin50 at -4 and PrevLin90 at 3 in every band.
    /// </summary>
    public static DoubleValues PrevLin70 = Creator.Create(new double[10]);
    public static DoubleValues PrevLin90 = Creator.Create(new double[] { 3.0, 3.0, 3.0, 3.0, 3.0, 3.0, 3.0, 3.0, 3.0, 3.0 });
}

/*
 * Holds the fixed nine-entry per-frequency tables used by the DSL rule, all created through one
 * creator keyed on the DSL frequencies.
 */
namespace CyveZo.Fuse.FittingRules
{
  using CyveZo.Fuse.Common;

  /// <summary>
  /// Contains constants for use in the DSL Prescription algorithm.
  /// </summary>
  internal static class DSLParams
  {
    /// <summary>
    /// Static creator to be used by all the par_... instances of DoubleValues
    /// collection. 
    /// </summary>
    public static DoubleValues Creator = DoubleValues.Factory(FittingRuleConstants.DSLFrequencies);

    /// <summary>
    /// Added to thresholds and LDLs for TDH4950, and subtracted when thresholds are scaled for the
    /// wrapper.
    /// </summary>
    public static DoubleValues HL6cc2cc = Creator.Create(new double[]
    {
      13.2, 6.75, 4.5, 2.1, 3.75, 5.3, 3, 0.6, 0.6
    });

    public static DoubleValues InsPhThr = Creator.Create(new double[]
    {
      13.2, 6.75, 4.5, 2.1, 3.75, 5.3, 3, 0.6, 0.6
    });

    /// <summary>
    /// Also serves as the lookup from frequency to table index.
    /// </summary>
    public static DoubleValues NormLDL = Creator.Create(new double[]
    {
      100, 102, 101, 100, 100, 100, 99, 97, 97
    });

    public static DoubleValues RangeLDL = Creator.Create(new double[]
    {
      15, 15, 16, 18, 18, 18, 17, 16, 15
    });
    
    /// <summary>
    /// Subtracted from every computed target.
    /// </summary>
    public static DoubleValues SFtoEarCanal = Creator.Create(new double[]
    {
      1.0, 1.8, 2.9, 2.6, 5.3, 12.0, 15.3, 14.3, 7.3
    });

    public static DoubleValues DSLmodOffsetsNorm = Creator.Create(new double[]
    {
      -4, -2, -1, 0, 0, 0, 0, -1, -1
    });

    /// <summary>
    /// Applied to DB50 targets. The Norm set is applied to DB65/DB70 targets and the Loud set to
    /// DB80/DB90 targets.
    /// </summary>
    public static DoubleValues DSLmodOffsetsSoft = Creator.Create(new double[]
    {
      -9, -5, -4, -3, -3, -3, -4, -5, -5
    });
    
    public static DoubleValues DSLmodOffsetsLoud = Creator.Create(new double[]
    {
      -4, -2, -1, 0, 1, 1, 5, 0, -1
    });
  }
}

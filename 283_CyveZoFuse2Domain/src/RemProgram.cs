/*
 * Tracks real-ear measurement state for one ear: the active target curves, one estimation delta
 * curve per input level, and the instrument gains derived from them. InitializeCurves must run
 * first; it picks Targets by TargetType, seeds zero-valued deltas shaped like the targets, checks
 * the normalized and medium curves, and returns initial gains fitted to the power bands.
 * ResponseToApply then turns a measured response into an offset (target minus response) and stores
 * it as that level's delta. It returns null when any offset or delta reaches the cap, and
 * otherwise applies all deltas to the supplied gains. Changing Mute raises MuteChanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using CyveZo.Fuse2.Domain.Interfaces;
using CyveZo.Fuse3.DomainSupport;
using CyveZo.Fuse3.Exceptions;
using CyveZo.Fuse3.Logging;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.Curves;
using CyveZo.XPlatform.FittingRules.Interfaces;
using CyveZo.XPlatform.Logging.Interfaces;

using System.Collections.ObjectModel;
namespace CyveZo.Fuse2.Domain;

/// <summary>
/// Holds the instrument gain calculation data for a single ear based on the 
/// equipment's response curve and an offset curve.
/// </summary>
public sealed class RemProgram : IDisposable, IRemProgram
{
  /// <summary>
  /// Cap for offset and delta intensities: any point at or above it is clamped to it, and the curve
  /// is reported as limited.
  /// </summary>
  private const int MAX_REM_DELTA = 20;
  private const int _ProgIndexREM = -99;

  /// <summary>
  /// Passed to RemCurveHandler both when normalizing targets and when fitting gains into range.
  /// </summary>
  private readonly PowerBands _PowerBands;
  private DomainCurve _NormalizedTarget;
  /// <summary>
  /// Built from the pure-tone targets in InitializeCurves; _NormalizedTarget is its medium curve.
  /// </summary>
  private CurveCollection _NormalizedTargets;
  private DomainCurve _Target;
  /// <summary>
  /// Created with the object so Clear and Add never see null; it holds at most one curve per input
  /// level because UpdateDelta and ResetEstimationDeltaCurve remove the old curve before adding a
  /// new one.
  /// </summary>
  private CurveCollection _EstimationDeltas = new CurveCollection();
  private CurveCollection _AidedGainTargetCurves;
  private CurveCollection _AidedResponseTargetCurves;
  /// <summary>
  /// Set only when a medium-level response is applied; it keeps its value across later quiet or
  /// loud measurements.
  /// </summary>
  private CurveCollection _EstimatedMediumCurve;
  private bool _Mute;

  /// <summary>
  /// Chosen by InitializeCurves or SetTargetType; every per-level target lookup in this class reads
  /// from here.
  /// </summary>
  public CurveCollection Targets { get; set; }

  public CurveCollection AidedGainTargetCurves {
    get { return _AidedGainTargetCurves; }
    set { _AidedGainTargetCurves = value; }
  }

  public CurveCollection AidedResponseTargetCurves {
    get { return _AidedResponseTargetCurves; }
    set { _AidedResponseTargetCurves = value; }
  }

  /// <summary>
  /// Its minimum is the lowest frequency that gets full offset treatment. GetRemOffsets and the
  /// open-fitting limit check call Min(), so it must hold at least one value first.
  /// </summary>
  public List<int> AppliedFrequencies { get; set; }
  /// <summary>
  /// Open-fitting tolerances; their keys also decide which points the open-fitting limit check
  /// inspects.
  /// </summary>
  public Dictionary<short, MinMaxTolerance> OpenTolerance { get; set; }
  public Dictionary<short, MinMaxTolerance> StandardTolerance { get; set; }
  public IProgram Program { get; set; }

  public CurveCollection EstimatedMediumCurve
  {
    get { return _EstimatedMediumCurve; }
  }

  /// <summary>
  /// Decides which curve collection becomes Targets.
  /// </summary>
  public TargetTypes TargetType { get; set; }

  /// <summary>
  /// Switches the tolerance set, the limit check, and whether low-frequency offsets are zeroed in
  /// GetRemOffsets.
  /// </summary>
  public bool IsOpenFitting { get; set; }
  #region Constructors and Destructors

  /// <summary>
  /// Initializes a new instance of the RemProgram class.
  /// </summary>
  /// <param name="side">EarSide of the instrument</param>
  /// <param name="powerBands">The power bands</param>
  /// <param name="program">The program whose display targets are initialized</param>
  public RemProgram(EarSide side, PowerBands powerBands, Program program)
  {
    EarSide = side;
    _PowerBands = powerBands;
    Program = program;

    // Display targets are prepared at construction, before any target selection reads
    // Program.DisplayTargets.
    Program.InitializeDisplayTargets(false);
  }
  #endregion Constructors and Destructors
  #region Events (1)

  public event EventHandler<MuteEventArgs> MuteChanged;

  #endregion Events

  #region Properties

  public InputLevel TestInputLevel { get; private set; }
  public IList<InputLevel> FittingRuleInputLevels { get; private set; }
  public EarSide EarSide { get; private set; }

  public bool Mute
  {
    get { return _Mute; }
    set
    {
      // The event fires only on a real change, so setting the same value twice raises it once.
      if (_Mute == value) return;
      _Mute = value;
      RaiseMuteChangedEvent(value);
    }
  }

  public DomainCurve DisplayTarget { get; private set; }

  #endregion Properties

  #region Methods

  /// <summary>
  /// Adds the gains (per input level) of the offset curve to the curve.
  /// The offset curve could for instance contain smooth fitted gains for
  /// the callano damage.
  /// </summary>
  /// <param name="curve">curve which is adding gain (usually initial gains)</param>
  /// <param name="offset">offset curve which gain should be added, for instance smooth fitted callano damage curve</param>
  public static void AddOffset(DomainCurve curve, DomainCurve offset)
  {
    // Missing or empty curves leave curve unchanged rather than throwing.
    if (offset == null
      || curve == null
      || offset.CurvePoints == null
      || curve.CurvePoints == null
      || offset.CurvePoints.Count == 0
      || curve.CurvePoints.Count == 0
      )
    {
      return;
    }

    // Declared outside the loop, so each point assigns it before use in one of the branches below.
    double intensity = 0.0;
    int offsetCount = offset.CurvePoints.Count;

    // Compute the new curve
    foreach (var cp in curve.CurvePoints)
    {
      // An exact frequency match wins over interpolation.
      var offsetIntensity = offset.CurvePoints.Where(pt => pt.Frequency == cp.Frequency);

      if (offsetIntensity == null || !offsetIntensity.Any())
      {
        // Outside the offset's range the nearest end value is used (flat extrapolation); this
        // relies on offset points being sorted by ascending frequency.
        if (cp.Frequency <= offset.CurvePoints[0].Frequency)
        {
          intensity = offset.CurvePoints[0].Intensity;
        }
        else if (cp.Frequency >= offset.CurvePoints[offsetCount - 1].Frequency)
        {
          intensity = offset.CurvePoints[offsetCount - 1].Intensity;
        }
        else
        {
          // Linear interpolation between the two offset points that bracket the frequency.
          // Example: offset points (1000, 4) and (2000, 10), curve point at 1500: 4 + 500 * 6 /
          // 1000 = 7.
          for (int i = 0; i < offsetCount - 1; i++)
          {
            int nextIndex = i + 1;
            if (cp.Frequency >= offset.CurvePoints[i].Frequency && cp.Frequency <= offset.CurvePoints[nextIndex].Frequency)
            {
              int diffFromXA = cp.Frequency - offset.CurvePoints[i].Frequency;
              int diffFromXBtoA = offset.CurvePoints[nextIndex].Frequency - offset.CurvePoints[i].Frequency;
              double diffFromYBtoA = offset.CurvePoints[nextIndex].Intensity - offset.CurvePoints[i].Intensity;
              intensity = offset.CurvePoints[i].Intensity + (diffFromXA * diffFromYBtoA / diffFromXBtoA);
              break;
            }
          }
        }
      }
      else
      {
        // Single throws if the offset holds two points at the same frequency.
        intensity = offsetIntensity.Single().Intensity;
      }

      // The input curve is changed in place; nothing is returned.
      cp.Intensity += intensity;
    }
  }
  /// <summary>
  /// Copies the points into a new curve tagged with the given input level. Returns null for a null
  /// curve or if any step throws.
  /// </summary>
  private IDomainCurve CopyDomainCurve(IDomainCurve curve, InputLevel inputLevel)
  {
    if (curve == null)
    {
      return null;
    }

    try
    {
      IDomainCurve curveClone = new DomainCurve(curve.CurveType, inputLevel);

      foreach (var point in curve.CurvePoints)
      {
        curveClone.CurvePoints.Add(new DomainPoint(point.Frequency, point.Intensity));
      }

      return curveClone;
    }
    catch
    {
      return null;
    }
  }
  /// <summary>
  /// Decides if a given response is close enough to the first step
  /// target that we can skip the second step in teh REM process.
  /// </summary>
  public bool IsResponseInRange(DomainCurve response, InputLevel inputLevel)
  {
    // A missing response is logged and thrown, while a missing target below is only logged and
    // reported as out of range.
    if (response == null || response.CurvePoints == null)
    {
      var ex = new DFuseException(
        "RemProgram.IsResponseInRange: Response gains is null or empty",
        ExceptionSeverity.Error
      );

      CyveZoLogger.Instance.LogException(ex);
      throw ex;
    }

    // Subtract works on clones so the caller's response and the stored targets keep their values.
    var responseToCheck = response.Clone() as DomainCurve;
    var step1Target = ((Targets.GetCurveByInputLevel(inputLevel)) as DomainCurve).Clone() as DomainCurve;

    if (step1Target != null && step1Target.CurvePoints != null)
    {
      // What remains is the deviation of the response from the target, checked against the open or
      // standard tolerances according to IsOpenFitting.
      responseToCheck.Subtract(step1Target);
      return RemCurveHandler.EvaluateCurveResult(responseToCheck, IsOpenFitting ? OpenTolerance : StandardTolerance);
    }
    else
    {
      var ex = new DFuseException(
        "RemProgram.IsResponseInRange: Target curve is null or empty.",
        ExceptionSeverity.Error
      );

      CyveZoLogger.Instance.LogException(ex);

      return false;
    }
  }

  /// <summary>
  /// Calculates and returns a Rem Response from a measured response
  /// </summary>
  public CurveCollection ResponseToApply(DomainCurve response, CurveCollection gains, CurveCollection baseGain, InputLevel inputLevel, double minimumGainLimit)
  {
    CyveZoLogger.Instance.Log("Trying to apply offsets to HI for " + inputLevel.ToString(), Category.Info);
    CyveZoLogger.Instance.Log("Response from autorem equipment", Category.Debug);
    LogCurve(response);
    LogCurve("Gains", gains);
    LogCurve("Base gains", baseGain);
    LogCurve("Targets", Targets);
    LogCurve("AidedTargets", AidedGainTargetCurves);
    // The null check comes after the logging; LogCurve skips a null single curve.
    if (response == null || response.CurvePoints == null)
      {
        var ex = new DFuseException(
          "RemProgram.IsResponseInRange: Response gains or targetsCurve is null",
          ExceptionSeverity.Error
        );

      CyveZoLogger.Instance.LogException(ex);
      throw ex;
    }
    // Recorded before the limit checks, so it stays set even when null is returned.
    TestInputLevel = inputLevel;
    // Offset is target minus response, per the log line below. Example: target 30 and response 25
    // at one frequency give an offset of 5.
    var offset = ((Targets.GetCurveByInputLevel(inputLevel)) as DomainCurve).Clone() as DomainCurve;

    offset.Subtract(response);
    offset.CurveType = CurveType.Offset;

    // Clamps offset points in place before the offset is stored as a delta, so a point of 26 is
    // stored as 20.
    bool isOffsetLimited = VerifyREMLimited(offset);

    CyveZoLogger.Instance.Log("Offset = Target - response", Category.Debug);
    LogCurve(offset);

    UpdateDelta(inputLevel, offset);
    // A medium measurement overwrites the quiet and loud deltas with the same offset, relabeled
    // per level by UpdateDelta.
    if (inputLevel == InputLevel.Medium)
    {
      UpdateDelta(InputLevel.Quiet, offset);
      UpdateDelta(InputLevel.Loud, offset);
    }

    // Checks all stored deltas, so a limit left by an earlier measurement on another level also
    // blocks this one.
    bool isDeltaLimited = VerifyREMLimited(_EstimationDeltas);
    CyveZoLogger.Instance.Log("isDeltaLimited=" + isDeltaLimited.ToString(), Category.Debug);
    LogCurve("EstimationDeltas", _EstimationDeltas);

    // When limited, no gains are produced and the caller receives null, but the clamped deltas
    // stay stored.
    if (isOffsetLimited || isDeltaLimited)
    {
      CyveZoLogger.Instance.Log("OffsetLimited=" + isOffsetLimited.ToString() + ", isDeltaLimited=" + isDeltaLimited.ToString(), Category.Info);

      return null;
    }

    CurveCollection adjustedGains;

    // Medium uses the overload without a level; other levels pass theirs.
    if (inputLevel == InputLevel.Medium)
    {
      adjustedGains = RemCurveHandler.ApplyOffsetToGains(gains, GetRemOffsets(), minimumGainLimit);
    }
    else
    {
      adjustedGains = RemCurveHandler.ApplyOffsetToGains(gains, GetRemOffsets(), inputLevel, minimumGainLimit);
    }

    LogCurve("AdjustedGains", adjustedGains);

    // This difference is clamped and logged only on a clone; the adjusted gains themselves are not
    // changed or rejected here.
    var curvesSubtracted= adjustedGains.Clone() as CurveCollection;
    curvesSubtracted.SubtractCollection(baseGain);

    if (VerifyREMLimited(curvesSubtracted))
    {
      CyveZoLogger.Instance.Log("MAX_LIMIT reached between baseCurve and adjustedCurve", Category.Info);
      LogCurve("Adjusted minus Base:", curvesSubtracted);
    }

    if (inputLevel == InputLevel.Medium)
    {
      // The stored estimate and the returned collection are the same object.
      _EstimatedMediumCurve = GenerateInsturmentGains(adjustedGains.Clone() as CurveCollection);
      return _EstimatedMediumCurve;
    }
    else
    {
      return GenerateInsturmentGains(adjustedGains);
    }
  }

  /// <summary>
  /// Gets the offsets as a CurveCollection.
  /// </summary>
  /// <returns>Curve collection containing all REM offsets. (The deltas)</returns>
  public CurveCollection GetRemOffsets()
  {
    // Builds fresh curves from the deltas and does not replace _EstimationDeltas.
    CurveCollection Response = new CurveCollection();

    foreach (var offset in _EstimationDeltas)
    {
      IDomainCurve newOffsetCurve = new DomainCurve(offset.CurveType, offset.SoundInputLevel);
      var cp = new ObservableCollection<IPoint>();
      foreach (var curve in offset.CurvePoints)
      {
        // Points below the lowest applied frequency keep their intensity for standard fittings and
        // become 0 for open fittings. Example: with a minimum of 500, a 250 Hz point of 6 stays 6,
        // or becomes 0 when IsOpenFitting is true. Other points are added as the same point
        // objects held by the deltas.
        if (curve.Frequency < AppliedFrequencies.Min())
        {
          cp.Add(new DomainPoint(curve.Frequency, !IsOpenFitting ? curve.Intensity : 0));
        }
        else
        {
          cp.Add(curve);
        }
      }
      newOffsetCurve.CurvePoints = cp;
      newOffsetCurve.Prepare();
      Response.Add(newOffsetCurve);
    }

    return Response;
  }

  /// <summary>
  /// Resets the estimation delta curve of the input level to a copy of the medium delta curve.
  /// </summary>
  /// <param name="inputLevel">Input level of the delta curve to reset.</param>
  public void ResetEstimationDeltaCurve(InputLevel inputLevel)
  {
    // The medium delta is copied and relabeled to the requested level.
    var curveFromPink = CopyDomainCurve(_EstimationDeltas.GetCurveByInputLevel(InputLevel.Medium), inputLevel);
    var oldCurve = _EstimationDeltas.GetCurveByInputLevel(inputLevel);

    // The replacement happens only when both the copy and the existing curve have points;
    // otherwise the deltas stay as they are.
    if (curveFromPink?.CurvePoints?.Any() == true &&
        oldCurve?.CurvePoints?.Any() == true)
    {
      _EstimationDeltas.Remove(oldCurve);
      _EstimationDeltas.Add(curveFromPink);
    }
  }
  /// <summary>
  /// Clears the estimation deltas curve.
  /// </summary>
  public void ClearEstimationDeltaCurve()
  {
    _EstimationDeltas.Clear();
  }

  /// <summary>
  /// Resets the calculated instrument gains to the initial gains, and clears
  /// current REM deltas.
  /// </summary>
  /// <returns>The new instrument gains.</returns>
  public CurveCollection ResetToInitialGains(bool clearRemOffsets = true)
  {
    // With false, earlier deltas survive and still feed the next ResponseToApply.
    if (clearRemOffsets)
    {
      ClearEstimationDeltaCurve();
    }
    // None marks that no measurement level is active after the reset.
    TestInputLevel = InputLevel.None;
    return GenerateInsturmentGains(null);
  }

  #endregion Methods

  #region IDisposable Members

  /// <summary>
  /// Performs no work.
  /// </summary>
  public void Dispose()
  {
  }

  #endregion

  /// <summary>
  /// Generates the Instrument Response Gains.
  /// </summary>
  /// <returns>CurveCollection</returns>
  private CurveCollection GenerateInsturmentGains(CurveCollection gains)
  {
    // With null the program's initial gains are used without cloning, so the ref call below
    // operates on that collection.
    CurveCollection instrumentResponseGains = gains == null ? Program.InitialGains : gains.Clone() as CurveCollection;

    if (instrumentResponseGains == null)
      return null;

    // Passed by ref, so the handler may replace the collection that is returned.
    RemCurveHandler.MakeGainsWithinCR(ref instrumentResponseGains, _PowerBands);

    return instrumentResponseGains;
  }

  public CurveCollection InitializeCurves(
    CurveCollection pureToneTargets,
    CurveCollection speechTargets)
  {

    // Medium is the level whose target becomes DisplayTarget.
    TestInputLevel = InputLevel.Medium;
    FittingRuleInputLevels = new List<InputLevel>() { InputLevel.Quiet, InputLevel.Medium, InputLevel.Loud };

    // Normal prefers speech targets and falls back to pure-tone targets; REIG uses aided gain
    // targets; any other type uses aided response targets.
    switch (TargetType)
    {
      case TargetTypes.Normal:
        Targets = speechTargets == null ? pureToneTargets : speechTargets;
        break;
      case TargetTypes.REIG:
        Targets = _AidedGainTargetCurves;
        break;
      default:
        Targets = _AidedResponseTargetCurves;
        break;
    }

    // A missing target set returns null before deltas or normalized targets are touched.
    if (Targets == null)
    {
      return null;
    }

    var target1Curve = Targets.GetCurveByInputLevel(TestInputLevel) as DomainCurve;

    if (target1Curve == null)
    {
      var ex = new DFuseException(
        "RemProgram.InitializeCurves: system curve can't be null",
        ExceptionSeverity.Error
      );

      CyveZoLogger.Instance.LogException(ex);
      throw ex;
    }

    DisplayTarget = target1Curve.Clone() as DomainCurve;

    // Requires Targets to hold quiet, medium and loud curves; a missing level fails when its clone
    // is taken.
    InitializeDeltaCurve();

    // Normalized targets always come from the pure-tone targets, whatever the target type.
    _NormalizedTargets = RemCurveHandler.GetNormalizedTargets(pureToneTargets, _PowerBands);
    if (_NormalizedTargets == null)
    {
      var ex = new DFuseException(
        "RemProgram.InitializeCurves: Normalized Targets can not be null.",
        ExceptionSeverity.Error
      );

      CyveZoLogger.Instance.LogException(ex);
      throw ex;
    }

    _NormalizedTarget = _NormalizedTargets.GetCurveByInputLevel(InputLevel.Medium) as DomainCurve;

    if (_NormalizedTarget == null)
    {
      var ex = new DFuseException(
        "RemProgram.InitializeCurves: Normalized Target DomainCurve can not be null.",
        ExceptionSeverity.Error
      );

      CyveZoLogger.Instance.LogException(ex);

      throw ex;
    }

    if (Targets == null)
    {
      var ex = new DFuseException(
        "RemProgram.InitializeCurves: Targets can not be null.",
        ExceptionSeverity.Error
      );

      CyveZoLogger.Instance.LogException(ex);
      throw ex;
    }

    // The medium target is taken and checked separately from the test-level curve above.
    _Target = Targets.GetCurveByInputLevel(InputLevel.Medium) as DomainCurve;

    if (_Target == null)
    {
      var ex = new DFuseException(
        "RemProgram.InitializeCurves: Normalized Target DomainCurve can not be null.",
        ExceptionSeverity.Error
      );

      CyveZoLogger.Instance.LogException(ex);

      throw ex;
    }

    // Calculate the instrument gains
    CurveCollection instrumentGains = GenerateInsturmentGains(null);

    return instrumentGains;
  }

  /// <summary>
  /// Unlike InitializeCurves, Normal uses the program's display targets here, and deltas and
  /// DisplayTarget are not rebuilt.
  /// </summary>
  public void SetTargetType(TargetTypes targetType)
  {
    this.TargetType = targetType;

    if (TargetType == TargetTypes.REIG)
    {
      Targets = AidedGainTargetCurves;
    }
    if (TargetType == TargetTypes.REAG)
    {
      Targets = AidedResponseTargetCurves;
    }
    if (TargetType == TargetTypes.Normal)
    {
      Targets = Program.DisplayTargets;
    }
  }


  /// <summary>
  /// Initializes the delta curve collection.
  /// </summary>
  private void InitializeDeltaCurve()
  {
    // Initialize the adaptive delta curves to 0.0
    _EstimationDeltas.Clear();
    // Ensures one delta per level exists before the first measurement.
    InitializeDeltaCurve(InputLevel.Quiet);
    InitializeDeltaCurve(InputLevel.Medium);
    InitializeDeltaCurve(InputLevel.Loud);
  }

  /// <summary>
  /// Initializes the curves with the same shape as the target curves, but at
  /// zero intensity.
  /// </summary>
  /// <param name="inputLevel">Input level of the delta curve to initialize per.</param>
  private void InitializeDeltaCurve(InputLevel inputLevel)
  {
    // Initialize the adaptive delta curves to 0.0
    var deviation = (((Targets.GetCurveByInputLevel(inputLevel)) as DomainCurve).Clone() as DomainCurve);
    // Each delta keeps the target's frequencies but starts at 0, so later subtraction lines up
    // point by point.
    foreach (IPoint curve in deviation.CurvePoints)
    {
      curve.Intensity = 0.0;
    }
    _EstimationDeltas.Add(deviation);
  }

  private void UpdateDelta(InputLevel inputLevel, DomainCurve offset)
  {
    // A null offset leaves the deltas unchanged.
    if (offset?.Clone() is IDomainCurve adaptiveCurve)
    {
      _EstimationDeltas.Remove(_EstimationDeltas
        .Where(ed => ed.SoundInputLevel == inputLevel)
        .FirstOrDefault());

      // The clone is relabeled so a medium offset can be stored under quiet or loud.
      adaptiveCurve.SoundInputLevel = inputLevel;
      _EstimationDeltas.Add(adaptiveCurve);
    }

    return;
  }

  private bool VerifyREMLimited(CurveCollection curveCollection)
  {
    bool limit = false;
    if (curveCollection != null)
    {
      // Short-circuit: once one level is limited, later levels are neither checked nor clamped.
      limit =
      VerifyREMLimited(curveCollection.GetCurveByInputLevel(InputLevel.Quiet) as DomainCurve) ||
      VerifyREMLimited(curveCollection.GetCurveByInputLevel(InputLevel.Medium) as DomainCurve) ||
      VerifyREMLimited(curveCollection.GetCurveByInputLevel(InputLevel.Loud) as DomainCurve);
    }

    return limit;
  }

  private bool VerifyREMLimited(DomainCurve offset)
  {
    // An empty curve counts as not limited.
    if (offset?.CurvePoints == null || offset.CurvePoints.Count == 0)
    {
      return false;
    }
    if (IsOpenFitting)
    {
      return VerifyOpenREMLimited(offset);
    }

    bool limit = false;

    if (offset != null)
    {
      foreach (var cp in offset?.CurvePoints) {
        // The offset will do max to 20
        if (cp.Intensity >= MAX_REM_DELTA)
        {
          cp.Intensity = MAX_REM_DELTA;
          limit = true;
          CyveZoLogger.Instance.Log("IsLimited. InputLevel=" + offset.SoundInputLevel.ToString() + " {" +cp.Intensity.ToString() + ", " + cp.Frequency.ToString() + "} ", Category.Debug);
        }

      }
    }

    return limit;
  }

  private bool VerifyOpenREMLimited(DomainCurve offset)
  {
    bool limit = false;
    // Only points at or above the lowest applied frequency that have an open tolerance entry are
    // checked.
    var convancedCurves = offset?
    .CurvePoints?
    .Where(cp => cp.Frequency >= AppliedFrequencies.Min()
    && OpenTolerance.ContainsKey(cp.Frequency)
    );

    if (convancedCurves != null && convancedCurves.Count() > 0)
    {
      // Clamping changes the curve's own points, because the filter yields the original point
      // objects.
      foreach (var cp in convancedCurves)
      {
        // The offset will do max to 20
        if (cp.Intensity >= MAX_REM_DELTA)
        {
          cp.Intensity = MAX_REM_DELTA;
          limit = true;
          CyveZoLogger.Instance.Log("IsLimited = " + limit + ". InputLevel=" + offset?.SoundInputLevel + ". " + cp?.Intensity +"," + cp?.Frequency, Category.Debug);
        }
      }
    }
    else
    {
      // With no qualifying points the curve is treated as limited, which makes ResponseToApply
      // return null.
      limit = true;
    }

    return limit;
  }

  private void LogCurve(string description, CurveCollection curve)
  {
    CyveZoLogger.Instance.Log(description, Category.Debug);
    // Each curve is logged on its own line through the single-curve overload.
    foreach (DomainCurve c in curve)
    {
      LogCurve(c);
    }
  }

  private void LogCurve(DomainCurve curve)
  {
    if (curve != null)
    {
      string s = curve.SoundInputLevel.ToString() + " ";
      foreach (var p in curve.CurvePoints)
      {
        // Each point is written as {frequency intensity}.
        s += "{" + p.Frequency.ToString() + " " + p.Intensity.ToString() + "}; ";
      }
      CyveZoLogger.Instance.Log(s, Category.Debug);
    }
  }

  /// <summary>
  /// Raises the mute changed event.
  /// </summary>
  /// <param name="isMuted">set to true if mute is enabled, otherwise false.</param>
  private void RaiseMuteChangedEvent(bool isMuted)
  {
    var muteEventArgs = new MuteEventArgs(isMuted);

    // Nothing is raised when no handler is attached.
    if (MuteChanged != null) MuteChanged(this, muteEventArgs);
  }
}

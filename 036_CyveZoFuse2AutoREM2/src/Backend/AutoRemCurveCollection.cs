/*
 * Stores the curves of one real-ear measurement session: a tube calibration curve, an unaided gain
 * curve, a predicted unaided gain curve, and four sets of curves keyed by input level for
 * insertion gain, aided gain, aided response and target. Every getter and setter goes through
 * Clone, so callers never hold the stored instance and later edits on either side do not leak
 * across. DoesCurveExist decides what counts as present, and GetAllCurves relies on it to gather
 * every non-empty curve. The two ClearCurves overloads empty whole groups or one input level.
 */
using System.Collections.Generic;
using System.Linq;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.Curves;
using CyveZo.XPlatform.FittingRules.Interfaces;

namespace CyveZo.Fuse2.AutoREM2.Backend;

public class AutoRemCurveCollection
{
    #region Fields

    /// <summary>
    /// The constructor starts the tube calibration and unaided gain curves as empty curves, but
    /// this one as null until a curve is set.
    /// </summary>
    private DomainCurve _TubeCalibrationCurve;
    private DomainCurve _UnaidedGainCurve;
    private DomainCurve _PredictedUnaidedGainCurve;

    /// <summary>
    /// One curve per input level; a null curve passed to a setter removes the key rather than
    /// storing null.
    /// </summary>
    private Dictionary<InputLevel, DomainCurve> _InsertionGainCurves;
    private Dictionary<InputLevel, DomainCurve> _AidedGainCurves;
    private Dictionary<InputLevel, DomainCurve> _AidedResponseCurves;
    private Dictionary<InputLevel, DomainCurve> _TargetCurves;

    #endregion

    #region Properties

    public DomainCurve TubeCalibrationCurve
    {
        // Returns a clone, so changing the result does not change the stored curve; this holds for
        // the other two properties as well.
        get => _TubeCalibrationCurve?.Clone() as DomainCurve;
        set => _TubeCalibrationCurve = value?.Clone() as DomainCurve;
    }

    public DomainCurve UnaidedGainCurve
    {
        get => _UnaidedGainCurve?.Clone() as DomainCurve;
        set => _UnaidedGainCurve = value?.Clone() as DomainCurve;
    }

    public DomainCurve PredictedUnaidedGainCurve
    {
        get => _PredictedUnaidedGainCurve?.Clone() as DomainCurve;
        set => _PredictedUnaidedGainCurve = value?.Clone() as DomainCurve;
    }

    #endregion

    #region Constructors

    public AutoRemCurveCollection()
    {
        _TubeCalibrationCurve = new();
        _UnaidedGainCurve = new();
        _InsertionGainCurves = new();
        _AidedGainCurves = new();
        _AidedResponseCurves = new();
        // Only the target set is pre-seeded, with one empty curve for each of Loud, Medium and
        // Soft, so GetTargetCurve returns an empty curve instead of null for those levels until
        // they are cleared.
        _TargetCurves = new()
        {
            { InputLevel.Loud, new() },
            { InputLevel.Medium, new() },
            { InputLevel.Soft, new() }
        };
    }

    #endregion

    #region Methods

    /// <summary>
    /// Builds a fresh list of clones in a fixed order: tube calibration, unaided gain, insertion
    /// gain, aided gain, aided response, then target. The predicted unaided gain curve is not
    /// included.
    /// </summary>
    public List<DomainCurve> GetAllCurves()
    {
        List<DomainCurve> curves = new();

        if (DoesCurveExist(AutoRemCurveType.TubeCalibration)) { curves.Add(TubeCalibrationCurve.Clone() as DomainCurve); }
        if (DoesCurveExist(AutoRemCurveType.UnaidedGain)) { curves.Add(UnaidedGainCurve.Clone() as DomainCurve); }
        // A keyed group is only added when DoesCurveExist finds a Medium curve in it. For example,
        // a Soft insertion gain curve with points is left out if no Medium insertion gain curve
        // has points.
        if (DoesCurveExist(AutoRemCurveType.InsertionGain)) { foreach (var curve in _InsertionGainCurves) if (curve.Value?.CurvePoints.Count > 0) curves.Add(curve.Value.Clone() as DomainCurve); }
        if (DoesCurveExist(AutoRemCurveType.AidedGain)) { foreach (var curve in _AidedGainCurves) if (curve.Value?.CurvePoints.Count > 0) curves.Add(curve.Value.Clone() as DomainCurve); }
        if (DoesCurveExist(AutoRemCurveType.AidedResponse)) { foreach (var curve in _AidedResponseCurves) if (curve.Value?.CurvePoints.Count > 0) curves.Add(curve.Value.Clone() as DomainCurve); }
        if (DoesCurveExist(AutoRemCurveType.Target)) { foreach (var curve in _TargetCurves) if (curve.Value?.CurvePoints.Count > 0) curves.Add(curve.Value.Clone() as DomainCurve); }

        return curves;
    }

    /// <summary>
    /// REIG reads insertion gain, REAG reads aided gain and Normal reads aided response; any other
    /// target type or an absent level returns null.
    /// </summary>
    public DomainCurve GetMeasurementCurve(InputLevel level, TargetTypes targetType)
    {
        DomainCurve curve = null;

        if (targetType == TargetTypes.REIG)
        {
            _InsertionGainCurves?.TryGetValue(level, out curve);
        }

        if (targetType == TargetTypes.REAG)
        {
            _AidedGainCurves?.TryGetValue(level, out curve);
        }

        if (targetType == TargetTypes.Normal)
        {
            _AidedResponseCurves?.TryGetValue(level, out curve);
        }

        return curve?.Clone() as DomainCurve;
    }

    public void SetMeasurementCurve(InputLevel inputLevel, DomainCurve curve, TargetTypes targetType)
    {
        // InputLevel.None is never stored, so a measurement curve always has a real level as its
        // key.
        if (inputLevel == InputLevel.None) { return; }

        if (targetType == TargetTypes.REIG)
        {
            if (_InsertionGainCurves != null)
            {
                // Stores a clone; a null curve deletes the entry for that level instead.
                if (curve != null)
                {
                    _InsertionGainCurves[inputLevel] = curve.Clone() as DomainCurve;
                }
                else if (_InsertionGainCurves.ContainsKey(inputLevel))
                {
                    _InsertionGainCurves.Remove(inputLevel);
                }
            }

        }
        if (targetType == TargetTypes.REAG)
        {
            if (_AidedGainCurves != null)
            {
                if (curve != null)
                {
                    _AidedGainCurves[inputLevel] = curve.Clone() as DomainCurve;
                }
                else if (_AidedGainCurves.ContainsKey(inputLevel))
                {
                    _AidedGainCurves.Remove(inputLevel);
                }
            }

        }
        if (targetType == TargetTypes.Normal)
        {
            if (_AidedResponseCurves != null)
            {
                if (curve != null)
                {
                    _AidedResponseCurves[inputLevel] = curve.Clone() as DomainCurve;
                }
                else if (_AidedResponseCurves.ContainsKey(inputLevel))
                {
                    _AidedResponseCurves.Remove(inputLevel);
                }
            }
        }
    }

    public DomainCurve GetTargetCurve(InputLevel level)
    {
        DomainCurve curve = null;
        _TargetCurves?.TryGetValue(level, out curve);
        return curve?.Clone() as DomainCurve;
    }

    /// <summary>
    /// Unlike SetMeasurementCurve this does not reject InputLevel.None, so a None key can be added
    /// here.
    /// </summary>
    public void SetTargetCurve(InputLevel inputLevel, DomainCurve curve)
    {
        if (_TargetCurves != null)
        {
            if (curve != null)
            {
                _TargetCurves[inputLevel] = curve.Clone() as DomainCurve;
            }
            else if (_TargetCurves.ContainsKey(inputLevel))
            {
                _TargetCurves.Remove(inputLevel);
            }
        }
    }

    /// <summary>
    /// Has the same effect as the PredictedUnaidedGainCurve setter: a clone for a curve, null
    /// otherwise.
    /// </summary>
    public void SetPredictedUnaidedGainCurve(DomainCurve curve)
    {
        if (curve != null)
        {
            _PredictedUnaidedGainCurve = curve.Clone() as DomainCurve;
        }
        else
        {
            _PredictedUnaidedGainCurve = null;
        }
    }

    /// <summary>
    /// Single curves become null rather than empty, and keyed groups are emptied completely.
    /// Clearing Target also removes the seeded Soft, Medium and Loud entries. The predicted unaided
    /// gain curve cannot be cleared here, and a null array does nothing.
    /// </summary>
    public void ClearCurves(params AutoRemCurveType[] curveTypes)
    {
        if (curveTypes != null)
        {
            foreach (var type in curveTypes)
            {
                switch (type)
                {
                    case AutoRemCurveType.TubeCalibration:
                        _TubeCalibrationCurve = null; break;
                    case AutoRemCurveType.UnaidedGain:
                        _UnaidedGainCurve = null;
                        break;
                    case AutoRemCurveType.InsertionGain:
                        _InsertionGainCurves?.Clear();
                        break;
                    case AutoRemCurveType.AidedGain:
                        _AidedGainCurves?.Clear();
                        break;
                    case AutoRemCurveType.AidedResponse:
                        _AidedResponseCurves?.Clear();
                        break;
                    case AutoRemCurveType.Target:
                        _TargetCurves?.Clear();
                        break;
                }
            }
        }
    }

    /// <summary>
    /// Only the keyed groups respond; TubeCalibration and UnaidedGain are ignored. Removing a level
    /// that is absent does nothing.
    /// </summary>
    public void ClearCurves(InputLevel inputLevel, params AutoRemCurveType[] curveTypes)
    {
        if (curveTypes != null)
        {
            foreach (var type in curveTypes)
            {
                switch (type)
                {
                    case AutoRemCurveType.InsertionGain:
                        _InsertionGainCurves?.Remove(inputLevel);
                        break;
                    case AutoRemCurveType.AidedGain:
                        _AidedGainCurves?.Remove(inputLevel);
                        break;
                    case AutoRemCurveType.AidedResponse:
                        _AidedResponseCurves?.Remove(inputLevel);
                        break;
                    case AutoRemCurveType.Target:
                        _TargetCurves?.Remove(inputLevel);
                        break;
                }
            }
        }
    }

    /// <summary>
    /// A curve counts as present only if it is non-null with at least one point.
    /// </summary>
    public bool DoesCurveExist (AutoRemCurveType curveType)
    {
        bool exist = false;

        switch (curveType)
        {
            case AutoRemCurveType.TubeCalibration:
                exist = _TubeCalibrationCurve?.CurvePoints != null && _TubeCalibrationCurve.CurvePoints.Count > 0;
                break;

            case AutoRemCurveType.UnaidedGain:
                exist = _UnaidedGainCurve?.CurvePoints != null && _UnaidedGainCurve.CurvePoints.Count > 0;
                break;

            case AutoRemCurveType.InsertionGain:
                // For the three measurement groups the curve's own SoundInputLevel must also be
                // Medium. The dictionary key is not checked, so a curve stored under Soft but
                // tagged Medium counts.
                exist = _InsertionGainCurves?.Values != null && _InsertionGainCurves.Values.Any(x => x?.CurvePoints != null && x.CurvePoints.Count > 0 && x.SoundInputLevel == InputLevel.Medium);
                break;

            case AutoRemCurveType.AidedGain:
                exist = _AidedGainCurves?.Values != null && _AidedGainCurves.Values.Any(x => x?.CurvePoints != null && x.CurvePoints.Count > 0 && x.SoundInputLevel == InputLevel.Medium);
                break;

            case AutoRemCurveType.AidedResponse:
                exist = _AidedResponseCurves?.Values != null && _AidedResponseCurves.Values.Any(x => x?.CurvePoints != null && x.CurvePoints.Count > 0 && x.SoundInputLevel == InputLevel.Medium);
                break;

            case AutoRemCurveType.Target:
                // Target has no level condition: any target curve with points is enough.
                exist = _TargetCurves?.Values != null && _TargetCurves.Values.Any(x => x?.CurvePoints != null && x.CurvePoints.Count > 0);
                break;
        }

        return exist;
    }

    #endregion
}

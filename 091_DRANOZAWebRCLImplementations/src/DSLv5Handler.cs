/*
 * Maps the pediatric nHL-to-eHL correction curve to and from DSLv5Correction entries, one per
 * DSLv5 frequency of the fitting rule handler. Reads start from the stored preference curve, or
 * from the handler's default curve when none is stored. SaveCorrectionPoints writes the entries
 * back as preference points and persists the pediatric preferences.
 */
using DRANOZA.Fitting.Preferences;
using DRANOZA.Web.Interfaces;
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.Ratatosk;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace DRANOZA.Web.RCLImplementations;

public class DSLv5Handler : IDSLv5Handler
{
    private readonly IFittingAPIFittingRuleHandler _FittingRuleHandler;
    private readonly IPreferenceService _PreferenceService;
    
    public DSLv5Handler(IFittingAPIFittingRuleHandler fittingAPIFittingRuleHandler, IPreferenceService preferenceService)
    {
        _FittingRuleHandler = fittingAPIFittingRuleHandler;
        _PreferenceService = preferenceService;
    }

    public ValueTask<IEnumerable<DSLv5Correction>> GetCorrectionPoints()
    {
        // Falls back to the default curve when the preference service, the pediatric preferences
        // or the stored curve is null.
        var curve = _PreferenceService?.PediatricsPreferences?.NHLToEHLCurve?.ConvertToDomainCurve() ?? _FittingRuleHandler.DefaultCurvenHLToeHL;
        return GetCorrectionPointsDomainCurve(curve);
    }
    public ValueTask<IEnumerable<DSLv5Correction>> GetDefaultCorrectionPoints()
    {
        return GetCorrectionPointsDomainCurve(_FittingRuleHandler.DefaultCurvenHLToeHL);
    }

    public ValueTask SaveCorrectionPoints(IEnumerable<DSLv5Correction> corrections)
    {
        var curve = new PreferenceCurve()
        {
            CurvePoints = new List<IPreferencePoint>()
        };
        // Frequency and value are both cast to short, so Intensity holds whole numbers only. For
        // example, a correction of 5 at 1000 becomes the point (1000, 5.0).
        foreach (var correction in corrections)
        {
            curve.CurvePoints.Add(new PreferencePoint()
            {
                Frequency = (short) correction.Frequency,
                Intensity = (double) (short) correction.Value
            });
        }

        _PreferenceService.PediatricsPreferences.NHLToEHLCurve = curve;
        _PreferenceService.SavePediatricPreferences().Await();

        return ValueTask.CompletedTask;
    }

    private ValueTask<IEnumerable<DSLv5Correction>> GetCorrectionPointsDomainCurve(CyveZo.XPlatform.Curves.IDomainCurve curve)
    {
        var corrections = new List<DSLv5Correction>();

        var freqs = _FittingRuleHandler.GetDSLv5Frequencies();
        // Every DSLv5 frequency starts at 0, so a frequency without a matching curve point reports
        // no correction.
        for (var i = 0; i < freqs.Length; i++)
        {
            corrections.Add(new DSLv5Correction(freqs[i], 0));
        }

        if (curve != null && !curve.CurvePoints.IsNullOrEmpty())
        {
            foreach (var point in curve?.CurvePoints)
            {
                // Curve points at frequencies outside the DSLv5 list are ignored, and a later
                // point at the same frequency overwrites an earlier one. Intensity is truncated
                // toward zero, so 4.7 becomes 4.
                var correction = corrections.FirstOrDefault(c => c.Frequency == point.Frequency);
                if (correction != null)
                {
                    correction.Value = (int) point.Intensity;
                }
            }
        }

        return ValueTask.FromResult(corrections.AsEnumerable());
    }
}

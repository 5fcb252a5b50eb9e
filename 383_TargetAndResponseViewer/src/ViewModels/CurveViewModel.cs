/*
 * Turns one DomainCurve into a grid row: a level label plus values at ten fixed frequencies from
 * 250 to 8000. GetCurvesInformation does the reverse for copying, turning a list of rows back into
 * tab-separated text from their original curves. A null curve leaves every column at its default
 * value.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;

using Prism.Mvvm;

using CyveZo.Fuse2.UICommon;
using CyveZo.XPlatform.Curves;

using TargetAndResponseViewer.Support;

namespace TargetAndResponseViewer.ViewModels;

public class CurveViewModel : BaseViewModel
{
    #region private fields

    private string _PowerLevel;
    private double _F250;
    private double _F500;
    private double _F750;
    private double _F1K;
    private double _F1_5K;
    private double _F2K;
    private double _F3K;
    private double _F4K;
    private double _F6K;
    private double _F8K;
    #endregion

    #region properties

    public string PowerLevel
    {
        get { return _PowerLevel; }
        set { SetProperty(ref _PowerLevel, value); }
    }

    /// <summary>
    /// The source curve is kept because the copy text is built from it, not from the rounded-off
    /// grid columns.
    /// </summary>
    public DomainCurve Curve { get; private set; }
    public double F250
    {
        get { return _F250; }
        set { SetProperty(ref _F250, value); }
    }

    public double F500
    {
        get { return _F500; }
        set { SetProperty(ref _F500, value); }
    }

    public double F750
    {
        get { return _F750; }
        set { SetProperty(ref _F750, value); }
    }

    public double F1K
    {
        get { return _F1K; }
        set { SetProperty(ref _F1K, value); }
    }

    public double F1_5K
    {
        get { return _F1_5K; }
        set { SetProperty(ref _F1_5K, value); }
    }

    public double F2K
    {
        get { return _F2K; }
        set { SetProperty(ref _F2K, value); }
    }

    public double F3K
    {
        get { return _F3K; }
        set { SetProperty(ref _F3K, value); }
    }

    public double F4K
    {
        get { return _F4K; }
        set { SetProperty(ref _F4K, value); }
    }

    public double F6K
    {
        get { return _F6K; }
        set { SetProperty(ref _F6K, value); }
    }

    public double F8K
    {
        get { return _F8K; }
        set { SetProperty(ref _F8K, value); }
    }
    #endregion

    public CurveViewModel(DomainCurve curve)
    {  
        // With a null curve, Curve and PowerLevel stay null and every frequency column stays 0.
        if (curve != null)
        {
            this.Curve = curve;
            this.PowerLevel = curve.SoundInputLevel.ToString();
            this.F250 = GetCurveValue(curve, 250);
            this.F500 = GetCurveValue(curve, 500);
            this.F750 = GetCurveValue(curve, 750);
            this.F1K = GetCurveValue(curve, 1000);
            this.F1_5K = GetCurveValue(curve, 1500);
            this.F2K = GetCurveValue(curve, 2000);
            this.F3K = GetCurveValue(curve, 3000);
            this.F4K = GetCurveValue(curve, 4000);
            this.F6K = GetCurveValue(curve, 6000);
            this.F8K = GetCurveValue(curve, 8000);
        }
    }

    /// <summary>
    /// Builds one line per row: the level, a tab, then the curve's own ToString after it is trimmed
    /// by TrimToDefaultFrequencies. A null list returns "".
    /// </summary>
    internal static string GetCurvesInformation(IList<CurveViewModel> curveViewModels)
    {
        StringBuilder curveInformation = new StringBuilder();
        if (curveViewModels != null)
        {
            foreach (CurveViewModel curveViewModel in curveViewModels)
            {
                // The ?. passes null for a null row instead of throwing here.
                DomainCurve curve = CurveHelper.TrimToDefaultFrequencies(curveViewModel?.Curve);
                // If the trimmed curve is null, both appends add nothing, so that row's line is
                // just a tab and a newline.
                curveInformation.Append(curve?.SoundInputLevel);
                curveInformation.Append("\t");
                curveInformation.AppendLine(curve?.ToString());
            }
        }
        return curveInformation.ToString();
    }

    /// <summary>
    /// All ten requested frequencies (the largest is 8000) fit in a short.
    /// </summary>
    private double GetCurveValue(DomainCurve curve, short frequency)
    {
        double value = 0;

        // The point is looked up first so that the indexer is used only for a frequency the curve
        // has. For example, a curve with points only at 500 and 1000 fills F500 and F1K and leaves
        // the other eight at 0, which looks the same as a measured 0.
        if (curve.CurvePoints.FirstOrDefault(p => p.Frequency == frequency) != null)
        {
            value = curve[frequency];
        }

        return value;
    }
}

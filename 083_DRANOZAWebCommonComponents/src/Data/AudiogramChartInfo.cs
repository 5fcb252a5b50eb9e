/*
 * Holds the settings for drawing an audiogram chart: the audiograms to plot, the ear side,
 * editability, sizing, margins, axis labels and ids of related checkboxes. Margin is a value type
 * that is built fluently: start from Margin.With (all sides zero) or Margin.Default (20 on every
 * side), then chain the Top, Right, Bottom and Left extensions, each of which returns a changed
 * copy.
 */
using CyveZo.XPlatform.Common;

namespace DRANOZA.Web.CommonComponents.Data;

public struct Margin
{
    /// <summary>
    /// Every side is 0 here, so Margin.With.Left(10) yields only a 10 left margin.
    /// </summary>
    public static Margin With => new Margin();

    public static Margin Default => new Margin()
    {
        Top = 20,
        Bottom = 20,
        Left = 20,
        Right = 20
    };

    public int Top { get; set; }
    public int Right { get; set; }
    public int Bottom { get; set; }
    public int Left { get; set; }
}

public static class MarginExtension
{
    public static Margin Top(this Margin margin, int top) 
    {
        // Margin is a struct, so res is a copy and the caller's value stays unchanged. Only the
        // result of the call carries the new side.
        var res = margin;
        res.Top = top;
        return res;
    }
    public static Margin Right(this Margin margin, int right) 
    {
        var res = margin;
        res.Right = right;
        return res;
    }
    public static Margin Bottom(this Margin margin, int bottom) 
    {
        var res = margin;
        res.Bottom = bottom;
        return res;
    }
    public static Margin Left(this Margin margin, int left) 
    {
        var res = margin;
        res.Left = left;
        return res;
    }
}

public class AudiogramChartInfo
{
    /// <summary>
    /// Starts empty rather than null, so callers can add or enumerate it without a null check.
    /// </summary>
    public List<AudiogramData> Audiograms { get; set; } = new List<AudiogramData>();

    public const string FrequencyLabelId = "2836";

    public const string HearingLevelLabelId = "9893";

    public string ElementId { get; set; } = string.Empty;

    public EarSide Side { get; set; }

    public bool IsEditable { get; set; }

    public bool EnsureSquare { get; set; } = true;

    public Margin Margin { get; set; } = Margin.Default;

    public int? ExplicitWidth { get; set; }

    public int? ExplicitHeight { get; set; }

    public string XLabel { get; set; } = "Frequency (Hz)";

    public string YLabel { get; set; } = "Hearing Level (dB HL)";

    public string? Alignment { get; set; }

    public string? MaskedCheckBoxId { get; set; }

    public string? NoResponseCheckBoxId { get; set; }

    public object? DotNetObjectReference { get; set; }
}

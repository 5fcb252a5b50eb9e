/*
 * JavaScript function names kept as plain string constants and grouped by feature region. Because
 * they are strings, a rename on the script side is not caught at compile time, so each value must
 * be kept in step by hand.
 */
namespace DRANOZA.Web.CommonComponents;

public static class JsFunction
{
    #region Audiogram Chart

    public const string MakeAudiogramChart = "makeAudiogramChart";
    public const string SetCurveType = "setCurveType";
    public const string AddPointToChart = "addPointToChart";
    public const string AddAudiogramToChart = "addAudiogramToChart";
    public const string ClearChart = "clearChart";
    public const string SetFittingRanges = "setFittingRanges";
    public const string DisposeAudiogram = "disposeAudiogram";

    #endregion

    #region Modal

    public const string ShowModal = "showModal";
    public const string HideModal = "hideModal";
    /// <summary>
    /// Dispose carries a generic name, unlike the feature-prefixed DisposeAudiogram and
    /// DisposeTooltip.
    /// </summary>
    public const string Dispose = "dispose";
    #endregion

    #region Tooltip

    public const string InitializeTooltip = "initializeTooltip";
    public const string DisposeTooltip = "disposeTooltip";

    #endregion

    #region Opentok

    public const string GetOpenTokDevices = "getOpenTokDevices";
    #endregion

    #region Media Query 

    /// <summary>
    /// HasTooltip sits in the Media Query region, not the Tooltip region.
    /// </summary>
    public const string HasTooltip = "hasTooltip";

    #endregion
}

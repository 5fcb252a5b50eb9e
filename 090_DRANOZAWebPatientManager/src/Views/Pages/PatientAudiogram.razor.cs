/*
 * Backs an audiogram editing page that has one chart and one grid per ear, and keeps
 * Context.Audiograms, the grid cells and the JavaScript charts in step. Initialization loads the
 * patient's latest audiograms, or creates empty left and right ones, builds the grid cells from
 * them and publishes a GetAudiograms delegate on the shared context. After the first render a
 * script module is imported and each chart is created with a .NET reference, which lets the script
 * call CanPlotAudiogram and ChartUpdated. Grid edits pass through UpdateAudiogramPoint to the
 * chart, and chart edits pass through the same method back to the grid cells.
 */
namespace DRANOZA.Web.PatientManager.Views.Pages;

using DRANOZA.Web.Automation;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;
using DRANOZA.Web.Localization.Resources;
using CyveZo.XPlatform.Common;
using DRANOZA.Web.CommonComponents;
using CyveZo.XPlatform.Curves;
using DRANOZA.Patients.StandAlone;
using DRANOZA.Web.PatientManager.Models;
using Components;
using DRANOZA.Web.CommonComponents.Data;
using DRANOZA.Web.PatientManager.Views.Layouts;

[Route("/patients/audiogram")]
[Route("/patients/{PatientId}/audiogram")]
[Layout(typeof(PatientDetailsLayout))]
public partial class PatientAudiogram : ComponentBase, IAsyncDisposable
{
    /// <summary>
    /// Null on the route without an id, in which case Context.RequestedPatientId is used instead.
    /// </summary>
    [Parameter]
    public string PatientId { get; set; }
    
    /// <summary>
    /// Cascaded from an ancestor and shared with it; holds the audiograms, the modified flag and
    /// the GetAudiograms delegate.
    /// </summary>
    [CascadingParameter]
    public PatientContext Context { get; set; }

    [Inject]
    public IJSRuntime JSRuntime { get; set; }

    [Inject]
    public IPatientManager PatientManager { get; set; }

    [Inject]
    public IStringLocalizer<FittingLanguage> Lang { get; set; }

    /// <summary>
    /// These three values are kept in step by CurveTypeChanged, and their initial values match
    /// AirConduction.
    /// </summary>
    private string _CurrentCurveTypeIconSubText = "ac";

    private AudiogramCurveType _CurrentCurveType = AudiogramCurveType.AirConduction;

    private string _CurrentCurveTypeText = "AC";

    /// <summary>
    /// OnAfterRenderAsync builds the same IDs from each audiogram's side, so later script calls
    /// address the charts it created.
    /// </summary>
    private string _LeftChartId = A.Id(Element.Chart, "audiogram", EarSide.Left);

    private string _RightChartId = A.Id(Element.Chart, "audiogram", EarSide.Right); 

    /// <summary>
    /// Rebuilt from Context.Audiograms by InitializeCurveCells and searched by ChartUpdated.
    /// </summary>
    private IEnumerable<CurveCell> _LeftCurveCells;

    private IEnumerable<CurveCell> _RightCurveCells;

    /// <summary>
    /// Assigned only on first render, so every handler that calls the script relies on that render
    /// having completed.
    /// </summary>
    private IJSObjectReference _ComponentsJs;

    /// <summary>
    /// Passed to each chart so the script can invoke the JSInvokable methods, and released in
    /// DisposeAsync.
    /// </summary>
    private DotNetObjectReference<PatientAudiogram> _DotNetObjectReference;

    private AudiogramGrid _LeftGrid;

    private AudiogramGrid _RightGrid;

    private ClearAudiogramDialog _ClearAudiogramDialog;

    private MessageDialog _ModifyAudiogramDialog;

    /// <summary>
    /// Stamped onto every point entered through the grid.
    /// </summary>
    private bool _IsMasked;

    private bool _IsNoResponse;

    /// <summary>
    /// While the confirmation dialog is open, further calls to CanPlotAudiogram return false, so no
    /// second dialog opens.
    /// </summary>
    private bool _IsPlotDialogOpen;

    protected override async Task OnInitializedAsync()
    {
        _DotNetObjectReference = DotNetObjectReference.Create(this);

        // The route id wins over the context. For example, /patients/42/audiogram uses "42" even
        // if the context holds another id.
        string requestedPatientId = this.PatientId ?? this.Context.RequestedPatientId;
        // Once set, the flag stays true, and it later decides whether CanPlotAudiogram warns.
        Context.IsExistingPatient = Context.IsExistingPatient || requestedPatientId is not null;
        if (this.PatientManager is not null && requestedPatientId is not null)
        {
            // A null result falls through to the empty-audiogram branch below.
            Context.Audiograms = await this.PatientManager.LoadLatestAudiograms(requestedPatientId);
        }

        // This also covers the cases with no id or no manager, and ensures both sides exist,
        // because later code indexes both sides without checks.
        if (Context.Audiograms is null)
        {
            Context.Audiograms = new CyveZo.XPlatform.Curves.Audiograms();
            Context.Audiograms.Add(EarSide.Left, new Audiogram(EarSide.Left));
            Context.Audiograms.Add(EarSide.Right, new Audiogram(EarSide.Right));
        }

        // Must follow the assignment above, since it indexes Context.Audiograms.
        this.InitializeCurveCells();

        if (this.Context != null)
        {
            // The delegate reads Context.Audiograms at call time, so an audiogram replaced later
            // by Copy is returned.
            this.Context.GetAudiograms = () =>
            {
                return new[]
                {
                    this.Context.Audiograms[EarSide.Left],
                    this.Context.Audiograms[EarSide.Right]
                };
            };

            if (this.PatientId != null)
            {
                // Stores the route id in the context for uses of the context that have no route
                // id.
                this.Context.RequestedPatientId = this.PatientId;
            }
        }
    }

    /// <summary>
    /// Both recurses once per side. Any value other than Left or Both rebuilds the right cells.
    /// </summary>
    private void InitializeCurveCells(EarSide side = EarSide.Both)
    {
        if (side == EarSide.Both)
        {
            this.InitializeCurveCells(EarSide.Left);
            this.InitializeCurveCells(EarSide.Right);

            return;
        }

        if (side == EarSide.Left)
        {
            this._LeftCurveCells = AudiogramDataCreator.GetAudiogramGridCells(Context.Audiograms[side], Lang["3002"]);
        }
        else
        {
            this._RightCurveCells = AudiogramDataCreator.GetAudiogramGridCells(Context.Audiograms[side], Lang["3002"]);
        }
    }

    /// <summary>
    /// Called from script before plotting. For an existing patient with data and no edits yet, it
    /// asks for confirmation and returns true only on Yes. Once any edit sets IsAudiogramModified,
    /// the dialog is no longer shown, and in all other cases the method returns true.
    /// </summary>
    [JSInvokable]
    public async ValueTask<bool> CanPlotAudiogram()
    {
        if (_IsPlotDialogOpen)
        {
            return false;
        }

        bool canPlot = true;
        bool hasAudiograms = Context.GetAudiograms().Any(x => !x.IsNoDataAudiogram());
        bool showWarning = Context.IsExistingPatient && hasAudiograms && !Context.IsAudiogramModified;
        if (showWarning && this._ModifyAudiogramDialog is not null)
        {
            _IsPlotDialogOpen = true;
            var dialogResult = await _ModifyAudiogramDialog.Show();
            canPlot = dialogResult == DialogResult.Yes;
            _IsPlotDialogOpen = false;
        }
        return canPlot;
    }

    /// <summary>
    /// On first render only, it creates both editable charts, each with a single AudiogramData, and
    /// passes the IDs of the masked and no-response checkboxes.
    /// </summary>
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (firstRender && this.JSRuntime is not null)
        {
            var module = await this.JSRuntime.InvokeAsync<IJSObjectReference>("import", $"./_content/DRANOZA.Web.CommonComponents/js/components.js");
            this._ComponentsJs = module;

            if (Context.Audiograms is not null)
            {
                foreach (var audiogram in new[]
                         {
                             Context.Audiograms[EarSide.Left],
                             Context.Audiograms[EarSide.Right]
                         })
                {
                    var dto = new AudiogramChartInfo()
                    {
                        Side = audiogram.Side,
                        ElementId = A.Id(Element.Chart, "audiogram", audiogram.Side),
                        DotNetObjectReference = this._DotNetObjectReference,
                        Audiograms = new List<AudiogramData>()
                        {
                            new AudiogramData()
                            {
                                Audiogram = audiogram
                            }
                        },
                        MaskedCheckBoxId = A.Id(Element.CheckBox, "masked"),
                        NoResponseCheckBoxId = A.Id(Element.CheckBox, "no-response"),
                        IsEditable = true,
                        XLabel = Lang["2836"],
                        YLabel = Lang["9893"]
                    };
                    // Charts are created one after another, left then right.
                    await this._ComponentsJs.InvokeVoidAsync("makeAudiogramChart", dto);
                }
            }
        }
    }

    /// <summary>
    /// The current masked and no-response flags are written onto the point before the model is
    /// updated. The chart then gets a clone, so it holds a separate object from the one
    /// UpdateAudiogramPoint may have added to the curve.
    /// </summary>
    private ValueTask GridCellChanged(EarSide side, CurveCell curveCell)
    {
        var audiogram = side == EarSide.Left ? Context.Audiograms[EarSide.Left] : Context.Audiograms[EarSide.Right];
        var chartId = side == EarSide.Left ? this._LeftChartId : this._RightChartId;

        curveCell.Point.IsMasked = this._IsMasked;
        curveCell.Point.IsNoResponse = this._IsNoResponse;
        this.UpdateAudiogramPoint(audiogram, curveCell.CurveType, curveCell.Point);

        var clonedPoint = curveCell.Point.Clone();
        return this._ComponentsJs.InvokeVoidAsync("addPointToChart", chartId, clonedPoint, curveCell.CurveType);
    }

    /// <summary>
    /// A null value is ignored. Unboxing any value that is not the enum or its underlying type
    /// throws InvalidCastException.
    /// </summary>
    private ValueTask CurveTypeChanged(ChangeEventArgs e)
    {
        if (e.Value == null)
        {
            return ValueTask.CompletedTask;
        }

        return this.CurveTypeChanged((AudiogramCurveType)e.Value);
    }

    private async ValueTask CurveTypeChanged(AudiogramCurveType curveType)
    {
        this._CurrentCurveType = curveType;
        // An unrecognized type falls back to "ac"; for example, BoneConduction gives "bc" and the
        // text "BC".
        this._CurrentCurveTypeIconSubText = curveType == AudiogramCurveType.AirConduction
            ? "ac"
            : curveType == AudiogramCurveType.BoneConduction
                ? "bc"
                : curveType == AudiogramCurveType.UCL
                    ? "ucl"
                    : curveType == AudiogramCurveType.MostComfortable
                        ? "mcl"
                        : "ac";
        this._CurrentCurveTypeText = _CurrentCurveTypeIconSubText.ToUpper();
        // Masking survives only for AirConduction and BoneConduction. A switch to UCL or
        // MostComfortable clears it, and switching back does not restore it.
        this._IsMasked = this._IsMasked && curveType != AudiogramCurveType.UCL && curveType != AudiogramCurveType.MostComfortable;
        // Both charts always share the current curve type.
        await this._ComponentsJs.InvokeVoidAsync("setCurveType", _LeftChartId, curveType);
        await this._ComponentsJs.InvokeVoidAsync("setCurveType", _RightChartId, curveType);
    }

    private string CurveTypeActiveCSS(AudiogramCurveType curveType)
    {
        return _CurrentCurveType == curveType ? "active" : string.Empty;
    }

    /// <summary>
    /// Replaces the opposite side with a new audiogram holding copies of the source's values, so
    /// Copy(Left) overwrites Right. It then rebuilds only that side's cells and redraws that chart,
    /// and the source is not changed.
    /// </summary>
    private ValueTask Copy(EarSide sourceSide)
    {
        if (!this.Context.IsAudiogramModified)
        {
            Context.IsAudiogramModified = true;
        }

        var sourceAudiogram = Context.Audiograms[sourceSide];
        var targetSide = sourceSide.ReturnOppositeSide();
        var targetAudiogram = new Audiogram(targetSide);
        targetAudiogram.CopyAudiogramValues(sourceAudiogram);

        Context.Audiograms[targetSide] = targetAudiogram;

        this.InitializeCurveCells(targetSide);

        var chartId = targetSide == EarSide.Left
            ? this._LeftChartId
            : this._RightChartId;
        return this._ComponentsJs.InvokeVoidAsync("addAudiogramToChart", chartId, targetAudiogram);
    }

    /// <summary>
    /// Script callback after a point is added to or removed from a chart. The int curve type is
    /// cast to the enum, and the model is updated first. The first cell whose Find matches the type
    /// and frequency then gets the intensity, or NaN on removal, and a missing match leaves the
    /// cells unchanged.
    /// </summary>
    [JSInvokable]
    public void ChartUpdated(EarSide side, AudiogramPoint point, int curveType, bool remove)
    {
        var audiogram = Context.Audiograms[side];
        var type = (AudiogramCurveType)curveType;

        this.UpdateAudiogramPoint(audiogram, type, point, remove);

        var cellCollection = side == EarSide.Left
            ? this._LeftCurveCells
            : this._RightCurveCells;

        foreach (var cell in cellCollection)
        {
            var correspondingCell = cell.Find(type, point.Frequency);

            if (correspondingCell != null)
            {
                // assign the nan
                correspondingCell.SanitizedIntensity = remove
                    ? double.NaN
                    : point.Intensity;
                break;
            }
        }

        var addiogramGrid = side == EarSide.Left
            ? this._LeftGrid
            : this._RightGrid;

        // The grid reference may be unset, in which case no refresh happens.
        addiogramGrid?.Refresh();
    }

    /// <summary>
    /// Every edit path marks the context as modified here. Curve types other than the four handled
    /// ones throw InvalidOperationException.
    /// </summary>
    private void UpdateAudiogramPoint(Audiogram audiogram, AudiogramCurveType curveType, AudiogramPoint point, bool remove = false)
    {
        if (!Context.IsAudiogramModified)
        {
            Context.IsAudiogramModified = true;
        }

        IAudiogramCurve curveToModify = curveType switch
        {
            AudiogramCurveType.AirConduction => audiogram.AirConduction,
            AudiogramCurveType.BoneConduction => audiogram.BoneConduction,
            AudiogramCurveType.UCL => audiogram.UnComfortableLevel,
            AudiogramCurveType.MostComfortable => audiogram.MostComfortable,
            _ => throw new InvalidOperationException(),
        };

        // At most one point per frequency per curve is kept: an existing point has its
        // intensity and its masked and no-response flags replaced.
        var pointToUpdate = curveToModify.CurvePoints.FirstOrDefault(p => p.Frequency == point.Frequency);
        if (pointToUpdate != null)
        {
            if (remove)
            {
                curveToModify.CurvePoints.Remove(pointToUpdate);
            }
            else
            {
                pointToUpdate.Intensity = point.Intensity;
                // Only IAudiogramPoint implementations get the flags copied; any other point only
                // has its intensity updated.
                if (pointToUpdate is IAudiogramPoint audiogramPoint)
                {
                    audiogramPoint.IsMasked = point.IsMasked;
                    audiogramPoint.IsNoResponse = point.IsNoResponse;
                }
            }
        }
        else
        {
            // The given object itself is stored in the curve, not a copy.
            curveToModify.CurvePoints.Add(point);
        }
    }

    /// <summary>
    /// Does nothing unless some side has data and the dialog component is bound.
    /// </summary>
    private async Task OpenClearAudiogramsDialog()
    {
        var hasAudiograms = Context.GetAudiograms()
            .Any(x => !x.IsNoDataAudiogram());

        if (hasAudiograms && this._ClearAudiogramDialog is not null)
        {
            await this._ClearAudiogramDialog.Show();
        }
    }

    /// <summary>
    /// Empties all four curves of both sides in place, so Context keeps the same audiogram objects.
    /// It then rebuilds the cells, clears both charts, marks the data modified and closes the
    /// dialog.
    /// </summary>
    private async Task ClearAudiograms()
    {
        this.ClearCurves(Context.Audiograms[EarSide.Left]);
        this.ClearCurves(Context.Audiograms[EarSide.Right]);

        this.InitializeCurveCells();
        await this._ComponentsJs.InvokeVoidAsync("clearChart", this._LeftChartId);
        await this._ComponentsJs.InvokeVoidAsync("clearChart", this._RightChartId);

        Context.IsAudiogramModified = true;
        await this.CloseClearAudiogramsDialog();
    }

    private Task CloseClearAudiogramsDialog()
    {
        return this._ClearAudiogramDialog.Close();
    }

    /// <summary>
    /// Tolerates a null audiogram and null curves or point lists.
    /// </summary>
    private void ClearCurves(IAudiogram audiogram)
    {
        if (audiogram != null)
        {
            audiogram.AirConduction?.CurvePoints?.Clear();
            audiogram.BoneConduction?.CurvePoints?.Clear();
            audiogram.UnComfortableLevel?.CurvePoints?.Clear();
            audiogram.MostComfortable?.CurvePoints?.Clear();
        }
    }

    /// <summary>
    /// Charts are disposed before the module that owns them. If the first render never ran, only
    /// the .NET reference is released.
    /// </summary>
    public async ValueTask DisposeAsync()
    {
        if (this._ComponentsJs is not null)
        {
            await this._ComponentsJs.InvokeVoidAsync("disposeAudiogram", this._LeftChartId);
            await this._ComponentsJs.InvokeVoidAsync("disposeAudiogram", this._RightChartId);
            await this._ComponentsJs.DisposeAsync();
        }
        this._DotNetObjectReference?.Dispose();

        GC.SuppressFinalize(this);
    }
}

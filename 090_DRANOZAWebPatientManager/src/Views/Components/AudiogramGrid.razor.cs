/*
 * Renders an audiogram entry grid in which each item of CurveCells becomes one grid row. The row's
 * first column shows the item's label, and its child cells fill the next columns, either as header
 * labels or as numeric inputs. A typed value is written to the child cell's SanitizedIntensity and
 * reported through ValueChanged. Until the CanPlotPoints delegate has once answered true, input
 * goes through a debounced path that asks it first. After that, input is applied directly. Side
 * only changes the text class of header cells.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DRANOZA.Web.CommonComponents;
using DRANOZA.Web.PatientManager.Models;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using CyveZo.XPlatform.Common;

namespace DRANOZA.Web.PatientManager.Views.Components
{
    public class AudiogramGrid : ComponentBase, IDisposable
    {
        /// <summary>
        /// Added as a valueless attribute to every element this component renders, so styles scoped
        /// with the same attribute match them.
        /// </summary>
        private const string ScopeAttribute = "b-t7gtgpz5ac";

        /// <summary>
        /// Created once in OnInitialized by Debouncer.Debounce over SetValueDebounced with 300.
        /// SetValue packs the cell and the value into the object array it is called with.
        /// </summary>
        private Func<object[], Task> _SetValueDebouncer;
        /// <summary>
        /// Starts false and is set true only after SetValueDebounced has seen CanPlotPoints return
        /// true. It is never reset, so from then on SetValue writes values directly without asking
        /// again.
        /// </summary>
        private bool _CanPlotPoints;

        [Parameter]
        public IEnumerable<CurveCell> CurveCells { get; set; }

        [Parameter]
        public EarSide Side { get; set; }

        [Parameter]
        public EventCallback<CurveCell> ValueChanged { get; set; }

        /// <summary>
        /// Asked before a value is plotted on the debounced path. When it is null,
        /// SetValueDebounced treats the answer as false and drops the value.
        /// </summary>
        [Parameter]
        [EditorRequired]
        public Func<ValueTask<bool>> CanPlotPoints { get; set; }

        /// <summary>
        /// Non-header cells get "fs-10". A header on the Left side gets "fs-10 fw-bolder
        /// text-gn-left", and a header with a side other than Left or Right gets only "fs-10
        /// fw-bolder".
        /// </summary>
        private string GetCellItemClass(CurveCell curveCell)
        {
            string className = "fs-10";

            if (curveCell.IsHeader)
            {
                className = "fs-10 fw-bolder";

                if (Side == EarSide.Left)
                {
                    className += " text-gn-left";
                }
                else if (Side == EarSide.Right)
                {
                    className += " text-gn-right";
                }
            }
            return className;
        }

        protected override void OnInitialized()
        {
            _SetValueDebouncer = Debouncer.Debounce(SetValueDebounced, 300);
        }

        /// <summary>
        /// Columns are the largest ChildCells count plus one for the label column, and rows are the
        /// number of header cells. For example, three cells with one header and four children each
        /// give "repeat(5, 1fr)" columns and "repeat(1, 1fr)" rows. A null CurveCells or null cells
        /// add nothing to the counts.
        /// </summary>
        private string GetGridTemplate()
        {
            int rows = 0;
            int cols = 0;
            if (this.CurveCells != null)
            {
                foreach (CurveCell curveCell in this.CurveCells)
                {
                    if (curveCell != null)
                    {
                        if (curveCell.IsHeader)
                        {
                            rows++;
                        }
                        if (curveCell.ChildCells != null)
                        {
                            cols = Math.Max(cols, curveCell.ChildCells.Count());
                        }
                    }
                }
            }

            return $"grid-template-columns: repeat({cols + 1}, 1fr); grid-template-rows: repeat({rows}, 1fr);";
        }

        /// <summary>
        /// The cell and the value are boxed into one object array for the debouncer.
        /// SetValueDebounced casts them back in the same order: the cell first, then the double.
        /// </summary>
        private async ValueTask SetValue(CurveCell curveCell, double value)
        {
            if (_CanPlotPoints == false)
            {
                await _SetValueDebouncer([curveCell, value]);
            }
            else
            {
                curveCell.SanitizedIntensity = value;
                await ValueChanged.InvokeAsync(curveCell);
            }
        }

        private async Task SetValueDebounced(object[] args)
        {
            // A null CanPlotPoints, as after Dispose, yields false, so the value is neither
            // written nor reported.
            var canPlotPointsValues = await (CanPlotPoints?.Invoke() ?? ValueTask.FromResult<bool>(false));
            if (canPlotPointsValues == true)
            {
                CurveCell curveCell = (CurveCell)args[0];
                double value = (double)args[1];

                curveCell.SanitizedIntensity = value;
                // Going through InvokeAsync makes the re-render run on the renderer's dispatcher,
                // whatever context the debouncer calls from.
                await InvokeAsync(StateHasChanged);
                await ValueChanged.InvokeAsync(curveCell);
                _CanPlotPoints = true;
            }
        }

        public void Refresh()
        {
            this.StateHasChanged();
        }

        public void Dispose()
        {
            // Clearing the delegate makes any debounced call that runs after disposal take the
            // false path in SetValueDebounced.
            CanPlotPoints = null;
            GC.SuppressFinalize(this);
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "h-100 w-100 d-grid gap-1");
            builder.AddAttribute(2, "style", GetGridTemplate());
            builder.AddAttribute(3, ScopeAttribute);

            if (CurveCells != null)
            {
                for (int rowIndex = 0; rowIndex < CurveCells.Count(); rowIndex++)
                {
                    CurveCell curveCell = CurveCells.ElementAt(rowIndex);

                    builder.OpenElement(4, "div");
                    builder.AddAttribute(5, "class", "border rounded curvegridcell text-center d-table");
                    // Each outer cell takes grid row rowIndex + 1 with its label in column 1, so
                    // the first cell sits at row 1, column 1.
                    builder.AddAttribute(6, "style", $"grid-row: {rowIndex + 1}; grid-column: 1;");
                    builder.AddAttribute(7, ScopeAttribute);
                    builder.OpenElement(8, "span");
                    builder.AddAttribute(9, "class", "d-table-cell table-center " + GetCellItemClass(curveCell));
                    builder.AddAttribute(10, ScopeAttribute);
                    builder.AddContent(11, curveCell.Label);
                    builder.CloseElement();
                    builder.CloseElement();

                    for (int columnIndex = 0; columnIndex < curveCell.ChildCells.Count(); columnIndex++)
                    {
                        CurveCell childCell = curveCell.ChildCells.ElementAt(columnIndex);

                        builder.OpenElement(12, "div");
                        builder.AddAttribute(13, "class", "border rounded text-center curvegridcell " + (childCell.IsHeader ? "d-table" : "d-flex"));
                        // Header children are pinned to row 1 whatever their parent's row. Other
                        // children go in their parent's row at column columnIndex + 2, so the
                        // third child of the second row lands at row 2, column 4.
                        builder.AddAttribute(14, "style", childCell.IsHeader ? $"grid-row: 1; grid-column: {columnIndex + 2}" : $"grid-row: {rowIndex + 1}; grid-column: {columnIndex + 2};");
                        builder.AddAttribute(15, ScopeAttribute);

                        if (childCell.IsHeader)
                        {
                            builder.OpenElement(16, "span");
                            builder.AddAttribute(17, "class", "d-table-cell table-center " + GetCellItemClass(childCell));
                            builder.AddAttribute(18, ScopeAttribute);
                            builder.AddContent(19, childCell.Label);
                            builder.CloseElement();
                        }
                        else
                        {
                            builder.OpenElement(20, "input");
                            builder.AddAttribute(21, "class", "gridinput border-0 text-center w-100 fs-7");
                            builder.AddAttribute(22, "placeholder", "0");
                            builder.AddAttribute(23, "value", BindConverter.FormatValue(childCell.SanitizedIntensity));
                            // The binder converts the input text to a double and calls SetValue on
                            // each input event. The captured childCell ties each input to its own
                            // cell, and SetUpdatesAttributeName marks value as the attribute this
                            // event changes.
                            builder.AddAttribute(24, "oninput", EventCallback.Factory.CreateBinder(this, async (double value) => await SetValue(childCell, value), childCell.SanitizedIntensity));
                            builder.SetUpdatesAttributeName("value");
                            builder.AddAttribute(25, ScopeAttribute);
                            builder.CloseElement();
                        }

                        builder.CloseElement();
                    }
                }
            }

            builder.CloseElement();
        }
    }
}

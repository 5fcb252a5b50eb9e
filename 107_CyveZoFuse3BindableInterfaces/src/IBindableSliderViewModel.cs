/*
 * Slider contract on top of the range base: snapping, ticks, orientation and direction, a
 * selection range, move-to-point, auto-tooltip settings and integer repeat timing, plus
 * command/parameter pairs for large and small steps, jumps to minimum or maximum, and thumb drag
 * start, delta and completion.
 */
using System.Windows.Input;

namespace CyveZo.Fuse3.Bindable.Interfaces
{
    public interface IBindableSliderViewModel : IBindableRangeBaseViewModel
    {
        bool IsSnapToTickEnabled { get; set; }
        /// <summary>
        /// AutoToolTipPlacement here is this namespace's enum of None, TopLeft and BottomRight.
        /// </summary>
        int AutoToolTipPrecision { get; set; }
        AutoToolTipPlacement AutoToolTipPlacement { get; set; }
        int Interval { get; set; }
        int Delay { get; set; }
        bool IsDirectionReversed { get; set; }
        Orientation Orientation { get; set; }
        double TickFrequency { get; set; }
        /// <summary>
        /// SelectionStart and SelectionEnd are separate doubles; no ordering between them is
        /// declared.
        /// </summary>
        double SelectionStart { get; set; }
        TickPlacement TickPlacement { get; set; }
        bool IsSelectionRangeEnabled { get; set; }
        bool IsMoveToPointEnabled { get; set; }
        double SelectionEnd { get; set; }
        /// <summary>
        /// This command and the eight after it each pair with their own untyped parameter property.
        /// </summary>
        ICommand DecreaseLargeCommand { get; set; }
        object DecreaseLargeCommandParameter { get; set; }
        ICommand DecreaseSmallCommand { get; set; }
        object DecreaseSmallCommandParameter { get; set; }
        ICommand IncreaseLargeCommand { get; set; }
        object IncreaseLargeCommandParameter { get; set; }
        ICommand IncreaseSmallCommand { get; set; }
        object IncreaseSmallCommandParameter { get; set; }
        ICommand MaximizeValueCommand { get; set; }
        object MaximizeValueCommandParameter { get; set; }
        ICommand MinimizeValueCommand { get; set; }
        object MinimizeValueCommandParameter { get; set; }
        ICommand ThumbDragCompletedCommand { get; set; }
        object ThumbDragCompletedCommandParameter { get; set; }
        ICommand ThumbDragDeltaCommand { get; set; }
        object ThumbDragDeltaCommandParameter { get; set; }
        ICommand ThumbDragStartedCommand { get; set; }
        object ThumbDragStartedCommandParameter { get; set; }
    }
}

/*
 * Range control contract: minimum, maximum, value and small and large step sizes as doubles, with
 * minimum, maximum and value each paired with a change command and its parameter.
 */
using System.Windows.Input;

namespace CyveZo.Fuse3.Bindable.Interfaces
{
    public interface IBindableRangeBaseViewModel : IBindableControlViewModel
    {
        double LargeChange { get; set; }
        double Maximum { get; set; }
        ICommand MaximumChangedCommand { get; set; }
        object MaximumChangedCommandParameter { get; set; }
        double Minimum { get; set; }
        ICommand MinimumChangedCommand { get; set; }
        object MinimumChangedCommandParameter { get; set; }
        double SmallChange { get; set; }
        double Value { get; set; }
        ICommand ValueChangedCommand { get; set; }
        object ValueChangedCommandParameter { get; set; }
    }
}

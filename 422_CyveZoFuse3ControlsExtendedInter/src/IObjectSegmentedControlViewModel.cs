namespace CyveZo.Fuse3.Controls.Extended.Interfaces;

public interface IObjectSegmentedControlViewModel : ISegmentedControlViewModel<object>
{
}

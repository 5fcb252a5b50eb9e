namespace CyveZo.Fuse3.Controls.Extended.Interfaces;

public interface IObjectSegmentedItemViewModel : ISegmentedItemViewModel<object>
{
}

using CyveZo.Fuse3.Presentation.Interfaces;

namespace CyveZo.Fuse3.Component.Interfaces
{
    public interface IHeadlineFeaturesViewModel : ITextViewModel
    {
        IRunViewModel FormattedHeadline { get; }
    }
}

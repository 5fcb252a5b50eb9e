using CyveZo.Fuse3.Presentation.Interfaces;

namespace CyveZo.Fuse3.Component.Interfaces
{
    /// <summary>
    /// Tooltip text of a detectable receiver: its type, size and power level.
    /// </summary>
    public interface IDetectableReceiverInformationViewModel : ITextViewModel
    {
        IRunViewModel Header { get; }
        IRunViewModel TypePrefix { get; }
        IRunViewModel Type { get; }
        IRunViewModel SizePrefix { get; }
        IRunViewModel Size { get; }
        IRunViewModel PowerLevelPrefix { get; }
        IRunViewModel PowerLevel { get; }
        IRunViewModel Footer { get; }
    }
}

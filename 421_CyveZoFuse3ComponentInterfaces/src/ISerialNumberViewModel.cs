using CyveZo.Fuse3.Presentation.Interfaces;

namespace CyveZo.Fuse3.Component.Interfaces
{
    public interface ISerialNumberViewModel : ITextViewModel
    {
        IRunViewModel SerialNumberLabel { get; }
        IRunViewModel SerialNumber { get; }
    }
}

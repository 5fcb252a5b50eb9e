using CyveZo.Fuse3.Presentation.Interfaces;

namespace CyveZo.Fuse3.Component.Interfaces
{
    public interface IFirmwareVersionViewModel : ITextViewModel
    {
        IRunViewModel FirmwareVersionLabel { get; }
        IRunViewModel FirmwareVersion { get; }
    }
}

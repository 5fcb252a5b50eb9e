namespace CyveZo.Fuse3.DomainSupport.Interfaces
{
    public interface IUIDeviceImagePaths
    {
        string ShellPath { get; }
        string HookTubePath { get; }
        string TubePath { get; }
        string TubeSidePath { get; }
        string AttachmentPath { get; }
    }
}

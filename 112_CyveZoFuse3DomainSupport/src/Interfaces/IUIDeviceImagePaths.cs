namespace CyveZo.Fuse3.DomainSupport.Interfaces
{
    public interface IUIDeviceImagePaths
    {
        string ShellPath { get; }
    }
}

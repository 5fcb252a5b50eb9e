namespace CyveZo.Fuse3.Native.Common
{
    public enum ShowWindowCommands
    {
        Hide = 0,
        Show = 5,
        ShowNoActivate = 4
    }
}

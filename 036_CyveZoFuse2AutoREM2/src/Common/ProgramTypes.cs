/*
 * Lists program scopes: all or current.
 */
namespace CyveZo.Fuse2.AutoREM2.Common
{
    public enum ProgramTypes
    {
        All,
        Current
    }
}

/*
 * Holds one settable instance of a reference type T, which can be null.
 */
namespace CyveZo.Fuse2.UICommon
{
    public interface ITypeInstanceStorageService<T> where T : class
    {
        T Instance { get; set; }
    }
}

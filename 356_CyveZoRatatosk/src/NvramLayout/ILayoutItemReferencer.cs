namespace CyveZo.Ratatosk.NvramLayout
{
    /// <summary>
    /// A layout item that refers to other layout items of its storage layout and sets itself up
    /// once they are all laid out.
    /// </summary>
    public interface ILayoutItemReferencer
    {
        void Initialize();
    }
}

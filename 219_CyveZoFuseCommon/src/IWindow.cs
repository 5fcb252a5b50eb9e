namespace CyveZo.Fuse.Common
{
    public interface IWindow
    {
        /// <summary>
        /// This method is implemented by material design windows and simply calls the
        /// corresponding methods in the Window class of WPF
        /// </summary>
        bool? ShowDialog();
    }
}

using System;

namespace CyveZo.Fuse3.Dialogs.WPF
{
    /// <summary>
    /// Releases what a closing dialog window held: each element that is disposable is disposed.
    /// </summary>
    public class DialogDisposer
    {
        public void Dispose(object element)
        {
            (element as IDisposable)?.Dispose();
        }
    }
}

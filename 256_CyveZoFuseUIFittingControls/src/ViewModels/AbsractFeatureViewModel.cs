using System;
using CyveZo.Fuse.Common;

namespace CyveZo.Fuse.UI.FittingControls.ViewModels
{
    /// <summary>
    /// A feature's view model on the advanced features page, for one ear; each kind says whether it is
    /// valid and visible.
    /// </summary>
    public class AbsractFeatureViewModel : IDisposable
    {
        public EarSide Side { get; set; }

        public virtual bool IsValid()
        {
            return true;
        }

        public virtual bool IsVisible { get; set; }

        public virtual void Dispose()
        {
        }
    }
}

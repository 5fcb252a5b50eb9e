using System;
using System.ComponentModel;
using CyveZo.Fuse.Common;

namespace CyveZo.Fuse.DomainSupport
{
    /// <summary>
    /// The flag a domain object raised or cleared.
    /// </summary>
    public class DirtyFlagEventArgs : EventArgs
    {
        public DirtyFlagEventArgs(DirtyFlag flag)
        {
            dirtyFlag = flag;
        }

        public readonly DirtyFlag dirtyFlag;
    }

    /// <summary>
    /// A domain object that tells its property changes and remembers whether the host's or the
    /// instrument's copy of it is out of date; every raise and clear-all is also told to the
    /// static listeners (the session).
    /// </summary>
    public abstract class DirtyFlagImpl : IDirtyFlag, IDisposable
    {
        public static event EventHandler<DirtyFlagEventArgs> OnRaiseDirtyFlag;

        public static event EventHandler<DirtyFlagEventArgs> OnClearAllDirtyFlags;

        public event PropertyChangedEventHandler PropertyChanged;

        public bool IsHostDirty { get; set; }

        public bool IsHIDirty { get; set; }

        public bool GetIsDirty(DirtyFlag dirtyFlag)
        {
            switch (dirtyFlag)
            {
                case DirtyFlag.Host: return IsHostDirty;
                case DirtyFlag.HI: return IsHIDirty;
                default: return IsHostDirty || IsHIDirty;
            }
        }

        public void ClearCurrentDirtyFlags(DirtyFlag flag)
        {
            if (flag != DirtyFlag.HI)
            {
                IsHostDirty = false;
            }

            if (flag != DirtyFlag.Host)
            {
                IsHIDirty = false;
            }
        }

        public void ClearAllDirtyFlags(DirtyFlag dirtyFlag)
        {
            ClearCurrentDirtyFlags(dirtyFlag);
            OnClearAllDirtyFlags?.Invoke(this, new DirtyFlagEventArgs(dirtyFlag));
        }

        protected void NotifyChange(string propertyName)
        {
            NotifyChange(new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Tells the change and marks both copies out of date.
        /// </summary>
        protected void NotifyChange(PropertyChangedEventArgs args)
        {
            PropertyChanged?.Invoke(this, args);
            IsHostDirty = true;
            IsHIDirty = true;
            OnRaiseDirtyFlag?.Invoke(this, new DirtyFlagEventArgs(DirtyFlag.All));
        }

        public virtual void Dispose()
        {
            PropertyChanged = null;
        }
    }
}

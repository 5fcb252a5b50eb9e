/*
 * Contract for tracking unsaved changes on the host and hearing-instrument sides; it also raises
 * property-change notifications for listeners.
 */
using System;
using System.ComponentModel;
using System.Windows;
using CyveZo.Fuse.Common;

namespace CyveZo.Fuse.DomainSupport
{
    public interface IDirtyFlag : INotifyPropertyChanged
    {
        bool IsHostDirty { get; set; }
        bool IsHIDirty { get; set; }
        void ClearAllDirtyFlags(DirtyFlag dirtyFlag);
        void ClearCurrentDirtyFlags(DirtyFlag flag);
        Boolean GetIsDirty(DirtyFlag dirtyFlag);
    }
}

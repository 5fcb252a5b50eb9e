/*
 * Content control that disposes its DataContext on unload, when that context implements
 * IDisposable.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Prism.Regions;

namespace CyveZo.Fuse2.UICommon;

public class DisposingContentControl : ContentControl
{
    public DisposingContentControl()
    {
        Loaded += DisposingContentControl_Loaded;
        Unloaded += DisposingContentControl_Unloaded;
    }

    private void DisposingContentControl_Loaded(object sender, RoutedEventArgs e)
    {
    }

    /// <summary>
    /// This runs on each Unloaded, so a control loaded again still holds the already disposed
    /// context unless the DataContext is replaced.
    /// </summary>
    private void DisposingContentControl_Unloaded(object sender, RoutedEventArgs e)
    {
        (DataContext as IDisposable)?.Dispose();
    }
}

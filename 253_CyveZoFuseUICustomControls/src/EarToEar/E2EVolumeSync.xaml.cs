/*
 * Sets the DataContext to a view model built from the shared session and configuration instances
 * before InitializeComponent runs.
 */
using CyveZo.Fuse.Config;
using CyveZo.Fuse.Library.StringService;

namespace CyveZo.Fuse.UI.CustomControls.EarToEar;

public partial class E2EVolumeSync
{
    public E2EVolumeSync()
    {
        DataContext = new E2EVolumeSyncViewModel(Domain.Session.Instance, ConfigMan.Instance);

        InitializeComponent();
    }
}

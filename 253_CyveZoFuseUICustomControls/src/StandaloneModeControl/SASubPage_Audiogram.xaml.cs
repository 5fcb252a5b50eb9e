using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using CyveZo.Fuse.Library.StringService;

namespace CyveZo.Fuse.UI.CustomControls.StandaloneModeControl
{
    /// <summary>
    /// The current patient's audiogram: each curve's points, their levels
    /// editable. Asked by the control before a save, it commits the edit still open in its grids.
    /// </summary>
    public partial class SASubPage_Audiogram : SASubPage
    {
        public SASubPage_Audiogram(IStringServiceManager stringService)
        {
            InitializeComponent();
            tbTitle.Text = Convert.ToString(stringService.GetString(StandAloneModeControl.LocalStrings.AGandHIs));
            StandAloneModeControl.OnAudiogramUpdateRequest -= OnAudiogramUpdateRequest;
            StandAloneModeControl.OnAudiogramUpdateRequest += OnAudiogramUpdateRequest;
        }

        private void OnAudiogramUpdateRequest(object sender, EventArgs e)
        {
            CommitEdits(this);
        }

        private static void CommitEdits(DependencyObject parent)
        {
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(parent); i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(parent, i);
                if (child is DataGrid)
                    ((DataGrid)child).CommitEdit(DataGridEditingUnit.Row, true);
                else
                    CommitEdits(child);
            }
        }
    }
}

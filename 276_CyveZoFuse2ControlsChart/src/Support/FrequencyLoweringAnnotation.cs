/*
 * An OxyPlot rectangle annotation that also owns a WPF ToolTip whose content is kept equal to the
 * annotation's ToolTip text, so the popup can be opened directly.
 */
using OxyPlot.Annotations;
using System.Windows.Controls;

namespace CyveZo.Fuse2.Controls.Chart.Support
{
    public class FrequencyLoweringAnnotation : RectangleAnnotation
    {
        private System.Windows.Controls.ToolTip _ToolTip;

        public FrequencyLoweringAnnotation(string tooltipText)
        {
            _ToolTip = new System.Windows.Controls.ToolTip() { Content = tooltipText };
            ToolTip = tooltipText;
        }

        public void SetToolTip(string newToolTipText)
        {
            // Null or empty text clears both, which also stops ShowToolTip from opening the popup.
            if (string.IsNullOrEmpty(newToolTipText))
            {
                _ToolTip.Content = null;
                ToolTip = null;
            }
            else
            {
                _ToolTip.Content = newToolTipText;
                ToolTip = newToolTipText;
            }
        }

        public bool ShowToolTip
        {
            get => _ToolTip.IsOpen;
            set
            {
                // The popup opens only when its content is a non-empty string; setting false
                // always closes it.
                _ToolTip.IsOpen = value && !string.IsNullOrEmpty(_ToolTip.Content as string);
            }
        }
    }
}

/*
 * Gives the TSG chart its audiogram model and reports feature changes both through an event and
 * through a settable callback.
 */
using System;
using CyveZo.Fuse.UI.Support;
using System.ComponentModel;
using CyveZo.Fuse.UI.CustomControls.TsgChart.BusinessLogic;

namespace CyveZo.Fuse.UI.CustomControls.TsgChart.Interfaces
{
    public interface ITsgChartSessionService
    {
        RatatoskPropertyModeler GetTsgAudiogramModel();

        event PropertyChangedEventHandler AllFeaturesChanged;

        Action AllFeaturesChangedCallback { get; set; }

        /// <summary>
        /// Dispose is declared directly instead of through IDisposable.
        /// </summary>
        void Dispose();
    }
}

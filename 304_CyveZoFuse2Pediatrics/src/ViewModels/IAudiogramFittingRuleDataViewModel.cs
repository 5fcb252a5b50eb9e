/*
 * Contract for choosing the audiogram inputs of a fitting rule. There are three lists of named
 * items: measurement method, transducer and audiometric measurement. Each list has a selected item
 * and a command for when that choice changes. Two read-only flags tell the view whether the
 * transducer and audiometric measurement choices can currently be made.
 */
using System.Collections.ObjectModel;
using System.Windows.Input;

using CyveZo.Fuse2.Pediatrics.Support;
using CyveZo.Fuse2.UICommon;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.FittingRules.Interfaces;

namespace CyveZo.Fuse2.Pediatrics.ViewModels
{
    public interface IAudiogramFittingRuleDataViewModel : IBaseViewModel
    {
        #region Properties

        ICommand MeasurementMethodChangedCommand { get; }

        ICommand TranducerChangedCommand { get; }

        ICommand AudiometricMeasurementChangedCommand { get; }

        ObservableCollection<NamedTypeItem<MeasurementMethod>> MeasurementTypeItems { get; }

        ObservableCollection<NamedTypeItem<Transducer>> TransducerItems { get; }

        ObservableCollection<NamedTypeItem<AudiometricMeasurement>> AudiometricMeasurementItems { get; }

        NamedTypeItem<MeasurementMethod> SelectedMeasurementTypeItem { get; set; }

        NamedTypeItem<Transducer> SelectedTransducerItem { get; set; }

        NamedTypeItem<AudiometricMeasurement> SelectedAudiometricMeasurementItem { get; set; }

        bool IsTranducerTypeSelectionEnabled { get; }

        bool IsAudiometricMeasurementEnabled { get; }

        #endregion
    }
}

/*
 * Contract for the per-frequency measurement input fields of one ear and REM data type. It lets
 * callers look a field up by frequency, set up or refresh the fields, test for emptiness, and be
 * called back when a field changes.
 */
using System.Collections.ObjectModel;

using CyveZo.Fuse2.Pediatrics.Support;

namespace CyveZo.Fuse2.Pediatrics.ViewModels
{
    public interface IMeasurementFieldsViewModel
    {
        #region Properties

        ObservableCollection<MeasurementFieldItemViewModel> MeasurementFields { get; set; }

        ISideREMType SideREMType { get; set; }

        IPediatricsContext PediatricsContext { get; set; }

        System.Action<MeasurementFieldItemViewModel> OnMeasurementFieldChanged { get; set; }

        #endregion

        #region Methods

        MeasurementFieldItemViewModel GetMeasurementFieldByFrequency(short frequency);

        void Initialize();

        void Update();

        bool IsEmpty();

        #endregion
    }
}

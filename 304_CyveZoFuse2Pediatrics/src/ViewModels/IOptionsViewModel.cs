/*
 * Contract for the options of one ear and REM data type. It holds which measurement kind to use, a
 * read-only measurement date refreshed by UpdateMeasurementDate, and a flag for the measured
 * choice.
 */
using System;
using System.ComponentModel;

using CyveZo.Fuse2.Pediatrics.Support;
using CyveZo.Fuse2.UICommon;

namespace CyveZo.Fuse2.Pediatrics.ViewModels
{
    public interface IOptionsViewModel : IBaseViewModel
    {
        #region Properties

        ISideREMType SideREMType { get; set; }

        PediatricsUsedMeasurement PediatricsUsedMeasurement { get; set; }

        DateTime? MeasurementDate { get; }

        bool IsMeasuredMeasurementEnabled { get; set; }

        IPediatricsContext RegionContext { get; set; }

        Action<IOptionsViewModel, PropertyChangedEventArgs> OnOptionsChanged { get; set; }

        #endregion

        #region Methods

        void UpdateMeasurementDate();

        #endregion
    }
}

/*
 * Shared state for the pediatrics views. It holds the frequency list and gets and sets the
 * condition, creation date, measurement data and used-measurement choice for each ear and REM data
 * type, with the pair passed as an ISideREMType. Two events announce a changed estimated curve and
 * a changed dirty state.
 */
using System;

using CyveZo.Fuse2.Pediatrics.Support;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.Curves;
using CyveZo.XPlatform.FittingRules.Interfaces;

namespace CyveZo.Fuse2.Pediatrics.ViewModels
{
    public interface IPediatricsContext
    {
        #region Properties

        short[] Frequencies { get; set; }

        #endregion

        #region Events

        event EventHandler EstimatedCurveChanged;

        event IsDirtyChangedEventHandler IsDirtyChanged;

        #endregion

        #region Methods

        Acoustic_Transform_Procedures GetRealEarMeasurementCondition(ISideREMType sideREMType);

        DateTime? GetRealEarMeasurementCreationDate(ISideREMType sideREMType);

        RealEarMeasurementData GetRealEarMeasurementData(ISideREMType sideREMType);

        PediatricsUsedMeasurement GetRealEarUsedMeasurement(ISideREMType sideREMType);

        void SetRealEarMeasurementCondition(Acoustic_Transform_Procedures measurementCondition, ISideREMType sideREMType);

        void SetRealEarMeasurementCreationDate(DateTime dateTime, ISideREMType sideREMType);

        /// <summary>
        /// This setter, unlike the others, takes no side and type argument, so those must come from
        /// the data itself.
        /// </summary>
        void SetRealEarMeasurementData(RealEarMeasurementData remData);

        void SetRealEarUsedMeasurement(PediatricsUsedMeasurement usedMeasurement, ISideREMType sideREMType);

        void UpdateEstimatedRealEarMeasurementCurve(DomainCurve curve, ISideREMType sideREMType);

        void SynchronizeMeasuredPoint(ISideREMType sideREMType, short frequency, double intensity);

        void NotifyIsDirtyChanged(RemDataType remDataType);

        #endregion
    }
}

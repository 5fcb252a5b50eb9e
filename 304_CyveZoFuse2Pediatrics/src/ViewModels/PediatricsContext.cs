using System;
using System.Collections.Generic;
using System.Linq;
using CyveZo.Fuse2.Pediatrics.Support;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.Curves;
using CyveZo.XPlatform.FittingRules.Interfaces;

namespace CyveZo.Fuse2.Pediatrics.ViewModels
{
    public class PediatricsContext : IPediatricsContext
    {
        public short[] Frequencies { get; set; }
        private readonly Dictionary<ISideREMType, RealEarMeasurementData> _SideREMTypeAndDataMapping;

        public event EventHandler EstimatedCurveChanged;
        public event IsDirtyChangedEventHandler IsDirtyChanged;

        public PediatricsContext()
        {
            _SideREMTypeAndDataMapping = new Dictionary<ISideREMType, RealEarMeasurementData>();
        }
        
        public RealEarMeasurementData GetRealEarMeasurementData(ISideREMType sideREMType)
        {
            RealEarMeasurementData remData = null;

            if (sideREMType != null && _SideREMTypeAndDataMapping.ContainsKey(sideREMType))
                remData = _SideREMTypeAndDataMapping[sideREMType];

            return remData;
        }

        public void SetRealEarMeasurementData(RealEarMeasurementData remData)
        {
            if (remData != null)
            {
                // The key is a new SideREMType built from the data's ear side and data type. Later
                // lookups with a different instance find this entry only if ISideREMType equality
                // compares those values. Setting data for an existing side and type replaces the
                // earlier data.
                ISideREMType sideREMType = new SideREMType(remData.EarSide, remData.DataType);
                _SideREMTypeAndDataMapping[sideREMType] = remData;
            }
        }

        public void SynchronizeMeasuredPoint(ISideREMType sideREMType, short frequency, double intensity)
        {
            var remData = GetRealEarMeasurementData(sideREMType);
            if (remData?.Measured != null)
            {
                var point = remData.Measured.CurvePoints.FirstOrDefault(x => x.Frequency == frequency);
                if (point != null)
                    point.Intensity = intensity;
                else
                    remData.Measured.CurvePoints.Add(new DomainPoint(frequency, intensity));
            }
        }

        public PediatricsUsedMeasurement GetRealEarUsedMeasurement(ISideREMType sideREMType)
        {
            // An unknown or null side and type reports Predicted, never Measured.
            PediatricsUsedMeasurement measurement = PediatricsUsedMeasurement.Predicted;

            if (sideREMType != null && _SideREMTypeAndDataMapping.ContainsKey(sideREMType))
            {
                RealEarMeasurementData data = _SideREMTypeAndDataMapping[sideREMType];
                measurement = FromRealEarMeasurementData(data);
            }

            return measurement;
        }

        public DateTime? GetRealEarMeasurementCreationDate(ISideREMType sideREMType)
        {
            // When there is no entry, or the measured curve has no assigned frequencies, the
            // default DateTimeOffset date is returned instead of null. The stored creation date is
            // used only when at least one frequency was measured.
            DateTime? creationDate = new DateTimeOffset().Date;

            if (sideREMType != null && (_SideREMTypeAndDataMapping != null && _SideREMTypeAndDataMapping.ContainsKey(sideREMType)))
            {
                RealEarMeasurementData remData = _SideREMTypeAndDataMapping[sideREMType];

                if (remData?.Measured?.AssignedFrequencies?.Count > 0)
                {
                    creationDate = remData.CreationDate;
                }
            }

            return creationDate;
        }

        /// <summary>
        /// The setters for date, used measurement, condition and curve do nothing when no data was
        /// stored for this side and type. They never create an entry.
        /// </summary>
        public void SetRealEarMeasurementCreationDate(DateTime dateTime, ISideREMType sideREMType)
        {
            if (sideREMType != null && _SideREMTypeAndDataMapping.ContainsKey(sideREMType))
            {
                _SideREMTypeAndDataMapping[sideREMType].CreationDate = dateTime;
            }
        }

        public void SetRealEarUsedMeasurement(PediatricsUsedMeasurement usedMeasurement, ISideREMType sideREMType)
        {
            if (sideREMType != null && _SideREMTypeAndDataMapping.ContainsKey(sideREMType))
            {
                RealEarMeasurementData data = _SideREMTypeAndDataMapping[sideREMType];
                ToRealEarMeasurementData(data, usedMeasurement);
            }
        }

        public Acoustic_Transform_Procedures GetRealEarMeasurementCondition(ISideREMType sideREMType)
        {
            // With no entry, the enum's default value is returned and cannot be told apart from a
            // stored value equal to it.
            var measurementCondition = default(Acoustic_Transform_Procedures);

            if (sideREMType != null && _SideREMTypeAndDataMapping.ContainsKey(sideREMType))
            {
                RealEarMeasurementData remData = GetRealEarMeasurementData(sideREMType);
                if (remData != null)
                    measurementCondition = remData.Transducer;
            }

            return measurementCondition;
        }

        public void SetRealEarMeasurementCondition(Acoustic_Transform_Procedures measurementCondition, ISideREMType sideREMType)
        {
            if (sideREMType != null && _SideREMTypeAndDataMapping.ContainsKey(sideREMType))
            {
                RealEarMeasurementData remData = GetRealEarMeasurementData(sideREMType);
                if (remData != null)
                    remData.Transducer = measurementCondition;
            }
        }

        public void UpdateEstimatedRealEarMeasurementCurve(DomainCurve curve, ISideREMType sideREMType)
        {
            if (sideREMType != null && _SideREMTypeAndDataMapping.ContainsKey(sideREMType))
            {
                RealEarMeasurementData remData = GetRealEarMeasurementData(sideREMType);
                if (remData != null)
                {
                    // A clone is stored so that later changes to the caller's curve do not change
                    // the estimated curve. Listeners are raised only when data exists for this
                    // side and type, and the event is raised with null event args.
                    remData.Estimated = curve.Clone() as DomainCurve;
                    EstimatedCurveChanged?.Invoke(this, null);
                }
            }
        }

        public void NotifyIsDirtyChanged(RemDataType remDataType)
        {
            if (IsDirtyChanged != null)
            {
                IsDirtyChanged(this, new IsDirtyChangedEventArgs(remDataType));
            }
        }

        private PediatricsUsedMeasurement FromRealEarMeasurementData(RealEarMeasurementData data)
        {
            PediatricsUsedMeasurement measurement = PediatricsUsedMeasurement.Predicted;

            if (data != null)
                measurement = data.UsingMeasured ? PediatricsUsedMeasurement.Measured : PediatricsUsedMeasurement.Predicted;

            return measurement;
        }

        private void ToRealEarMeasurementData(RealEarMeasurementData data, PediatricsUsedMeasurement usedMeasurement)
        {
            if (data != null)
                data.UsingMeasured = usedMeasurement == PediatricsUsedMeasurement.Measured ? true : false;
        }
    }
}

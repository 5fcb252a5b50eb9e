/*
 * Builds one editable text field per frequency from the real ear measurement data that the shared
 * context holds for one side and data type, and reports edits through a callback. Initialize needs
 * PediatricsContext and SideREMType to be set first. It then checks both, fills MeasurementFields
 * with measured intensities rounded to whole numbers, and subscribes to each field's
 * PropertyChanged. A change to a field's MeasuredValue reaches OnMeasurementFieldChanged with that
 * field, Update invokes the same callback with the first non-null field, and Dispose removes the
 * subscriptions.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using Prism.Mvvm;
using CyveZo.Fuse2.Pediatrics.Support;
using CyveZo.XPlatform.Curves;
using CyveZo.XPlatform.FittingRules.Interfaces;

namespace CyveZo.Fuse2.Pediatrics.ViewModels
{
    public class MeasurementFieldsViewModel : BindableBase, IMeasurementFieldsViewModel
    {
        private ObservableCollection<MeasurementFieldItemViewModel> _MeasurementFields;
        /// <summary>
        /// Receives the edited field, or the first non-null field when Update runs; the argument
        /// can be null, so handlers must allow for it.
        /// </summary>
        public Action<MeasurementFieldItemViewModel> OnMeasurementFieldChanged { get; set; }

        public ObservableCollection<MeasurementFieldItemViewModel> MeasurementFields
        {
            get => _MeasurementFields;
            set => SetProperty(ref _MeasurementFields, value);
        }

        private ISideREMType _SideREMType;
        public ISideREMType SideREMType
        {
            get => _SideREMType;
            set => SetProperty(ref _SideREMType, value);
        }

        public IPediatricsContext PediatricsContext { get; set; }

        public void Initialize()
        {
            VerifyDependenciesAvailable();
            InitializeMeasureFields();
            ListenToMeasurementFieldChanges();
        }

        /// <summary>
        /// Returns null when there is no collection or no field whose frequency matches exactly.
        /// </summary>
        public MeasurementFieldItemViewModel GetMeasurementFieldByFrequency(short frequency)
        {
            return MeasurementFields?.FirstOrDefault(field => field.Frequency == frequency);
        }

        public void Update()
        {
            // Still invokes the callback, with null, when the collection is null or empty.
            OnMeasurementFieldChanged?.Invoke(MeasurementFields?.FirstOrDefault(p => p != null));
        }

        public bool IsEmpty()
        {
            // All is true on an empty collection, so a collection with no fields counts as empty,
            // as does one whose values are all null, empty or whitespace.
            return MeasurementFields == null || MeasurementFields.All(m => string.IsNullOrWhiteSpace(m?.MeasuredValue));
        }

        private void VerifyDependenciesAvailable()
        {
            // These checks run before any field is built, so a missing dependency throws and
            // leaves MeasurementFields as it was.
            if (PediatricsContext == null)
                throw new InvalidOperationException("PediatricsContext does not exist. It must be set before this method can be called");

            if (SideREMType == null)
                throw new InvalidOperationException("SideREMType does not exist. It must be set before this method can be called");
        }

        private void InitializeMeasureFields()
        {
            ObservableCollection<MeasurementFieldItemViewModel> measurementFieldCollection = null;

            // With no frequencies the collection stays null; with frequencies but no stored data
            // for this side and type it is left empty.
            if (PediatricsContext is { Frequencies: not null } && PediatricsContext.Frequencies.Any<short>())
            {
                measurementFieldCollection = new ObservableCollection<MeasurementFieldItemViewModel>();
                RealEarMeasurementData remData = PediatricsContext.GetRealEarMeasurementData(SideREMType);

                if (remData != null)
                {
                    foreach (var frequency in PediatricsContext.Frequencies)
                    {
                        MeasurementFieldItemViewModel measurementFieldItem = new MeasurementFieldItemViewModel(frequency);
                        measurementFieldItem.MeasuredValue = GetMeasuredValueFromFrequency(remData.Measured, frequency);

                        measurementFieldCollection.Add(measurementFieldItem);
                    }
                }
            }

            this.MeasurementFields = measurementFieldCollection;
        }

        private string GetMeasuredValueFromFrequency(DomainCurve measuredCurve, short frequency)
        {
            string measuredValue = string.Empty;
            IPoint point = measuredCurve.CurvePoints.FirstOrDefault(p => p.Frequency == frequency);
            
            // A missing point or a NaN intensity gives an empty string; otherwise the value is
            // rounded half away from zero, so 12.5 gives "13" and -12.5 gives "-13".
            if (point != null && !double.IsNaN(point.Intensity))
                measuredValue = Convert.ToInt32(Math.Round(point.Intensity, MidpointRounding.AwayFromZero)).ToString();

            return measuredValue;
        }

        private void ListenToMeasurementFieldChanges()
        {
            // Removing the handler first keeps a field in the current collection from being
            // subscribed twice, since removing an unsubscribed handler does nothing.
            StopListeningToMeasurementFieldChanges();
            foreach (var measurementField in MeasurementFields ?? Enumerable.Empty<MeasurementFieldItemViewModel>())
                measurementField.PropertyChanged += OnMeasurementFieldPropertyChanged;
        }

        private void StopListeningToMeasurementFieldChanges()
        {
            foreach (var measurementField in MeasurementFields ?? Enumerable.Empty<MeasurementFieldItemViewModel>())
                measurementField.PropertyChanged -= OnMeasurementFieldPropertyChanged;
        }

        private void OnMeasurementFieldPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only MeasuredValue changes are forwarded; the string must match the name the field
            // raises.
            if (e.PropertyName == "MeasuredValue")
                OnMeasurementFieldChanged?.Invoke((sender as MeasurementFieldItemViewModel));
        }

        public void Dispose()
        {
            StopListeningToMeasurementFieldChanges();
        }
    }
}

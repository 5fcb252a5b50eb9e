/*
 * Builds the chart data for one ear. On Initialize it registers its runtime string IDs, loads the
 * frequency axis title and keeps it current across language changes, then fills Curves with the
 * patient's air-conduction audiogram for the ear in Side. A separate handler recomputes
 * ClosedFittingRange from the product's device power levels when an event reports a different
 * side. Side must be set before Initialize, because the audiogram side is read only once, there.
 */
using Prism.Events;
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse3.DomainSupport;
using CyveZo.Fuse3.DomainSupport.Interfaces;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.Fuse3.Shared.Common;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.Curves;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace CyveZo.Fuse2.PhysicalProperties.ViewModels
{
    public class FittingRangeChartViewModel : BaseViewModel
    {
        #region Private Members

        private IFittingAPISessionPropertiesHandler _SessionProperties;
        private IEventAggregator _EventAggregator;
        private IProduct _Product;
        private EarSide _Side;
        private List<FittingRangeValue> _ClosedFittingRange;
        private ObservableCollection<ICurve> _Curves;
        private string _FrequencyTitle;

        #endregion

        #region Constructor

        public FittingRangeChartViewModel(
            IStringServiceManager stringService,
            IFittingAPISessionPropertiesHandler sessionProperties,
            IEventAggregator eventAggregator,
            IProduct product) : 
                base(stringService, null)
        {
            _Product = product;
            _SessionProperties = sessionProperties;
            _EventAggregator = eventAggregator;
        }

        #endregion 

        #region Runtime String Identifiers

        /// <summary>
        /// String IDs handed to the base class's AddStrings in Initialize; the values are lookup
        /// keys for the string service, not display text.
        /// </summary>
        private static class ChartRuntimeStrings
        {
            public const string FrequencyTitle = "2836";
            public const string DecibleTitle = "9893";
        }

        #endregion

        #region Public Properties

        public EarSide Side
        {
            get => _Side;
            set => SetProperty(ref _Side, value);
        }

        public List<FittingRangeValue> ClosedFittingRange
        {
            get => _ClosedFittingRange;
            set => SetProperty(ref _ClosedFittingRange, value);
        }

        public ObservableCollection<ICurve> Curves
        {
            get => _Curves;
            set => SetProperty(ref _Curves, value);
        }

        public string FrequencyTitle
        {
            get { return _FrequencyTitle; }
            set { SetProperty(ref _FrequencyTitle, value); }
        }

        #endregion

        #region Base View Model Override

        public override void Initialize()
        {
            base.Initialize();
            base.AddStrings(typeof(ChartRuntimeStrings ));


            // The handler is subscribed first and then called once directly, so FrequencyTitle is
            // filled at start-up rather than only after the first language change.
            StringService.AfterLanguageChange += StringService_AfterLanguageChange;
            StringService_AfterLanguageChange(this, EventArgs.Empty);

            InitializeAudiogramCurves();
        }

        #endregion 

        #region Helper Methods

        private void InitializeAudiogramCurves()
        {
            // A new collection is created on each call, so the chart starts empty. It stays empty
            // when there is no audiogram or no air-conduction points, and at most one curve is
            // ever added.
            Curves = new ObservableCollection<ICurve>();

            // Any Side other than Right reads the left audiogram; with a null session handler the
            // result is null and no curve is added.
            IAudiogram? patientAudiogram = (Side == EarSide.Right) ? _SessionProperties?.RightAudiogram : _SessionProperties?.LeftAudiogram;
            if (patientAudiogram != null)
            {
                // In-situ audiograms add the converted curve from GetInSituACCurve instead of the
                // raw AirConduction curve. A null AirConduction or CurvePoints makes the lifted
                // count comparison false in both branches.
                if (patientAudiogram.UsingInSituCurves)
                {
                    if (patientAudiogram.AirConduction?.CurvePoints?.Count > 0)
                    {
                        Curves.Add(patientAudiogram.GetInSituACCurve());
                    }
                }
                else
                {
                    if (patientAudiogram.AirConduction?.CurvePoints?.Count > 0)
                    {
                        Curves.Add(patientAudiogram.AirConduction);
                    }
                }
            }
        }
        private void InstrumentConfigurationChangedEventChanged(EventArgs<ObjectName, EarSide> eventArgs)
        {
            //if other product priority is changed
            if (eventArgs.OldValue != _Side)
            {
                // Picks the first calibration whose configuration StringID matches the event's
                // value. If _Product is not a Product, or nothing matches, deviceCalibration is
                // null and is still passed to GetFittingRangeValues.
                DeviceCalibration? deviceCalibration = (_Product as Product)?.DevicePowerLevels?.Where(calibrationI => calibrationI?.DeviceConfigName?.StringID == eventArgs.Value?.StringID)
                                                                                                .FirstOrDefault();
                ClosedFittingRange = _SessionProperties.GetFittingRangeValues(_Product as Product, deviceCalibration);               
            }
        }

        void StringService_AfterLanguageChange(object? sender, EventArgs e)
        {
            // Same ID as ChartRuntimeStrings.FrequencyTitle; assigning through the property
            // notifies the view of the new text.
            FrequencyTitle = StringService.GetStringValueByID("2836");
        }

        #endregion

        #region Dispose Method
        public override void Dispose()
        {
            // Unsubscribing before base disposal keeps the string service from calling into this
            // instance after it is disposed.
            StringService.AfterLanguageChange -= StringService_AfterLanguageChange;

            base.Dispose();
        }

        #endregion
    }
}

/*
 * Combines a chart side-content provider and an instrument side-content provider so each ear side
 * shows both an audiogram chart and a hearing-instrument view. Nearly every member forwards to one
 * or both inner providers, and the class holds only their two references besides three per-side
 * predicate properties. Initialization and product-information updates run the base class first,
 * then the chart provider, then the instrument provider. A calibration change reaches both
 * providers, so instrument configuration and chart fitting ranges are updated from the same
 * calibration.
 */
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse3.Shared.Common.Validation;
using CyveZo.Fuse3.Component.Interfaces;
using CyveZo.Fuse3.DomainSupport;
using CyveZo.Fuse3.DomainSupport.Interfaces;
using CyveZo.Fuse3.Dispatch.Interfaces;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.Curves;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse3.Presentation.Interfaces;
using System;
using System.Threading.Tasks;

namespace CyveZo.Fuse2.StatemachinePresentation.ViewModels
{
    public class AudiogramChartAndInstrumentContentProvider : SideContentProvider, IAudiogramChartAndInstrumentContentProvider
    {
        public Func<EarSide, bool> ShouldAddAudiogramCurvesForSide { get; set; } = (EarSide s) => true;
        public Func<EarSide, bool> ShouldAddInstrumentAudiogramCurvesForSide { get; set; } = (EarSide s) => false;
        public Func<EarSide, bool> ShouldAddFittingRangesForSide { get ; set; } = (EarSide s) => true;

        /// <summary>
        /// Instrument view models are read-only here and always come from the instrument provider,
        /// so they reflect whatever that provider currently holds.
        /// </summary>
        public IHearingInstrumentViewModel LeftInstrumentViewModel => _InstrumentContentProvider.LeftInstrumentViewModel;
        public IHearingInstrumentViewModel RightInstrumentViewModel => _InstrumentContentProvider.RightInstrumentViewModel;

        /// <summary>
        /// The setters write through to the chart provider, so assigning a chart here replaces the
        /// one that provider uses for its own later lookups and updates.
        /// </summary>
        public IChartViewModel LeftChartViewModel { get => _ChartContentProvider.LeftChartViewModel; set => _ChartContentProvider.LeftChartViewModel = value; }
        public IChartViewModel RightChartViewModel { get => _ChartContentProvider.RightChartViewModel; set => _ChartContentProvider.RightChartViewModel = value; }

        public AudiogramChartAndInstrumentContentProvider(ISideViewModel rightSideViewModel, 
                                                          ISideViewModel leftSideViewModel, 
                                                          IComponentFactory componentFactory,
                                                          IInstrumentSideContentProvider instrumentSideContentProvider,
                                                          IAudiogramChartSideContentProvider audiogramSideContentProvider) 
            : base(rightSideViewModel, leftSideViewModel, componentFactory)
        {
            // Both inner providers are required, and the check runs before either is stored, so a
            // constructed instance never holds a null provider.
            ArgumentValidator.VerifyParamsNonNull(instrumentSideContentProvider, audiogramSideContentProvider);

            _InstrumentContentProvider = instrumentSideContentProvider;
            _ChartContentProvider = audiogramSideContentProvider;
        }

        protected override void AddSideContents(EarSide side)
        {
            // The base contents are added first, then the chart, then the instrument view model,
            // in that call order on the same side view model.
            base.AddSideContents(side);
       
            var sideViewModel = GetSideViewModel(side);

            sideViewModel.AddContent(_ChartContentProvider.GetSideChartViewModel(side));
            sideViewModel.AddContent(_InstrumentContentProvider.GetInstrumentViewModel(side));          
        }

        public IChartViewModel GetSideChartViewModel(EarSide side)
        {
            return _ChartContentProvider.GetSideChartViewModel(side);
        }

        /// <summary>
        /// A calibration change affects both views: the instrument provider updates its
        /// configuration and the chart provider updates fitting ranges from the same calibration.
        /// </summary>
        public void UpdateConfigurationForSide(EarSide side, IDeviceCalibration calibration)
        {
            _InstrumentContentProvider.UpdateConfigurationForSide(side, calibration);
            _ChartContentProvider.UpdateFittingRangesForSide(side, calibration);
        }

        public void UpdatePhysicalPropertiesForSide(EarSide side, PhysicalProperties physicalProperties)
        {
            _InstrumentContentProvider.UpdatePhysicalPropertiesForSide(side, physicalProperties);
        }

        public override async Task InitializeAsync(EarSide side, 
                                                   ObjectName title, 
                                                   ProductInformation productInformation,
                                                   ObjectName serialNumberTitle = null,
                                                   ObjectName firmwareVersionTitle = null)
        {
            // Each step is awaited before the next starts, so the chart provider initializes only
            // after the base has set up the side, and the instrument provider only after the chart
            // provider.
            await base.InitializeAsync(side, title, productInformation, serialNumberTitle, firmwareVersionTitle);
            await _ChartContentProvider.InitializeAsync(side, productInformation);
            await _InstrumentContentProvider.InitializeAsync(side, productInformation);
        }

        public override void SetProductInformation(EarSide side, ProductInformation productInformation)
        {
            // Same order as initialization: base, then chart, then instrument, all receiving the
            // same product information.
            base.SetProductInformation(side, productInformation);
            
            _ChartContentProvider.SetProductInformation(side, productInformation);
            _InstrumentContentProvider.SetProductInformation(side, productInformation);
        }

        public IAudiogramChartViewModel GetAudiogramChartViewModel(EarSide side)
        {
            return _ChartContentProvider.GetAudiogramChartViewModel(side);
        }

        public IHearingInstrumentViewModel GetInstrumentViewModel(EarSide side)
        {
            return _InstrumentContentProvider.GetInstrumentViewModel(side);
        }

        /// <summary>
        /// Assigned once in the constructor and never replaced; every forwarding member depends on
        /// them.
        /// </summary>
        private IAudiogramChartSideContentProvider _ChartContentProvider;
        private IInstrumentSideContentProvider _InstrumentContentProvider;

        /// <summary>
        /// Updates only the chart's fitting ranges and leaves instrument configuration unchanged,
        /// unlike UpdateConfigurationForSide.
        /// </summary>
        public void UpdateFittingRangesForSide(EarSide side, IDeviceCalibration deviceCalibration)
        {
            _ChartContentProvider.UpdateFittingRangesForSide(side, deviceCalibration);
        }
    }
}

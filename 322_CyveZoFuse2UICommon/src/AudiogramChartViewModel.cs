/*
 * Chart view model that keeps a closed and an open fitting-range list next to the curves it
 * inherits, and sets IsEnabled whenever either range list has entries or the inherited curve check
 * passes. Callers supply ranges through UpdateClosedFittingRange and UpdateOpenFittingRange. Each
 * of these replaces the stored list and then recomputes IsEnabled. Initialize and InitializeAsync
 * each run the base step once, using separate flags. Dispose acts only if one of those flags is
 * set.
 */
namespace CyveZo.Fuse2.UICommon
{
    using CyveZo.XPlatform.Curves;
    using CyveZo.Fuse3.DomainSupport;
    using System.Collections.Generic;
    using CyveZo.Fuse2.StringService.Interfaces;
    using System.Threading.Tasks;
    using System;

    public class AudiogramChartViewModel : ChartViewModel, IAudiogramChartViewModel
    {
        public const double AUDIOGRAM_MAXIMUM_Y = 120.0; // Maximum value of Y-axis of audiogram in units of dB
        public const double AUDIOGRAM_MINIMUM_Y = -10.0; // Minimum value of Y-axis of audiogram in units of dB

        #region Private Fields
        private List<FittingRangeValue> _ClosedFittingRange;
        private List<FittingRangeValue> _OpenFittingRange;
        #endregion Private Fields

        #region Public Properties

        /// <summary>
        /// The setter is private, so this list changes only through UpdateClosedFittingRange, and
        /// SetProperty handles the change.
        /// </summary>
        public List<FittingRangeValue> ClosedFittingRange
        {
            get { return _ClosedFittingRange; }
            private set { SetProperty(ref _ClosedFittingRange, value); }
        }

        public List<FittingRangeValue> OpenFittingRange
        {
            get { return _OpenFittingRange; }
            private set { SetProperty(ref _OpenFittingRange, value); }
        }
        #endregion Public Properties

        #region Constructors
        public AudiogramChartViewModel() : this(null){}

        public AudiogramChartViewModel(IStringServiceManager stringServiceManager)
            : base(stringServiceManager)
        {
        }
        #endregion Constructors

        #region Overrides Methods
        public override void Initialize()
        {
            if (!IsInitialized)
            {
                base.Initialize();
                IsInitialized = true;
            }
        }

        public override async Task InitializeAsync()
        {
            if (!IsInitializedAsync)
            {
                await base.InitializeAsync();
                IsInitializedAsync = true;
            }

        }

        /// <summary>
        /// The lists are the instances callers passed in, not copies, so clearing them here also
        /// empties the caller's lists.
        /// </summary>
        public override void Dispose()
        {
            if (IsInitialized || IsInitializedAsync)
            {
                OpenFittingRange?.Clear();
                ClosedFittingRange?.Clear();

                base.Dispose();
            }
        }

        #endregion Overrides Methods

        #region Private Methods
        protected bool IsValidFittingRangeValues(List<FittingRangeValue> fittingRangeValues)
        {
            // Null and empty lists both count as invalid. A list with a single value counts as
            // valid.
            return fittingRangeValues != null && fittingRangeValues.Count > 0;
        }

        protected override void UpdateIsEnabled()
        {
            // For example, if the closed range is empty, the open range is null and the curve
            // check passes, IsEnabled is true. It is false only when all three sources fail.
            IsEnabled = IsValidFittingRangeValues(ClosedFittingRange) || IsValidFittingRangeValues(OpenFittingRange) || IsValidCurve(Curves);
        }

        /// <summary>
        /// Stores the caller's reference as given. Null is accepted and simply makes this source
        /// count as invalid in UpdateIsEnabled.
        /// </summary>
        public void UpdateClosedFittingRange(List<FittingRangeValue> fittingRangeValues)
        {
            ClosedFittingRange = fittingRangeValues;
            UpdateIsEnabled();
        }

        public void UpdateOpenFittingRange(List<FittingRangeValue> fittingRangeValues)
        {
            OpenFittingRange = fittingRangeValues;
            UpdateIsEnabled();
        }
        #endregion Private Methods

    }
}

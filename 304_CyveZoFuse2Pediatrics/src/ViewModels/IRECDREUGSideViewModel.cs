/*
 * Contract for one ear's panel. It groups the chart, options, conditions and measurement fields
 * view models under one SideREMType and shared context, and reports user input through a callback.
 */
using System;

using CyveZo.Fuse2.Pediatrics.Support;
using CyveZo.Fuse2.UICommon;
using CyveZo.XPlatform.Curves;

namespace CyveZo.Fuse2.Pediatrics.ViewModels
{
    public interface IRECDREUGSideViewModel : IBaseViewModel
    {
        #region Properties

        IChartViewModel ChartViewModel { get; set; }

        IOptionsViewModel OptionsViewModel { get; set; }

        IConditionsViewModel ConditionsViewModel { get; set; }

        IMeasurementFieldsViewModel MeasurementFieldsViewModel { get; set; }

        ISideREMType SideREMType { get; set; }

        IPediatricsContext RegionContext { get; set; }

        Action<ISideREMType> OnUserInputChanged { get; set; }

        #endregion
    }
}

/*
 * View model for one test side, holding its header, program box, title and product information,
 * and releasable through Dispose.
 */
using System;
using CyveZo.Fuse2.StatemachinePresentation.ViewModels;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse3.Component.Interfaces;
using CyveZo.Fuse3.Pattern.Interfaces;
using CyveZo.XPlatform.Common;

namespace CyveZo.Fuse2.HITest
{
    public interface ITestSideViewModel : IBaseViewModel, IDisposable
    {
        IInstrumentHeaderViewModel InstrumentHeaderViewModel { get; }
        IObjectItemsViewModel ProgramBox { get; }
        /// <summary>
        /// Takes an untyped object, so the view model itself decides what content it accepts.
        /// </summary>
        void AddPrograms(object content);
        void SetTitle(ObjectName title);
        void SetProductInformation(ProductInformation productInformation);
        ProductInformation GetProductInformation();
    }
}

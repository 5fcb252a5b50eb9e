/*
 * View model exposing a settable, observable collection of device specifications, and disposable
 * through IDisposable.
 */
using System;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse3.DomainSupport;
using System.Collections.ObjectModel;

namespace CyveZo.Fuse2.HITest.ViewModels.Interfaces
{
    public interface ITestDeviceSpecificationViewModel : IBaseViewModel, IDisposable
    {
        public ObservableCollection<Specification> Specifications { get; set; }
    }
}

/*
 * A view model exposing a settable function that supplies an item template selector as an object.
 */
using CyveZo.Fuse3.Presentation.Interfaces;
using System;

namespace CyveZo.Fuse2.ExpressFit.ViewModels.Interfaces
{
    public interface IPhysicalPropertiesViewModel : IBaseViewModel, IStringServiceViewModel
    {
        Func<object> ItemTemplateSelectorFunction { get; set; }
    }
}

/*
 * Contract exposing a gettable, settable ItemTemplateSelectorFunction delegate that returns
 * object.
 */
using System;

namespace CyveZo.Fuse2.Reconfiguration.ViewModels.Interfaces
{
    public interface IPhysicalPropertiesViewModel
    {
        Func<object> ItemTemplateSelectorFunction
        {
            get; set;
        }
    }
}

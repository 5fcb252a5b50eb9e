/*
 * Extends the base view model with a settable parameterless function that returns the item
 * template selector object.
 */
using System;
using CyveZo.Fuse3.Presentation.Interfaces;

namespace CyveZo.Fuse2.StatemachinePresentation.Interfaces
{
   public interface IPhysicalPropertiesBaseViewModel : IBaseViewModel
   {
      Func<object> ItemTemplateSelectorFunction { get; set; }
   }
}

/*
 * Extends the base view model with disposal and a settable function that returns the item template
 * selector object.
 */
using System;
using CyveZo.Fuse3.Presentation.Interfaces;

namespace CyveZo.Fuse2.StatemachinePresentation.ViewModels
{
   public interface IDFSUpdateDomesViewModel : IBaseViewModel, IDisposable
   {
      Func<object> ItemTemplateSelectorFunction { get; set; }
   }
}

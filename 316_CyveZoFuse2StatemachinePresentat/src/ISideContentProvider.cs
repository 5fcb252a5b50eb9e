/*
 * Declares a disposable provider of per-side content: left and right connection side view models,
 * an items view model, a center snackbar and a shadow flag. Initialization is asynchronous, either
 * for everything or for one side with product information. The one-side form also accepts an
 * optional title, serial number title and firmware version title. Titles and product information
 * can be set and read per side later.
 */
using System;
using System.Threading.Tasks;
using CyveZo.Fuse3.Component.Interfaces;
using CyveZo.Fuse3.Material.WPF;
using CyveZo.XPlatform.Common;

namespace CyveZo.Fuse2.StatemachinePresentation.ViewModels;

public interface ISideContentProvider : IDisposable
{
   ISideViewModel RightConnectionSideViewModel { get; }
   ISideViewModel LeftConnectionSideViewModel { get; }
   IObjectItemsViewModel ItemsViewModel { get; }
   MaterialSnackbar CenterSnackBar { get; set; }
   bool ShowShadowOnItems { get; set; }
   ISideViewModel GetSideViewModel(EarSide side);
   Task InitializeAsync();
   Task InitializeAsync(EarSide side, ProductInformation productInformation);

   Task InitializeAsync(EarSide side, ObjectName title, ProductInformation productInformation,
      ObjectName serialNumberTitle = null, ObjectName firmwareVersionTitle = null);

   void SetTitle(EarSide side, ObjectName title);
   void SetProductInformation(EarSide side, ProductInformation productInformation);
   ProductInformation GetProductInformation(EarSide side);
}

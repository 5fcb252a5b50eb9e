/*
 * Narrow show-dialog contract. ShowAsync reports through an async result callback and
 * ShowDialogAsync through an updateDialogResult action, and both take a window name and Unity
 * resolver overrides for the view.
 */
namespace CyveZo.Fuse3.Dialogs.Interfaces.PrismFork
{
  using System;
  using System.Threading.Tasks;

  using global::Prism.Services.Dialogs;

  using Unity.Resolution;

  public interface IDialogServiceFork
  {
    Task ShowAsync(string name, IDialogParameters parameters, Func<IDialogResult, Task> callback, string windowName = null, params ResolverOverride[] viewOverrides);

    Task ShowDialogAsync(string name, IDialogParameters parameters, Action<IDialogResult> updateDialogResult, string windowName = null,
        params ResolverOverride[] viewOverrides);
  }
}

/*
 * Contract for an asynchronous dialog service built on Prism dialogs, with Unity resolver
 * overrides for the view. A dialog is either shown without waiting or awaited for its
 * IDialogResult. After that it is addressed by a string dialog id to update its title, check
 * whether it is open, look it up or ask it to close.
 */
namespace CyveZo.Fuse3.Dialogs.Interfaces
{
  using System;
  using System.Collections.Generic;
  using System.Threading.Tasks;

  using Presentation.Interfaces.Events;

  using Prism.Services.Dialogs;

  using Unity.Resolution;

  public interface ICyveZoDialogService
  {
    /// <summary>
    /// ShowAsync takes a result callback instead of returning the result. Its blur default is
    /// false, while ShowDialogAsync defaults to true.
    /// </summary>
    Task ShowAsync(string name, IDialogParameters parameters = null, Func<IDialogResult, Task> callback = null,
                   bool isBlur = false, string windowName = null, string automationId = null, bool forceShow = false,
                   params ResolverOverride[] viewOverrides);

    Task<IDialogResult> ShowDialogAsync(string name, IDialogParameters parameters = null,
                                        bool isBlur = true, string windowName = null, string automationId = null, bool isForceShow = false,
                                        params ResolverOverride[] viewOverrides);

    Task UpdateDialogTitleAsync(object title, string dialogId = null);

    Task<bool> IsDialogOpenAsync(string dialogId = null);

    Task RaiseRequestCloseDialogAsync(string dialogId, IDialogResult dialogResult = null);

    /// <summary>
    /// The dialog ids passed in here are left open.
    /// </summary>
    Task RaiseRequestCloseAllDialogsAsync(params string[] excludedDialogIds);

    Task<int> GetTotalDialogsOpenedAsync();

    Task<IList<string>> GetDialogsOpenedAsync();

    Task<object> GetDialogByIdAsync(string dialogId);

    Task ActualRaiseRequestCloseDialogAsync(string dialogId, IDialogResult dialogResult = null,
                                            EventHandler<RequestCloseEventArgs> closeHandler = null);
  }

  public enum Prism8DialogStyle
  {
    Default,
    Primary,
    Secondary,
    SecondaryNoTitle
  }
}

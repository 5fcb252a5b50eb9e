namespace CyveZo.Fuse3.Dialogs.Interfaces.PrismFork;

using Fuse3.Presentation.Interfaces;

using global::Prism.Services.Dialogs;

/// <summary>
/// Helpers on Prism dialog windows.
/// </summary>
public static class IDialogWindowForkExtensions
{
  /// <summary>
  /// Returns null when the window's DataContext is not an ICyveZoDialogAware.
  /// </summary>
  public static ICyveZoDialogAware GetDialogViewModel(this IDialogWindow dialogWindow)
  {
    return dialogWindow.DataContext as ICyveZoDialogAware;
  }
}

/*
 * Lazily builds WPF routed UI commands and caches each one in a private static field. Each
 * property getter checks its field, calls CreateCommand by reference on first access, and returns
 * that same instance on later reads, so every binding and gesture attaches to one shared object.
 * All commands except the help one carry a Ctrl+Shift+Alt key chord.
 */
using CyveZo.XPlatform.Common;

using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows.Input;

namespace CyveZo.Fuse2.JALLERIX.Support;

[SuppressMessage("Microsoft.Design", "CA1056: Avoid Uri properties")]
public static class UICommands
{
  public static RoutedUICommand OpenDomainViewerDialogCommand
  {
    get
    {
      if (_OpenDomainViewerDialogCommand == null)
      {
        // On the first read, for example, this creates a command with text
        // "_OpenDomainViewerDialogCommand", name "OpenDomainViewerDialogCommand" and chord
        // Ctrl+Shift+Alt+D; later reads skip creation.
        CreateCommand(ref _OpenDomainViewerDialogCommand, "_OpenDomainViewerDialogCommand", "OpenDomainViewerDialogCommand", new KeyGesture(Key.D, ModifierKeys.Control | ModifierKeys.Shift | ModifierKeys.Alt));
      }

      return _OpenDomainViewerDialogCommand;
    }
  }

  public static RoutedUICommand OpenDFSLogCommand
  {
    get
    {
      if (_OpenDFSLogCommand == null)
      {
        CreateCommand(ref _OpenDFSLogCommand, "_OpenDFSLogCommand", "OpenDFSLogCommand", new KeyGesture(Key.L, ModifierKeys.Control | ModifierKeys.Shift | ModifierKeys.Alt));
      }

      return _OpenDFSLogCommand;
    }
  }

  public static RoutedUICommand OpenThemingWindowCommand
  {
    get
    {
      if (_OpenThemingWindowCommand == null)
      {
        CreateCommand(ref _OpenThemingWindowCommand, "_OpenThemingWindowCommand", "OpenThemingWindowCommand", new KeyGesture(Key.F, ModifierKeys.Control | ModifierKeys.Shift | ModifierKeys.Alt));
      }

      return _OpenThemingWindowCommand;
    }
  }

  public static RoutedUICommand OpenHelpCommand
  {
    get
    {
      if (_OpenHelpCommand == null)
      {
        // A null gesture sends CreateCommand down its no-gesture branch, so this command has no
        // keyboard shortcut.
        CreateCommand(ref _OpenHelpCommand, "_OpenHelpCommand", "OpenHelpCommand", null);
      }

      return _OpenHelpCommand;
    }
  }

  public static RoutedUICommand OpenControlPanelCommand
  {
    get
    {
      if (_OpenControlPanelCommand == null)
      {
        CreateCommand(ref _OpenControlPanelCommand, "_OpenControlPanelCommand", "OpenControlPanelCommand", new KeyGesture(Key.C, ModifierKeys.Control | ModifierKeys.Shift | ModifierKeys.Alt));
      }

      return _OpenControlPanelCommand;
    }
  }

  public static RoutedUICommand OpenHiddenMuteCommand
  {
    get
    {
      if (_OpenHiddenMuteCommand == null)
      {
        CreateCommand(ref _OpenHiddenMuteCommand, "_OpenHiddenMuteCommand", "OpenHiddenMuteCommand", new KeyGesture(Key.M, ModifierKeys.Control | ModifierKeys.Shift | ModifierKeys.Alt));
      }

      return _OpenHiddenMuteCommand;
    }
  }

  public static RoutedUICommand OpenTargetAndResponseViewerCommand
  {
    get
    {
      if (_OpenTargetAndResponseViewerCommand == null)
      {
        CreateCommand(ref _OpenTargetAndResponseViewerCommand, "_OpenTargetAndResponseViewerCommand", "OpenTargetAndResponseViewerCommand", new KeyGesture(Key.T, ModifierKeys.Control | ModifierKeys.Shift | ModifierKeys.Alt));
      }

      return _OpenTargetAndResponseViewerCommand;
    }
  }

  /// <summary>
  /// Fills the referenced field only while it is still null, so a repeated call leaves an existing
  /// command untouched; text and name are stored as given, and the owner type is RoutedUICommand
  /// itself.
  /// </summary>
  private static void CreateCommand(ref RoutedUICommand command, string text, string name, KeyGesture keys)
  {
    if (command == null)
    {
      if (keys != null)
      {
        // Putting the gesture in the command's own InputGestureCollection lets the chord invoke it
        // wherever a CommandBinding handles it, without a separate KeyBinding.
        var commandCollection = new InputGestureCollection();
        commandCollection.Add(keys);

        command = new RoutedUICommand(text, name, typeof(RoutedUICommand), commandCollection);
      }
      else
      {
        command = new RoutedUICommand(text, name, typeof(RoutedUICommand));
      }
    }
  }

  /// <summary>
  /// Each backing field stays null until its property is first read.
  /// </summary>
  private static RoutedUICommand _OpenDomainViewerDialogCommand;
  private static RoutedUICommand _OpenDFSLogCommand;
  private static RoutedUICommand _OpenThemingWindowCommand;
  private static RoutedUICommand _OpenHelpCommand;
  private static RoutedUICommand _OpenControlPanelCommand;
  private static RoutedUICommand _OpenHiddenMuteCommand;
  private static RoutedUICommand _OpenTargetAndResponseViewerCommand;
}

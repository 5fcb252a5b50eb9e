/*
 * Registers the dialog service, its forked service, the dialog windows, and the message and
 * progress dialogs with the Prism container, and logs when the module is initialized.
 * RegisterDialogWindow sets the default window, and the other windows are keyed by DialogNames
 * entries so callers can choose one by name. RegisterTypes also queues a background dispatcher
 * task. That task uses reflection on a WPF framework type to mark a private static cache invalid
 * and then calls its getter to refill it; any exception there is ignored.
 */
using System;
using System.Reflection;
using System.Windows;
using System.Windows.Media;
using CyveZo.Fuse3.Dialogs.Interfaces;
using CyveZo.Fuse3.Dialogs.Interfaces.PrismFork;
using CyveZo.Fuse3.Material.Views.Dialogs;
using CyveZo.XPlatform.Logging.Interfaces;
using Prism.Ioc;
using Prism.Modularity;
using Prism.Mvvm;
using Prism.Services.Dialogs;

namespace CyveZo.Fuse3.Dialogs.WPF
{
    public class DialogModule : IModule
    {
        /// <summary>
        /// May be null; OnInitialized logs only when a logger was supplied.
        /// </summary>
        private readonly ILogger _Logger;

        public DialogModule(ILogger logger)
        {
            _Logger = logger;
        }

        public void RegisterTypes(IContainerRegistry containerRegistry)
        {
            containerRegistry.Register<ICyveZoDialogService, CyveZoDialogService>();
            containerRegistry.Register<IDialogServiceFork, DialogServiceFork>();
            // The windows the dialog service shows dialogs in: the default one and those callers name.
            containerRegistry.RegisterDialogWindow<DialogWindow>();
            containerRegistry.Register<IDialogWindow, PrimaryModalessDialogWindow>(DialogNames.PrimaryModalessDialogWindow);
            containerRegistry.Register<IDialogWindow, SecondaryHiddenTitleModalDialogWindow>(DialogNames.SecondaryHiddenTitleModalDialogWindow);
            containerRegistry.Register<IDialogWindow, HiddenRendererDialogWindow>(DialogNames.HiddenRendererDialogWindow);
            // The dialogs callers show by name, each view wired to its view model.
            ViewModelLocationProvider.Register<MessageView, MessageViewModel>();
            ViewModelLocationProvider.Register<ProgressView, ProgressViewModel>();
            containerRegistry.RegisterDialog<MessageView>(DialogNames.MessageView);
            containerRegistry.RegisterDialog<ProgressView>(DialogNames.ProgressView);
            // Runs later, at Background priority, after the queued work of higher priority on the
            // application dispatcher.
            Application.Current.Dispatcher.BeginInvoke(() =>
            {
                const string dependency_name = "PresentationCore";
                try
                {
                    // The ProgID lookup returns null when no COM class has that name. In that case
                    // the type is looked up by the same name in the assembly that defines
                    // VisualTreeHelper.
                    var type = Type.GetTypeFromProgID(dependency_name);
                    if (type == null)
                    { type = typeof(VisualTreeHelper).GetTypeInfo().Assembly.GetType(dependency_name); }
                    // Each step stops quietly when a field or method is not found. The getter is
                    // looked up under two names and invoked with a single argument of 0.
                    var field = type.GetField("_smallCaptionHeight", BindingFlags.NonPublic | BindingFlags.Static);
                    if (field != null)
                    {
                        var cacheField = field.GetValue(null);
                        var updateField = type.GetField("_cacheValid", BindingFlags.NonPublic | BindingFlags.Static);
                        if (updateField != null)
                        {
                            updateField.SetValue(null, false);
                            var getCachedSmallCaptionSizeAndFlagsMethod = type.GetMethod("GetCachedSmallCaptionSizeAndFlags", BindingFlags.NonPublic | BindingFlags.Static)
                                                    ?? type.GetMethod("GetCachedSmallCaptionSize", BindingFlags.NonPublic | BindingFlags.Static);
                            getCachedSmallCaptionSizeAndFlagsMethod?.Invoke(null, new object[] { 0 });
                        }
                    }
                }
                catch { }
            }, System.Windows.Threading.DispatcherPriority.Background);
        }

        public void OnInitialized(IContainerProvider containerProvider)
        {
            _Logger?.Log("DialogModule loaded successfully", Category.Info);
        }
    }
}

// Stand-in for Prism (Prism.Wpf): Prism.Services.Dialogs, the dialog service that shows a dialog view in a window and returns its result.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using Prism.Common;
using Prism.Ioc;
using Prism.Mvvm;

namespace Prism.Services.Dialogs
{
    public enum ButtonResult
    {
        Abort = 3,
        Cancel = 2,
        Ignore = 5,
        No = 7,
        None = 0,
        OK = 1,
        Retry = 4,
        Yes = 6
    }

    public interface IDialogParameters
    {
        void Add(string key, object value);

        bool ContainsKey(string key);

        int Count { get; }

        IEnumerable<string> Keys { get; }

        T GetValue<T>(string key);

        IEnumerable<T> GetValues<T>(string key);

        bool TryGetValue<T>(string key, out T value);
    }

    public class DialogParameters : ParametersBase, IDialogParameters
    {
        public DialogParameters()
        {
        }

        public DialogParameters(string query) : base(query)
        {
        }
    }

    public interface IDialogResult
    {
        IDialogParameters Parameters { get; }

        ButtonResult Result { get; }
    }

    public class DialogResult : IDialogResult
    {
        public DialogResult()
        {
        }

        public DialogResult(ButtonResult result)
        {
            Result = result;
        }

        public DialogResult(ButtonResult result, IDialogParameters parameters)
        {
            Result = result;
            Parameters = parameters;
        }

        public IDialogParameters Parameters { get; private set; } = new DialogParameters();

        public ButtonResult Result { get; private set; } = ButtonResult.None;
    }

    /// <summary>A dialog's view model: it may refuse to close, and asks its window to close with a result.</summary>
    public interface IDialogAware
    {
        bool CanCloseDialog();

        void OnDialogClosed();

        void OnDialogOpened(IDialogParameters parameters);

        string Title { get; }

        event Action<IDialogResult> RequestClose;
    }

    /// <summary>The window a dialog is shown in.</summary>
    public interface IDialogWindow
    {
        object Content { get; set; }

        void Close();

        Window Owner { get; set; }

        void Show();

        bool? ShowDialog();

        object DataContext { get; set; }

        event RoutedEventHandler Loaded;

        event EventHandler Closed;

        event CancelEventHandler Closing;

        IDialogResult Result { get; set; }

        Style Style { get; set; }
    }

    /// <summary>The plain dialog window.</summary>
    public class DialogWindow : Window, IDialogWindow
    {
        public IDialogResult Result { get; set; }
    }

    /// <summary>Attached properties a dialog view sets on the window it is shown in.</summary>
    public static class Dialog
    {
        public static readonly DependencyProperty WindowStyleProperty = DependencyProperty.RegisterAttached(
            "WindowStyle", typeof(Style), typeof(Dialog), new PropertyMetadata(null));

        public static readonly DependencyProperty WindowStartupLocationProperty = DependencyProperty.RegisterAttached(
            "WindowStartupLocation", typeof(WindowStartupLocation), typeof(Dialog), new UIPropertyMetadata(OnWindowStartupLocationChanged));

        public static Style GetWindowStyle(DependencyObject obj) => (Style)obj.GetValue(WindowStyleProperty);

        public static void SetWindowStyle(DependencyObject obj, Style value) => obj.SetValue(WindowStyleProperty, value);

        public static WindowStartupLocation GetWindowStartupLocation(DependencyObject obj) => (WindowStartupLocation)obj.GetValue(WindowStartupLocationProperty);

        public static void SetWindowStartupLocation(DependencyObject obj, WindowStartupLocation value) => obj.SetValue(WindowStartupLocationProperty, value);

        private static void OnWindowStartupLocationChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            if (sender is Window window)
                window.WindowStartupLocation = (WindowStartupLocation)e.NewValue;
        }
    }

    public interface IDialogService
    {
        void Show(string name, IDialogParameters parameters, Action<IDialogResult> callback);

        void ShowDialog(string name, IDialogParameters parameters, Action<IDialogResult> callback);
    }

    /// <summary>Builds the named dialog view, shows it in a dialog window, and hands its result to the callback when it closes.</summary>
    public class DialogService : IDialogService
    {
        private readonly IContainerExtension _containerExtension;

        public DialogService(IContainerExtension containerExtension)
        {
            _containerExtension = containerExtension;
        }

        public void Show(string name, IDialogParameters parameters, Action<IDialogResult> callback) =>
            ShowDialogInternal(name, parameters, callback, false);

        public void ShowDialog(string name, IDialogParameters parameters, Action<IDialogResult> callback) =>
            ShowDialogInternal(name, parameters, callback, true);

        private void ShowDialogInternal(string name, IDialogParameters parameters, Action<IDialogResult> callback, bool isModal)
        {
            parameters ??= new DialogParameters();
            var dialogWindow = CreateDialogWindow();
            ConfigureDialogWindowEvents(dialogWindow, callback);
            ConfigureDialogWindowContent(name, dialogWindow, parameters);
            if (isModal)
                dialogWindow.ShowDialog();
            else
                dialogWindow.Show();
        }

        protected virtual IDialogWindow CreateDialogWindow() =>
            _containerExtension.IsRegistered(typeof(IDialogWindow)) ? _containerExtension.Resolve<IDialogWindow>() : new DialogWindow();

        protected virtual void ConfigureDialogWindowContent(string dialogName, IDialogWindow window, IDialogParameters parameters)
        {
            if (!(_containerExtension.Resolve(typeof(object), dialogName) is FrameworkElement dialogContent))
                throw new NullReferenceException("A dialog's content must be a FrameworkElement.");
            if (dialogContent.DataContext == null && ViewModelLocator.GetAutoWireViewModel(dialogContent) == null)
                ViewModelLocator.SetAutoWireViewModel(dialogContent, true);
            if (!(dialogContent.DataContext is IDialogAware viewModel))
                throw new NullReferenceException("A dialog's view model must implement IDialogAware.");

            var windowStyle = Dialog.GetWindowStyle(dialogContent);
            if (windowStyle != null)
                window.Style = windowStyle;
            window.Content = dialogContent;
            window.DataContext = viewModel;
            if (window.Owner == null && Application.Current?.MainWindow != window as Window)
                window.Owner = Application.Current?.Windows.OfType<Window>().FirstOrDefault(w => w.IsActive) ?? Application.Current?.MainWindow;
            if (window is Window realWindow)
                realWindow.Title = viewModel.Title;

            MvvmHelpers.ViewAndViewModelAction<IDialogAware>(viewModel, d => d.OnDialogOpened(parameters));
        }

        protected virtual void ConfigureDialogWindowEvents(IDialogWindow dialogWindow, Action<IDialogResult> callback)
        {
            Action<IDialogResult> requestCloseHandler = null;
            requestCloseHandler = result =>
            {
                dialogWindow.Result = result;
                dialogWindow.Close();
            };

            RoutedEventHandler loadedHandler = null;
            loadedHandler = (o, e) =>
            {
                dialogWindow.Loaded -= loadedHandler;
                ((IDialogAware)dialogWindow.DataContext).RequestClose += requestCloseHandler;
            };
            dialogWindow.Loaded += loadedHandler;

            CancelEventHandler closingHandler = null;
            closingHandler = (o, e) =>
            {
                if (!((IDialogAware)dialogWindow.DataContext).CanCloseDialog())
                    e.Cancel = true;
            };
            dialogWindow.Closing += closingHandler;

            EventHandler closedHandler = null;
            closedHandler = (o, e) =>
            {
                dialogWindow.Closed -= closedHandler;
                dialogWindow.Closing -= closingHandler;
                var aware = (IDialogAware)dialogWindow.DataContext;
                aware.RequestClose -= requestCloseHandler;
                aware.OnDialogClosed();
                callback?.Invoke(dialogWindow.Result ?? new DialogResult());
                dialogWindow.DataContext = null;
                dialogWindow.Content = null;
            };
            dialogWindow.Closed += closedHandler;
        }
    }
}

// Stand-in for Prism (Prism.Core / Prism.Wpf): Prism.Mvvm, the bindable base class and the view model locator.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using Prism.Ioc;

namespace Prism.Mvvm
{
    /// <summary>Base for models that tell bindings when a property changes.</summary>
    public abstract class BindableBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>Sets the field and raises PropertyChanged, unless the value is already there.</summary>
        protected virtual bool SetProperty<T>(ref T storage, T value, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(storage, value))
                return false;
            storage = value;
            RaisePropertyChanged(propertyName);
            return true;
        }

        /// <summary>As SetProperty, and runs onChanged after the change is announced.</summary>
        protected virtual bool SetProperty<T>(ref T storage, T value, Action onChanged, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(storage, value))
                return false;
            storage = value;
            onChanged?.Invoke();
            RaisePropertyChanged(propertyName);
            return true;
        }

        protected void RaisePropertyChanged([CallerMemberName] string propertyName = null) =>
            OnPropertyChanged(new PropertyChangedEventArgs(propertyName));

        protected virtual void OnPropertyChanged(PropertyChangedEventArgs args) => PropertyChanged?.Invoke(this, args);

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null) =>
            OnPropertyChanged(new PropertyChangedEventArgs(propertyName));
    }

    /// <summary>Finds the view model type for a view type: Views.XView -> ViewModels.XViewModel.</summary>
    public static class ViewModelLocationProvider
    {
        private static readonly Dictionary<string, Type> _typeMappings = new Dictionary<string, Type>();
        private static Func<Type, object> _defaultViewModelFactory = t => Activator.CreateInstance(t);
        private static Func<Type, Type> _defaultViewTypeToViewModelTypeResolver = DefaultViewTypeToViewModel;

        public static void SetDefaultViewModelFactory(Func<Type, object> factory) => _defaultViewModelFactory = factory;

        public static void SetDefaultViewTypeToViewModelTypeResolver(Func<Type, Type> resolver) => _defaultViewTypeToViewModelTypeResolver = resolver;

        public static void Register<TView, TViewModel>() => _typeMappings[typeof(TView).ToString()] = typeof(TViewModel);

        public static void Register(string viewTypeName, Type viewModelType) => _typeMappings[viewTypeName] = viewModelType;

        public static void AutoWireViewModelChanged(object view, Action<object, object> setDataContextCallback)
        {
            if (!_typeMappings.TryGetValue(view.GetType().ToString(), out var viewModelType))
                viewModelType = _defaultViewTypeToViewModelTypeResolver(view.GetType());
            if (viewModelType == null)
                return;
            setDataContextCallback(view, _defaultViewModelFactory(viewModelType));
        }

        private static Type DefaultViewTypeToViewModel(Type viewType)
        {
            var viewName = viewType.FullName.Replace(".Views.", ".ViewModels.");
            var suffix = viewName.EndsWith("View", StringComparison.Ordinal) ? "Model" : "ViewModel";
            var assemblyName = viewType.Assembly.FullName;
            return Type.GetType($"{viewName}{suffix}, {assemblyName}");
        }
    }

    /// <summary>The attached property that wires a view to its view model.</summary>
    public static class ViewModelLocator
    {
        public static readonly DependencyProperty AutoWireViewModelProperty = DependencyProperty.RegisterAttached(
            "AutoWireViewModel", typeof(bool?), typeof(ViewModelLocator), new PropertyMetadata(null, AutoWireViewModelChanged));

        public static bool? GetAutoWireViewModel(DependencyObject obj) => (bool?)obj.GetValue(AutoWireViewModelProperty);

        public static void SetAutoWireViewModel(DependencyObject obj, bool? value) => obj.SetValue(AutoWireViewModelProperty, value);

        private static void AutoWireViewModelChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (e.NewValue is bool wire && wire)
                ViewModelLocationProvider.AutoWireViewModelChanged(d, (view, viewModel) =>
                {
                    if (view is FrameworkElement element)
                        element.DataContext = viewModel;
                });
        }
    }
}

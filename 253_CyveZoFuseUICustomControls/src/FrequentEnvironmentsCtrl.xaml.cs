/*
 * Hosts the frequent-environments view model. Outside the designer it creates the model and binds
 * it. After load, it stores the current values as defaults only when no entry is still marked
 * temporary. Selection changes from child elements pass their data context to the model. Dispose
 * releases the model and clears the field.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace CyveZo.Fuse.UI.CustomControls
{
    /// <summary>
    /// Interaction logic for FrequentEnvironmentsCtrl.xaml
    /// </summary>
    public partial class FrequentEnvironmentsCtrl : UserControl, IDisposable
    {
        private FrequentEnvironmentsViewModel _ViewModel;

        public FrequentEnvironmentsCtrl()
        {
            // In the designer, no model, XAML or load handler is created, so the handlers and
            // Dispose below all test _ViewModel for null.
            if (!DesignerProperties.GetIsInDesignMode(this))
            {
                _ViewModel = new FrequentEnvironmentsViewModel();
                this.DataContext = _ViewModel;
                this.InitializeComponent();
                this.Loaded += OnLoaded;
            }
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            if (_ViewModel != null && _ViewModel.FrequentEnvironmentsProcessed())
            {
                _ViewModel.CacheOriginalEnvironments();
            }
        }

        private void OnFrequentEnvironmentChanged(object sender, SelectionChangedEventArgs e)
        {
            if (_ViewModel != null)
            {
                FrameworkElement elem = sender as FrameworkElement;
                if (elem != null && elem.DataContext != null && _ViewModel != null)
                {
                    _ViewModel.ChangeFrequentEnvironment(elem.DataContext);
                }
            }
        }

        public void Dispose()
        {
            if (this._ViewModel != null)
            {
                _ViewModel.Dispose();
            }
            _ViewModel = null;
        }
    }
}

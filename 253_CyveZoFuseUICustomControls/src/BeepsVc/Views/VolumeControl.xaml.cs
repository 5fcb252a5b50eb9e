/*
 * WPF control that lazily takes a MultiButtonViewModel from its DataContext, filters incoming
 * features to multi-button ones and, on load, sets the ear side, binds its main panel and
 * initializes features. Unlike the multi-button control, it has no hover or selection handlers and
 * keeps no loaded flag.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using CyveZo.Fuse.UI.CustomControls.BeepsVc.ViewModels;
using CyveZo.Fuse.Common;
using System.ComponentModel;
using CyveZo.Fuse.DomainFeature.Interfaces;
using CyveZo.Fuse.DomainFeatures;

namespace CyveZo.Fuse.UI.CustomControls.BeepsVc.Views
{
    /// <summary>
    /// Interaction logic for VolumeControl.xaml
    /// </summary>
    public partial class VolumeControl : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Has no change callback, so a new template is handed to the view model's ActionImage only
        /// when Loaded runs.
        /// </summary>
        public static readonly DependencyProperty RestStateImageProperty = DependencyProperty.Register("RestStateImage", typeof(ControlTemplate), typeof(VolumeControl), new FrameworkPropertyMetadata(null,FrameworkPropertyMetadataOptions.AffectsRender));

        CyveZo.Fuse.Common.EarSide _Side;

        /// <summary>
        /// Cached on first access and never replaced afterwards.
        /// </summary>
        MultiButtonViewModel _ViewModel;


        public VolumeControl()
        {
            InitializeComponent();
            
            Loaded += new RoutedEventHandler(VC_Loaded);
        }

        MultiButtonViewModel ViewModel
        {
            get
            {
                return ViewModelLazyLoad();
            }
        }

        /// <summary>
        /// Keeps only IMultiButtonFeature items, in order; the ViewModel access throws unless
        /// DataContext is a MultiButtonViewModel.
        /// </summary>
        public void SetFeatures(IEnumerable<Feature> features)
        {
            IList<IMultiButtonFeature> multiButtonFeatures = new List<IMultiButtonFeature>();

            foreach (IFeature feature in features)
            {
                if (feature is IMultiButtonFeature)
                    multiButtonFeatures.Add(feature as IMultiButtonFeature);
            }

            ViewModel.SetFeatures(multiButtonFeatures);
        }

        public ControlTemplate RestStateImage
        {
            get { return (ControlTemplate)GetValue(RestStateImageProperty); }
            set { SetValue(RestStateImageProperty, value); }
        }

        /// <summary>
        /// Pass-through to the view model; nothing is stored on the control.
        /// </summary>
        public bool ReverseUpAndPushWiring
        {
            get { return this.ViewModel.ReverseUpAndPushWiring; }
            set { this.ViewModel.ReverseUpAndPushWiring = value; }
        }

        /// <summary>
        /// The first call takes DataContext, links the view model back to this control and caches
        /// it; null or any other type throws.
        /// </summary>
        MultiButtonViewModel ViewModelLazyLoad()
        {
            if (_ViewModel == null)
            {
                MultiButtonViewModel viewModel = DataContext as MultiButtonViewModel;

                if (viewModel == null)
                    throw new Exception("Data type is not valid for datacontext");

                viewModel.View = this;
                _ViewModel = viewModel;
            }

            return _ViewModel;
        }

        void VC_Loaded(object sender, RoutedEventArgs e)
        {
            // Exact text "Left" gives LEFT_EAR; anything else, including a null Tag, gives
            // RIGHT_EAR.
            this._Side = this.Tag != null && this.Tag.ToString() == "Left" ? EarSide.LEFT_EAR : EarSide.RIGHT_EAR;
            MainPanel.DataContext = ViewModel;
            // Runs on each Loaded event, so re-adding the control re-initializes features and
            // resets the action image.
            ViewModel.InitializeFeatures();
            ViewModel.ActionImage = this.RestStateImage;
        }

        #region INotifyPropertyChanged Members
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged only when a handler is subscribed.
        /// </summary>
        protected void OnPropertyChanged(PropertyChangedEventArgs eventArgs)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, eventArgs);
        }

        #endregion
    }
}

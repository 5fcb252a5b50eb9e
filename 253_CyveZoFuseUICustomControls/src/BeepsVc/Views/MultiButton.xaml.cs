/*
 * WPF control that presents a multi-function button driven by a MultiButtonViewModel taken lazily
 * from its DataContext. On load it binds its main panel to that view model, initializes features
 * and shows the rest-state image. Hovering a press region swaps the action image, and leaving the
 * panel restores the rest image. While loaded, a change in an up list syncs the matching down
 * list, and the reverse.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using CyveZo.Fuse.DomainFeature.Interfaces;
using CyveZo.Fuse.DomainFeatures;
using CyveZo.Fuse.UI.CustomControls.BeepsVc.ViewModels;
using CyveZo.Fuse.Common;
using System.ComponentModel;
using CyveZo.Fuse.Domain;

namespace CyveZo.Fuse.UI.CustomControls.BeepsVc.Views
{
    /// <summary>
    /// Interaction logic for MultiButton.xaml
    /// </summary>
    public partial class MultiButton : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Defaults to null and triggers a re-render on change; the callback also copies each new
        /// template into the view model's RestStateImage.
        /// </summary>
        public static readonly DependencyProperty RestStateImageProperty = DependencyProperty.Register("RestStateImage", typeof(ControlTemplate), typeof(MultiButton), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender, new PropertyChangedCallback(OnRestStateImageChanged)));

        /// <summary>
        /// True only between Loaded and Unloaded; the selection-sync handlers do nothing while it
        /// is false.
        /// </summary>
        bool _IsLoaded;
        /// <summary>
        /// Filled on the first ViewModel access and never replaced, so a later DataContext change
        /// is not picked up.
        /// </summary>
        MultiButtonViewModel _ViewModel;
        CyveZo.Fuse.Common.EarSide _Side;

        public MultiButton()
        {
            InitializeComponent();
            
            Loaded += new RoutedEventHandler(MultiButton_Loaded);
            Unloaded += new RoutedEventHandler(MultiButton_Unloaded);
        }

        MultiButtonViewModel ViewModel
        {
            get
            {
                return ViewModelLazyLoad();
            }
        }


        void MultiButton_Unloaded(object sender, RoutedEventArgs e)
        {
            // Clearing the flag stops selection changes from syncing while the control is out of
            // the tree.
            _IsLoaded = false;
        }

        /// <summary>
        /// Keeps only features implementing IMultiButtonFeature, in input order, and passes them to
        /// the view model, possibly as an empty list; this throws unless DataContext is a
        /// MultiButtonViewModel.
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

        static void OnRestStateImageChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            MultiButton mb = d as MultiButton;

            // Reading ViewModel runs the lazy load, so DataContext must already hold a
            // MultiButtonViewModel when this property changes, or it throws.
            if (mb != null && mb.ViewModel != null)
                mb.ViewModel.RestStateImage = e.NewValue as ControlTemplate;
        }

        /// <summary>
        /// Nothing is stored on the control; both accessors pass straight through to the view
        /// model.
        /// </summary>
        public bool ReverseUpAndPushWiring
        {
            get { return this.ViewModel.ReverseUpAndPushWiring; }
            set { this.ViewModel.ReverseUpAndPushWiring = value; }
        }

        /// <summary>
        /// The first call takes DataContext, gives the view model a back-reference to this control
        /// and caches it; a null or wrong-typed DataContext throws.
        /// </summary>
        MultiButtonViewModel ViewModelLazyLoad()
        {
            if (_ViewModel == null)
            {
                MultiButtonViewModel viewModel = DataContext as MultiButtonViewModel;

                if(viewModel == null)
                    throw new Exception("Data type is not valid for datacontext");

                viewModel.View = this;
                _ViewModel = viewModel;
            }

            return _ViewModel;
        }

        void MultiButton_Loaded(object sender, RoutedEventArgs e)
        {
            // The panel's DataContext is set first so its bindings see the view model before
            // features are initialized.
            MainPanel.DataContext = ViewModel;
            // Only the exact, case-sensitive Tag text "Left" gives LEFT_EAR; a null Tag, "left" or
            // any other value gives RIGHT_EAR.
            this._Side = this.Tag != null && this.Tag.ToString() == "Left" ? EarSide.LEFT_EAR : EarSide.RIGHT_EAR;

            ViewModel.InitializeFeatures();
            ViewModel.ActionImage = this.RestStateImage;

            // Set last, so any SelectionChanged raised while features initialize is ignored.
            _IsLoaded = true;
        }

        /// <summary>
        /// Each press region's hover shows that action's image until Panel_MouseLeave restores the
        /// rest image.
        /// </summary>
        void ShortPress_MouseEnter(object sender, MouseEventArgs e)
        {
            ViewModel.ActionImage = ViewModel.ShortPressImage;
        }

        void LongPress_MouseEnter(object sender, MouseEventArgs e)
        {
            ViewModel.ActionImage = ViewModel.LongPressImage;
           
        }

        void ShortUp_MouseEnter(object sender, MouseEventArgs e)
        {
            ViewModel.ActionImage= ViewModel.ShortUpImage;
            
        }

        void ShortDown_MouseEnter(object sender, MouseEventArgs e)
        {
            ViewModel.ActionImage = ViewModel.ShortDownImage;
        }

        void LongUp_MouseEnter(object sender, MouseEventArgs e)
        {
            ViewModel.ActionImage = ViewModel.LongUpImage;
        }

        void LongDown_MouseEnter(object sender, MouseEventArgs e)
        {
            ViewModel.ActionImage = ViewModel.LongDownImage;
        }

        void Panel_MouseLeave(object sender, MouseEventArgs e)
        {
            ViewModel.ActionImage = this.RestStateImage;
        }

        /// <summary>
        /// Cast throws unless the added and removed items are IFeatureValue; FirstOrDefault passes
        /// null when nothing was added or removed. A short-up change syncs the short-down value,
        /// and the other handlers pair the same way.
        /// </summary>
        void ShortUp_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (_IsLoaded)
            {
                ViewModel.SyncShortDownValue(e.AddedItems.Cast<IFeatureValue>().FirstOrDefault(), e.RemovedItems.Cast<IFeatureValue>().FirstOrDefault());
            }
        }

        void ShortDown_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (_IsLoaded)
            {
                ViewModel.SyncShortUpValue(e.AddedItems.Cast<IFeatureValue>().FirstOrDefault(), e.RemovedItems.Cast<IFeatureValue>().FirstOrDefault());
            }
        }

        void LongUp_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (_IsLoaded)
            {
                ViewModel.SyncLongDownValue(e.AddedItems.Cast<IFeatureValue>().FirstOrDefault(), e.RemovedItems.Cast<IFeatureValue>().FirstOrDefault());
            }
        }

        void LongDown_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (_IsLoaded)
            {
                ViewModel.SyncLongUpValue(e.AddedItems.Cast<IFeatureValue>().FirstOrDefault(), e.RemovedItems.Cast<IFeatureValue>().FirstOrDefault());
            }
        }

        #region INotifyPropertyChanged Members
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged with the given args only when a handler is subscribed.
        /// </summary>
        protected void OnPropertyChanged(PropertyChangedEventArgs eventArgs)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, eventArgs);
        }

        #endregion
    }
}

/*
 * WPF view for the in-situ audiometry screen, bound to InSituAudiometryViewModel. To Prism it
 * exposes one child region and asks not to be kept alive. Its code-behind keeps keyboard focus on
 * the element named InSitu. On load it focuses that element, makes the view a focus scope and
 * gives both side view models a callback that refocuses it. The focus handlers pull focus back
 * whenever it would go nowhere or to a Button or CheckBox with another data context. Key presses
 * are forwarded to the view model, so the view model, not child controls, reacts to keyboard
 * input.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Prism.Regions;
using CyveZo.Fuse2.InSitu.ViewModels;
using CyveZo.Fuse3.Presentation.Interfaces;

namespace CyveZo.Fuse2.InSitu.Views
{
    /// <summary>
    ///     Interaction logic for InSituMainAudiometryView.xaml
    /// </summary>
    public partial class InSituMainAudiometryView : ContentControl, IRegionsContainer, IRegionMemberLifetime
    {
        /// <summary>
        ///     Initializes a new instance of the <see cref="InSituMainAudiometryView" /> class.
        /// </summary>
        public InSituMainAudiometryView()
            : this(null)
        {
        }

        /// <summary>
        ///     Initializes a new instance of the <see cref="InSituMainAudiometryView" /> class.
        /// </summary>
        /// <param name="viewModel">The view model.</param>
        public InSituMainAudiometryView(InSituAudiometryViewModel viewModel)
        {
            // The view model is assigned before InitializeComponent so bindings created from XAML
            // resolve against it. The parameterless constructor passes null, which every handler
            // below tolerates through its null check.
            DataContext = viewModel;
            InitializeComponent();
        }

        /// <summary>
        ///     Gets or sets a value indicating whether this instance is auto populate.
        /// </summary>
        public bool NotAutoPopulate { get; set; }

        /// <summary>
        ///     Gets or sets a value indicating whether [is populated].
        /// </summary>
        public bool IsPopulated { get; set; }

        /// <summary>
        ///     Gets the regions.
        /// </summary>
        public IList<string> Regions
        {
            get
            {
                // A fresh list is built on each read; it holds one entry, the region that receives
                // InSituAudiometryChartView.
                var regions = new List<string>();
                regions.Add("InSituMainAudiometryViewRegion");
                return regions;
            }
        }

        /// <summary>
        ///     Gets a value indicating whether [keep alive].
        /// </summary>
        public bool KeepAlive => false;

        private void InSituMainAudiometry_OnLoaded(object sender, RoutedEventArgs e)
        {
            // Whatever element is the focus scope around InSitu is made unfocusable, if it is a
            // Control, so it cannot take focus away from InSitu.
            var existing = FocusManager.GetFocusScope(InSitu) as Control;
            if (existing != null)
            {
                existing.Focusable = false;
            }
            InSitu.Focusable = true;
            InSitu.Focus();
            // Making this view a focus scope keeps logical focus tracked here, separate from the
            // outer window.
            FocusManager.SetIsFocusScope(this, true);
            Keyboard.Focus(InSitu);
            var dataContext = DataContext as InSituAudiometryViewModel;
            if (dataContext != null)
            {
                if (dataContext.RightViewModel != null)
                {
                    // The lambda gives each side view model a way to restore focus without holding
                    // the view. It is wired only for sides that exist when the view loads.
                    dataContext.RightViewModel.SetInSituFocus = () => Keyboard.Focus(InSitu);
                }
                if (dataContext.LeftViewModel != null)
                {
                    dataContext.LeftViewModel.SetInSituFocus = () => Keyboard.Focus(InSitu);
                }
            }
        }

        private void InSitu_OnGotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // When focus moves to nothing, it is placed back on InSitu.
            if (e.NewFocus == null)
            {
                Keyboard.Focus(InSitu);
            }
        }

        private void InSitu_OnLostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // Each check below can refocus independently. For example, a Button whose DataContext
            // differs from this view's loses focus back to InSitu, while a Button sharing this
            // DataContext keeps it.
            if (e.NewFocus == null)
            {
                Keyboard.Focus(InSitu);
            }
            var button = e.NewFocus as Button;
            if (button != null && button.DataContext != DataContext)
            {
                Keyboard.Focus(InSitu);
            }
            var checkBox = e.NewFocus as CheckBox;
            if (checkBox != null && checkBox.DataContext != DataContext)
            {
                Keyboard.Focus(InSitu);
            }
        }

        private void InSitu_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            var viewModel = DataContext as InSituAudiometryViewModel;
            // Only Space in non-manual mode is forwarded here. Handled is not set, so the event
            // continues on to KeyDown.
            if (viewModel != null && e.Key == Key.Space && !viewModel.IsManualMode)
            {
                viewModel.PreviewKeyDown(e);
            }
        }

        private void InSitu_KeyDown(object sender, KeyEventArgs e)
        {
            //Numbers pressed - stop here
            if ((e.Key >= Key.D0 && e.Key <= Key.D9) ||
                (e.Key >= Key.NumPad0 && e.Key <= Key.NumPad9) ||
                e.Key == Key.Decimal)
            {
                // Main-row digits 0-9, numpad 0-9 and Decimal return before Handled is set, so
                // they keep routing to other handlers.
                return;
            }
            var viewModel = DataContext as InSituAudiometryViewModel;
            if (viewModel != null)
            {
                viewModel.PreviewKeyDown(e);
            }
            // Every other key is marked handled, even with no view model, so no other element
            // reacts to it.
            e.Handled = true;
        }

        private void InSitu_KeyUp(object sender, KeyEventArgs e)
        {
            var viewModel = DataContext as InSituAudiometryViewModel;
            if (viewModel != null)
            {
                viewModel.PreviewKeyUp(e);
            }
            // All key releases reach the view model and are marked handled, digits included.
            e.Handled = true;
        }
    }
}

/*
 * Extends ComboBox so that the item container whose Tag text equals DefaultItem's text is drawn
 * SemiBold, and every other container Normal. Weights are set as each container is prepared, and
 * again for all existing containers when DefaultItem changes or when the generator reports
 * ContainersGenerated. The generator subscription is held only between Loaded and Unloaded.
 * Selection changes are forwarded to a bindable command, and key presses that would move onto an
 * item whose IsVisible reads false are swallowed.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace CyveZo.Fuse2.Controls.Extended.WPF
{
    public class DefaultValueComboBox : ComboBox
    {
        public static readonly DependencyProperty DefaultItemProperty = DependencyProperty.Register("DefaultItem", typeof(object), typeof(DefaultValueComboBox), new FrameworkPropertyMetadata(null, DefaultValueChanged));
        public static readonly DependencyProperty SelectionChangedCommandProperty = DependencyProperty.Register("SelectionChangedCommand", typeof(ICommand), typeof(DefaultValueComboBox));
        public static readonly DependencyProperty SelectionChangedCommandParameterProperty = DependencyProperty.Register("SelectionChangedCommandParameter", typeof(object), typeof(DefaultValueComboBox));

        static DefaultValueComboBox() => DefaultStyleKeyProperty.OverrideMetadata(typeof(DefaultValueComboBox), new FrameworkPropertyMetadata(typeof(DefaultValueComboBox)));
        
        public object DefaultItem { get => GetValue(DefaultItemProperty); set => SetValue(DefaultItemProperty, value); }

        /// <summary>
        /// Changing DefaultItem re-weights every existing container, so the previous default loses
        /// its bold.
        /// </summary>
        private static void DefaultValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var defaultValueComboBox = (DefaultValueComboBox)d;
            defaultValueComboBox.SetDefaultValueWeights();
        }
        
        public ICommand SelectionChangedCommand { get => (ICommand)GetValue(SelectionChangedCommandProperty); set => SetValue(SelectionChangedCommandProperty, value); }

        public object SelectionChangedCommandParameter { get => GetValue(SelectionChangedCommandParameterProperty); set => SetValue(SelectionChangedCommandParameterProperty, value); }

        /// <summary>
        /// Tying the generator subscription to Loaded and Unloaded attaches the handler only while
        /// the control is in the tree, and attaches it again if the control is reloaded.
        /// </summary>
        public DefaultValueComboBox()
        {
            Loaded += DefaultValueComboBox_Loaded;
            Unloaded += DefaultValueComboBox_Unloaded;
        }

        public override void OnApplyTemplate() => base.OnApplyTemplate();

        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            base.OnPreviewKeyDown(e);
            if (e.Source is ComboBox comboBox)
            {
                //Set the selection index to the last itterated via keyboard
                int nextSelectedIndex = comboBox.SelectedIndex;

                // Predicts the index the key will reach: Down or Right adds one, while Up or Left
                // subtracts one unless the index is already -1. For example, SelectedIndex 2 with
                // Down gives 3, and SelectedIndex 0 with Up gives -1. Any other key keeps the
                // current index.
                if (e.Key is Key.Down or Key.Right)
                    nextSelectedIndex++;
                else if (e.Key is Key.Up or Key.Left && nextSelectedIndex > -1)
                    nextSelectedIndex--;

                //Set the course to the next combobox item (that was iterated by keyboard selection)
                comboBox.Items.MoveCurrentToPosition(nextSelectedIndex);

                //Get itterated combobox item
                object item = comboBox.Items.CurrentItem;
                if (item != null)
                {
                    // IsVisible is read by reflection, so only items that expose a public property
                    // of that name are checked, and any other item is never blocked.
                    var isVisibleField = item.GetType().GetProperty(nameof(UIElement.IsVisible))?.GetValue(item, null);
                    if (isVisibleField != null && (bool)isVisibleField == false)
                    {
                        // Handling the preview event stops the ComboBox from moving its selection
                        // onto the hidden item.
                        e.Handled = true;
                    }
                }
            }
        }

        /// <summary>
        /// Weights each container as it is prepared for an item, which covers items that appear
        /// after SetDefaultValueWeights last ran.
        /// </summary>
        protected override void PrepareContainerForItemOverride(DependencyObject element, object item)
        {
            base.PrepareContainerForItemOverride(element, item);
            SetDefaultValueWeight(element as ComboBoxItem);
        }

        protected override void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            base.OnSelectionChanged(e);
            // The command runs after the base class has raised SelectionChanged, and only when
            // CanExecute returns true for the current parameter. With no command set, nothing
            // happens.
            if (SelectionChangedCommand?.CanExecute(SelectionChangedCommandParameter) == true)
                SelectionChangedCommand?.Execute(SelectionChangedCommandParameter);
        }

        #region Methods
        private void ItemContainerGenerator_StatusChanged(object sender, EventArgs e)
        {
            if (ItemContainerGenerator.Status == GeneratorStatus.ContainersGenerated)
            {
                SetDefaultValueWeights();
            }
        }

        private void DefaultValueComboBox_Loaded(object sender, RoutedEventArgs e) => SubscribeToEvents();

        private void DefaultValueComboBox_Unloaded(object sender, RoutedEventArgs e) => UnsubscribeToEvents();

        private void SubscribeToEvents() => ItemContainerGenerator.StatusChanged += ItemContainerGenerator_StatusChanged;

        private void UnsubscribeToEvents() => ItemContainerGenerator.StatusChanged -= ItemContainerGenerator_StatusChanged;
        
        private void SetDefaultValueWeights()
        {
            if (Items != null)
            {
                // Containers that are not generated yet come back null, and SetDefaultValueWeight
                // skips them.
                for (int index = 0; index < Items.Count; index++)
                {
                    if (ItemContainerGenerator.ContainerFromIndex(index) is not ComboBoxItem item)
                    {
                        item = ItemContainerGenerator.ContainerFromIndex(index) as ComboBoxItem;
                    }

                    SetDefaultValueWeight(item);
                }
            }
        }

        private void SetDefaultValueWeight(ComboBoxItem item)
        {
            // Compares the ToString text of Tag and DefaultItem ordinally. An int Tag of 5 matches
            // a DefaultItem of "5", but "abc" does not match "ABC". A null on either side gives
            // Normal.
            if (item != null)
                item.FontWeight = item.Tag != null && DefaultItem != null && item.Tag.ToString().Equals(DefaultItem.ToString(), StringComparison.Ordinal) ? FontWeights.SemiBold : FontWeights.Normal;
        }
        #endregion Methods
    }
}

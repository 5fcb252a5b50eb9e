using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;

namespace CyveZo.Fuse.UI.CustomControls
{
    /// <summary>
    /// A row of elements (the ADL page's chart thumbs) spread evenly over the width; a click on an
    /// element selects it, and a selection change reports the new and the previous element.
    /// </summary>
    public class EvenlySpacedList : UniformGrid
    {
        public delegate void SelectionChangedEventHandler(UIElement selectedItem, UIElement previousSelectedItem);

        public event SelectionChangedEventHandler SelectionChanged;

        private IEnumerable<UIElement> _ListItems;
        private UIElement _SelectedItem;

        public EvenlySpacedList()
        {
            Rows = 1;
        }

        /// <summary>
        /// The elements shown; setting them clears the selection.
        /// </summary>
        public IEnumerable<UIElement> ListItems
        {
            get { return _ListItems; }
            set
            {
                Children.Clear();
                _SelectedItem = null;
                _ListItems = value;
                if (value != null)
                {
                    foreach (UIElement item in value)
                        Children.Add(item);
                }
            }
        }

        public UIElement SelectedItem
        {
            get { return _SelectedItem; }
            set
            {
                if (value == _SelectedItem)
                    return;

                UIElement previous = _SelectedItem;
                _SelectedItem = value;
                if (SelectionChanged != null)
                    SelectionChanged(value, previous);
            }
        }

        protected override void OnPreviewMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnPreviewMouseLeftButtonDown(e);

            // The clicked element is the child of this list that holds the click's source.
            DependencyObject element = e.OriginalSource as DependencyObject;
            while (element != null && VisualTreeHelper.GetParent(element) != this)
                element = VisualTreeHelper.GetParent(element);

            if (element is UIElement item)
                SelectedItem = item;
        }
    }
}

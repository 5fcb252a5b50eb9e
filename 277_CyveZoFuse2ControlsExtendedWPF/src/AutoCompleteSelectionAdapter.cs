using System;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace CyveZo.Fuse2.Controls.Extended.WPF
{
    /// <summary>
    /// Turns the drop-down list's keys and clicks into the auto-complete control's commit, cancel
    /// and selection changes: Up and Down move through the list (past either end to no entry),
    /// Enter and Tab commit, Escape cancels, a click on an entry commits it.
    /// </summary>
    public class AutoCompleteSelectionAdapter
    {
        private readonly Selector _Selector;

        public event Action Commit;
        public event Action Cancel;
        public event Action SelectionChanged;

        public AutoCompleteSelectionAdapter(Selector selector)
        {
            _Selector = selector;
        }

        public void SubscribeToEvents()
        {
            _Selector.SelectionChanged += OnSelectorSelectionChanged;
            _Selector.PreviewMouseUp += OnSelectorMouseUp;
        }

        public void UnsubscribeToEvents()
        {
            _Selector.SelectionChanged -= OnSelectorSelectionChanged;
            _Selector.PreviewMouseUp -= OnSelectorMouseUp;
        }

        public void HandleKeyDown(KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.Down:
                    _Selector.SelectedIndex = _Selector.SelectedIndex + 1 < _Selector.Items.Count ? _Selector.SelectedIndex + 1 : -1;
                    e.Handled = true;
                    break;
                case Key.Up:
                    _Selector.SelectedIndex = _Selector.SelectedIndex == -1 ? _Selector.Items.Count - 1 : _Selector.SelectedIndex - 1;
                    e.Handled = true;
                    break;
                case Key.Enter:
                case Key.Tab:
                    Commit?.Invoke();
                    e.Handled = e.Key == Key.Enter;
                    break;
                case Key.Escape:
                    Cancel?.Invoke();
                    e.Handled = true;
                    break;
            }
        }

        private void OnSelectorSelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            SelectionChanged?.Invoke();
        }

        private void OnSelectorMouseUp(object sender, MouseButtonEventArgs e)
        {
            Commit?.Invoke();
        }
    }
}

/*
 * Turns an observable collection of inline view models into a new collection of WPF Inline
 * elements. Each element is a bindable wrapper whose DataContext is its view model. The result is
 * built fresh on each conversion, so later changes to the source collection show only when the
 * binding converts again. ConvertBack does nothing.
 */
using CyveZo.Fuse3.Bindable.Interfaces;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Documents;

namespace CyveZo.Fuse3.Bindable.WPF.Converters
{
    [ValueConversion(typeof(ObservableCollection<IBindableInlineViewModel>), typeof(ObservableCollection<Inline>))]
    public class InlineCollectionValueConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Null is returned when the input is not an ObservableCollection of
            // IBindableInlineViewModel, including null input.
            ObservableCollection<Inline>? target = null;
            
            if (value is ObservableCollection<IBindableInlineViewModel> inlines)
            {
                target = [];
                for (int i = 0; i < inlines.Count; i++)
                {
                    // The interfaces are tested in this order, so an item that matches several of
                    // them gets the first wrapper. Null items match no pattern and are skipped.
                    if (inlines[i] is IBindableHyperlinkViewModel hyperlinkViewModel)
                    {
                        BindableHyperlink hyperlink = new() { DataContext = hyperlinkViewModel };
                        target.Add(hyperlink);
                    }
                    else if (inlines[i] is IBindableSpanViewModel spanViewModel)
                    {
                        BindableSpan span = new() { DataContext = spanViewModel };
                        target.Add(span);
                    }
                    else if (inlines[i] is IBindableRunViewModel runViewModel)
                    {
                        BindableRun run = new() { DataContext = runViewModel };
                        // The TwoWay Text binding resolves against the run's DataContext. It is
                        // set only when Text currently holds a string, so a null Text leaves the
                        // run without the binding.
                        if (((IBindableRunViewModel)inlines[i]).Text is string)
                        {
                            Binding textBinding = new("Text") { Mode = BindingMode.TwoWay };
                            run.SetBinding(Run.TextProperty, textBinding);
                        }
                        target.Add(run);
                    }
                    else if(inlines[i] is IBindableInlineViewModel inlineViewModel)
                    {
                        BindableInline inline = new() { DataContext = inlineViewModel };
                        target.Add(inline);
                    }
                }
            }
            return target;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => Binding.DoNothing;
    }
}

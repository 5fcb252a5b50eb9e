/*
 * Converts a collection of inline view models into WPF inlines by passing it to the bindable
 * library's converter, then restyles each resulting inline by the kind of view model in its data
 * context. For hyperlink, span and run view models it looks up a named style resource from the
 * element and applies it only when the style targets the matching bindable inline class. Runs
 * whose text is an ObjectName also get a two-way text binding.
 */
using System;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Documents;
using CyveZo.Fuse3.Bindable.Interfaces;
using CyveZo.Fuse3.Bindable.WPF;
using CyveZo.XPlatform.Common;

namespace CyveZo.Fuse3.Presentation.WPF.Converters;

[ValueConversion(typeof(ObservableCollection<IBindableInlineViewModel>), typeof(ObservableCollection<Inline>))]
public class InlineCollectionValueConverter : IValueConverter
{
	private const string HYPERLINK_STYLE_NAME = "HyperlinkViewModelStyle";
	private const string SPAN_STYLE_NAME = "SpanViewModelStyle";
	private const string RUN_STYLE_NAME = "RunViewModelStyle";

	/// <summary>
	/// One static instance is shared by every instance of this converter.
	/// </summary>
	private static readonly Bindable.WPF.Converters.InlineCollectionValueConverter _BindableInlineCollectionValueConverter = new Bindable.WPF.Converters.InlineCollectionValueConverter();

	public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
	{
		// If the result is not an ObservableCollection<Inline>, including null, the cast yields
		// null and that null is returned unchanged.
		var inlines = _BindableInlineCollectionValueConverter.Convert(value, targetType, parameter, culture) as ObservableCollection<Inline>;
		if (inlines != null)
		{
			for (int index = 0; index < inlines.Count; index++)
			{
				FrameworkContentElement? fce = inlines[index];
				if (fce != null)
				{
					// The checks are exclusive, so a data context implementing several of these
					// interfaces gets only the first matching style.
					if (fce.DataContext is IBindableHyperlinkViewModel)
					{
						var inlineStyleResource = fce.TryFindResource(HYPERLINK_STYLE_NAME);
						if (inlineStyleResource != null)
						{
							// A style that targets another type, such as plain Hyperlink, is
							// ignored and the element keeps its current style.
							if (inlineStyleResource is Style style && style != null
								&& style.TargetType == typeof(BindableHyperlink))
							{
								fce.Style = style;
							}
						}
					}
					else if (fce.DataContext is IBindableSpanViewModel)
					{
						var inlineStyleResource = fce.TryFindResource(SPAN_STYLE_NAME);
						if (inlineStyleResource != null)
						{
							if (inlineStyleResource is Style style && style != null
								&& style.TargetType == typeof(BindableSpan))
							{
								fce.Style = style;
							}
						}
					}
					else if (fce.DataContext is IBindableRunViewModel tbRvm && tbRvm != null)
					{
						var inlineStyleResource = fce.TryFindResource(RUN_STYLE_NAME);
						if (inlineStyleResource != null)
						{
							if (inlineStyleResource is Style style && style != null
								&& style.TargetType == typeof(BindableRun))
							{
								fce.Style = style;
							}
						}
						// The binding path resolves against the element's DataContext, the run
						// view model. TwoWay with PropertyChanged pushes each text change back to
						// the source at once.
						if (tbRvm.Text is ObjectName objName && objName != null)
						{
							var binding = new Binding("Text.StringValue")
							{
								Mode = BindingMode.TwoWay,
								UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged,
							};
							fce.SetBinding(Run.TextProperty, binding);
						}
					}
				}
			}
		}

		return inlines;
	}
	public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
	{
		// Only the forward conversion exists, so any call back to the source throws.
		throw new NotImplementedException();
	}
}

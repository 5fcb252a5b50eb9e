/*
 * Resolves a Binding against any object by making it the DataContext and reading the bound Value.
 */
using System.Windows;
using System.Windows.Data;

namespace CyveZo.Fuse2.Controls.Extended.WPF;

public class BindingEvaluator : FrameworkElement
{
	public static readonly DependencyProperty ValueProperty = DependencyProperty.Register("Value", typeof(string), typeof(BindingEvaluator), new FrameworkPropertyMetadata(string.Empty));

	public string Value
	{
		get
		{
			return (string)GetValue(ValueProperty);
		}
		set
		{
			SetValue(ValueProperty, value);
		}
	}

	public Binding ValueBinding { get; set; }

	public BindingEvaluator(Binding binding)
	{
		ValueBinding = binding;
	}

	public string Evaluate(object dataItem)
	{
		// DataContext must be set before the binding is applied so the binding path resolves
		// against this item.
		base.DataContext = dataItem;
		SetBinding(ValueProperty, ValueBinding);
		return Value;
	}
}

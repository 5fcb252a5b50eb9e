/*
 * Shows a palette of color entries and tracks which one is chosen, exposing the choice as a brush.
 * When the template is applied, OnApplyTemplate fills Colors with a fixed palette of hex strings
 * and selects the second entry. Every change of SelectedColor runs UpdatedCurrentColor, which
 * converts the entry's Color string through StringToSolidColorBrushConverter into the read-only
 * CurrentColor. The converter field is shared by both paths. A coercion step stops SelectedColor
 * from being set back to null once it holds an entry.
 */
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

using CyveZo.Fuse2.Controls.Support;
using CyveZo.Fuse2.Controls.Extended.WPF.Converters;

namespace CyveZo.Fuse2.Controls.Extended.WPF
{
	/// <summary>
	/// List control for own skinning colors
	/// </summary>
	public class ColorsListComboBox
		: Control
	{
		#region Own Properties
		/// <summary>
		/// List of available colors
		/// </summary>
		public ObservableCollection<ColorItem> Colors
		{
			get => (ObservableCollection<ColorItem>)GetValue(ColorsProperty);
            set => SetValue(ColorsProperty, value);
        }

		/// <summary>
		/// Defaults to null, so Colors is empty until a template is applied; OnApplyTemplate then
		/// replaces any collection assigned earlier.
		/// </summary>
		public static readonly DependencyProperty ColorsProperty =
			DependencyProperty.Register("Colors", typeof(ObservableCollection<ColorItem>), typeof(ColorsListComboBox), new PropertyMetadata(null));


		/// <summary>
		/// Currently selected colors of combobox
		/// </summary>
		public ColorItem SelectedColor
		{
			get => (ColorItem)GetValue(SelectedColorProperty);
            set => SetValue(SelectedColorProperty, value);
        }

		/// <summary>
		/// The coerce callback runs before the change callback, so SelectedColorChanged only ever
		/// sees values that survived CoerceSelectedColor.
		/// </summary>
		public static readonly DependencyProperty SelectedColorProperty =
			DependencyProperty.Register("SelectedColor", typeof(ColorItem), typeof(ColorsListComboBox), new PropertyMetadata(null, SelectedColorChanged, CoerceSelectedColor));

		/// <summary>
		/// Turns a null or non-ColorItem value into the current SelectedColor, so "clearing" the
		/// selection leaves it unchanged. Before any selection exists, the current value is itself
		/// null, so null stays null.
		/// </summary>
		private static object CoerceSelectedColor(DependencyObject d, object value)
		{
			ColorItem returnValue = value as ColorItem;

			if ( returnValue == null )
				returnValue = (d as ColorsListComboBox).SelectedColor;

			return returnValue;
		}

		/// <summary>
		/// Runs only when the coerced value differs from the old one, so setting the same entry
		/// again does not recompute CurrentColor.
		/// </summary>
		private static void SelectedColorChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			(d as ColorsListComboBox).UpdatedCurrentColor();
		}


		/// <summary>
		/// Current color in one solid color format (readonly)
		/// </summary>
		public SolidColorBrush CurrentColor
		{
			get => (SolidColorBrush)GetValue(CurrentColorProperty);
            // Writing goes through CurrentColorKey because the property is registered read-only; a
            // setter using CurrentColorProperty would throw.
            protected set => SetValue(CurrentColorKey, value);
        }
		
		/// <summary>
		/// Protected so derived controls can also write CurrentColor, while outside code can only
		/// read it.
		/// </summary>
		protected static readonly DependencyPropertyKey CurrentColorKey =
			DependencyProperty.RegisterReadOnly("CurrentColor", typeof(SolidColorBrush), typeof(ColorsListComboBox), new PropertyMetadata(null));

		/// <summary>
		/// Public identifier that bindings and styles use to read CurrentColor.
		/// </summary>
		public static readonly DependencyProperty CurrentColorProperty =
			CurrentColorKey.DependencyProperty;

		#endregion

		static ColorsListComboBox()
		{
			// Makes WPF look up the default style keyed by this type, which supplies the template
			// that OnApplyTemplate works with.
			DefaultStyleKeyProperty.OverrideMetadata(typeof(ColorsListComboBox), new FrameworkPropertyMetadata(typeof(ColorsListComboBox)));
		}

		public ColorsListComboBox()
		{
		}

		/// <summary>
		/// Created here on demand because SelectedColor can be set, for example by a binding,
		/// before OnApplyTemplate has created the converter.
		/// </summary>
		private void UpdatedCurrentColor()
		{
			if ( _StringToSolidColorBrushConverter == null )
				_StringToSolidColorBrushConverter = new StringToSolidColorBrushConverter();

			// If the entry has no Color string, CurrentColor keeps its previous brush rather than
			// being cleared. The culture comes from Application.Current, so this requires a
			// running WPF Application object.
			if ( SelectedColor != null && SelectedColor.Color != null )
				CurrentColor = _StringToSolidColorBrushConverter.Convert(SelectedColor.Color, typeof(SolidColorBrush), null, System.Windows.Application.Current.Dispatcher.Thread.CurrentCulture) as SolidColorBrush;
		}

		/// <summary>
		/// Shared converter instance, created by whichever of UpdatedCurrentColor or
		/// OnApplyTemplate runs first and replaced on each template application.
		/// </summary>
		StringToSolidColorBrushConverter _StringToSolidColorBrushConverter;

		public override void OnApplyTemplate()
		{
			base.OnApplyTemplate();

			// A fresh converter per template application; any earlier instance is discarded.
			_StringToSolidColorBrushConverter = new StringToSolidColorBrushConverter();
			// Every palette entry gets this same border string, the Black brush's color in its
			// "#AARRGGBB" text form.
			var breakerColor = System.Windows.Media.Brushes.Black.Color.ToString();

			// Each application of the template builds a new collection with new ColorItem objects,
			// so bindings to Colors see a replaced collection, not a modified one.
			Colors = new ObservableCollection<ColorItem>()
			{
				new ColorItem() { Color = "#FFFFFFFF" , BorderColor = breakerColor }, //White
				new ColorItem() { Color = "#FF000000" , BorderColor = breakerColor }, //Black
				new ColorItem() { Color = "#FFEEECE1" , BorderColor = breakerColor }, 
				new ColorItem() { Color = "#FF1F497D" , BorderColor = breakerColor }, 
				new ColorItem() { Color = "#FF4F81BD" , BorderColor = breakerColor }, 
				new ColorItem() { Color = "#FFC0504D" , BorderColor = breakerColor }, 
				new ColorItem() { Color = "#FF9BBB59" , BorderColor = breakerColor }, 
				new ColorItem() { Color = "#FF8064A2" , BorderColor = breakerColor }, 
				new ColorItem() { Color = "#FF4BACC6" , BorderColor = breakerColor }, 
				new ColorItem() { Color = "#FFF79646" , BorderColor = breakerColor }, 
				new ColorItem() { Color = "#FFF2F2F2" , BorderColor = breakerColor }, 
				new ColorItem() { Color = "#FF7F7F7F" , BorderColor = breakerColor }, 
				new ColorItem() { Color = "#FFDDD9C3" , BorderColor = breakerColor }, 
				new ColorItem() { Color = "#FFC6D9F0" , BorderColor = breakerColor }, 
				new ColorItem() { Color = "#FFDBE5F1" , BorderColor = breakerColor }, 
				new ColorItem() { Color = "#FFF2DCDB" , BorderColor = breakerColor }, 
				new ColorItem() { Color = "#FFEBF1DD" , BorderColor = breakerColor }, 
				new ColorItem() { Color = "#FFE5E0EC" , BorderColor = breakerColor }, 
				new ColorItem() { Color = "#FFDBEEF3" , BorderColor = breakerColor }, 
				new ColorItem() { Color = "#fffdeada" , BorderColor = breakerColor }, 
				new ColorItem() { Color = "#FFD8D8D8" , BorderColor = breakerColor }, 
				new ColorItem() { Color = "#ff595959" , BorderColor = breakerColor }, 
				new ColorItem() { Color = "#FFC4BD97" , BorderColor = breakerColor }, 
				new ColorItem() { Color = "#FF8DB3E2" , BorderColor = breakerColor }, 
				new ColorItem() { Color = "#FFB8CCE4" , BorderColor = breakerColor }, 
				new ColorItem() { Color = "#FFE5B9B7" , BorderColor = breakerColor }, 
				new ColorItem() { Color = "#FFD7E3BC" , BorderColor = breakerColor }, 
				new ColorItem() { Color = "#FFCCC1D9" , BorderColor = breakerColor }, 
				new ColorItem() { Color = "#FFB7DDE8" , BorderColor = breakerColor }, 
				new ColorItem() { Color = "#FFFBD5B5" , BorderColor = breakerColor }, 
				new ColorItem() { Color = "#FFBFBFBF" , BorderColor = breakerColor }, 
				new ColorItem() { Color = "#FF3F3F3F" , BorderColor = breakerColor }, 
				new ColorItem() { Color = "#FF938953" , BorderColor = breakerColor }, 
				new ColorItem() { Color = "#FF548DD4" , BorderColor = breakerColor }, 
				new ColorItem() { Color = "#FF95B3D7" , BorderColor = breakerColor },
				new ColorItem() { Color = "#FFD99694" , BorderColor = breakerColor }, 
				new ColorItem() { Color = "#FFC3D69B" , BorderColor = breakerColor }, 
				new ColorItem() { Color = "#FFB2A2C7" , BorderColor = breakerColor }, 
				new ColorItem() { Color = "#FF92CDDC" , BorderColor = breakerColor }, 
				new ColorItem() { Color = "#FFFAC08F" , BorderColor = breakerColor }, 
				new ColorItem() { Color = "#FFA5A5A5" , BorderColor = breakerColor }, 
				new ColorItem() { Color = "#FF262626" , BorderColor = breakerColor }, 
				new ColorItem() { Color = "#FF494429" , BorderColor = breakerColor }, 
				new ColorItem() { Color = "#FF17365D" , BorderColor = breakerColor }, 
				new ColorItem() { Color = "#FF366092" , BorderColor = breakerColor }, 
				new ColorItem() { Color = "#FF953734" , BorderColor = breakerColor }, 
				new ColorItem() { Color = "#FF76923C" , BorderColor = breakerColor }, 
				new ColorItem() { Color = "#FF5F497A" , BorderColor = breakerColor }, 
				new ColorItem() { Color = "#FF31859B" , BorderColor = breakerColor }, 
				new ColorItem() { Color = "#FFE36C09" , BorderColor = breakerColor }, 
				new ColorItem() { Color = "#FF7F7F7F" , BorderColor = breakerColor }, 
				new ColorItem() { Color = "#FF0C0C0C" , BorderColor = breakerColor }, 
				new ColorItem() { Color = "#FF1D1B10" , BorderColor = breakerColor }, 
				new ColorItem() { Color = "#FF0F243E" , BorderColor = breakerColor }, 
				new ColorItem() { Color = "#FF244061" , BorderColor = breakerColor }, 
				new ColorItem() { Color = "#FF632423" , BorderColor = breakerColor }, 
				new ColorItem() { Color = "#FF4F6128" , BorderColor = breakerColor }, 
				new ColorItem() { Color = "#FF3F3151" , BorderColor = breakerColor }, 
				new ColorItem() { Color = "#FF205867" , BorderColor = breakerColor }, 
				new ColorItem() { Color = "#FF974806" , BorderColor = breakerColor }, 
				new ColorItem() { Color = "#FFC00000" , BorderColor = breakerColor }, //Dark Red - Standard color
				new ColorItem() { Color = "#FFFF0000" , BorderColor = breakerColor }, //Red - Standard color
				new ColorItem() { Color = "#FFFFC000" , BorderColor = breakerColor }, //Orange - Standard color
				new ColorItem() { Color = "#FFFFFF00" , BorderColor = breakerColor }, //Yellow - Standard color
				new ColorItem() { Color = "#FF92D050" , BorderColor = breakerColor }, //Light Green - Standard color
				new ColorItem() { Color = "#FF00B050" , BorderColor = breakerColor }, //Green - Standard color
				new ColorItem() { Color = "#FF00B0F0" , BorderColor = breakerColor }, //Light Blue - Standard color
				new ColorItem() { Color = "#FF0070C0" , BorderColor = breakerColor }, //Blue - Standard color
				new ColorItem() { Color = "#FF002060" , BorderColor = breakerColor }, //Dark Blue - Standard color
				new ColorItem() { Color = "#FF7030A0" , BorderColor = breakerColor }  //Purple - Standard color
			};

			// Index 1 is the entry commented as Black. Because the entries are new objects, a
			// reapplied template normally replaces an earlier user choice and raises the change
			// callback, which recomputes CurrentColor.
			SelectedColor = Colors[1];
		}
	}
}

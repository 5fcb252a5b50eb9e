/*
 * WPF user control holding a name builder object and a layout orientation as dependency
 * properties, so both can be bound and styled; changing either re-renders the control.
 */
using CyveZo.Fuse.UI.CustomControls;
using System.Windows;
using System.Windows.Controls;

namespace CyveZo.Fuse.UI.CustomControls
{
	public partial class ObjectNameConcatenator : UserControl
	{
		/// <summary>
		/// Starts as null until a builder is assigned or bound.
		/// </summary>
		public static readonly DependencyProperty ConcatenatedObjectProperty = DependencyProperty.Register("ConcatenatedObject", typeof(ObjectNameBuilder), typeof(ObjectNameConcatenator), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender));
		public static readonly DependencyProperty OrientationProperty = DependencyProperty.Register("Orientation", typeof(Orientation), typeof(ObjectNameConcatenator), new FrameworkPropertyMetadata(Orientation.Horizontal, FrameworkPropertyMetadataOptions.AffectsRender));

		public ObjectNameBuilder ConcatenatedObject
		{
			get { return (ObjectNameBuilder)GetValue(ConcatenatedObjectProperty); }
			set { SetValue(ConcatenatedObjectProperty, value); }
		}

		public Orientation Orientation
		{
			// Falls back to Horizontal if the stored value is null, matching the registered
			// default.
			get { return (Orientation)(GetValue(OrientationProperty) ?? Orientation.Horizontal); }
			set { SetValue(OrientationProperty, value); }
		}

		public ObjectNameConcatenator()
		{
			// Loads the control's XAML-defined content.
			InitializeComponent();
		}
	}
}

/*
 * Caches, on first read, whether code runs under a visual designer, taken from the
 * FrameworkElement default of the design-mode dependency property.
 */
namespace CyveZo.Fuse.UI.Support.ViewModelSupport
{
	using System.ComponentModel;
	using System.Windows;

	public static class DesignerUtility
	{
		private static bool? _IsInDesignMode;

		public static bool IsInDesignMode
		{
			get
			{
				if (!_IsInDesignMode.HasValue)
				{
					var prop = DesignerProperties.IsInDesignModeProperty;
					_IsInDesignMode = (bool)DependencyPropertyDescriptor.FromProperty(prop, typeof(FrameworkElement)).Metadata.DefaultValue;
				}

				return _IsInDesignMode.Value;
			}
		}
	}
}

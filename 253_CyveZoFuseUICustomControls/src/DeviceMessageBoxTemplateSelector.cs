using System.Windows;
using System.Windows.Controls;
using CyveZo.Fuse.Common;

namespace CyveZo.Fuse.UI.CustomControls
{
    public class DeviceMessageBoxTemplateSelector : DataTemplateSelector
    {
        public DataTemplate DefaultTemplate { get; set; }
        public DataTemplate DetectTemplate { get; set; }
        public DataTemplate ConnectTemplate { get; set; }

		/// <summary>
		/// A failed connect uses the connect template and a failed detect the detect template; items that are not
		/// BaseMessageBoxViewModel, including null, get the default template.
		/// </summary>
		public override DataTemplate SelectTemplate(object item, DependencyObject container)
		{
            if (item is BaseMessageBoxViewModel)
            {
                BaseMessageBoxViewModel obj = (BaseMessageBoxViewModel)item;
                switch (obj.State)
                {
                    case DeviceStates.FailedConnect:
                        return ConnectTemplate;

                    case DeviceStates.FailedDetect:
                        return DetectTemplate;

                    default:
                        return DefaultTemplate;
                }
            }
            else
            {
                return DefaultTemplate;
            }
        }
	}
}
